/*
 * Result holder for adding a friend: error code, message and an int result.
 */
using UnityEngine;
using System;

using JsonFx.Json;

[Serializable]
public class AddNewFriendResultEntity : IBaseResultEntity {

	public string err_code;
	public string err_msg;
	public Data data;

	[Serializable]
	public class Data{
		public int result;
	}
}
