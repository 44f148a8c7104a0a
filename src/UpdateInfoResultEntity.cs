/*
 * Result holder carrying only an error code and a message.
 */
using UnityEngine;
using System;

using JsonFx.Json;

[Serializable]
public class UpdateInfoResultEntity : IBaseResultEntity {

	public string err_code;
	public string err_msg;
}
