/*
 * Result holder whose Data wraps one Result with id, login_id, token_id and its expiry, full_name,
 * status, is_deleted, and strings for login, logout, creation and update times.
 */
using UnityEngine;
using System;

using JsonFx.Json;

[Serializable]
public class LoginResultEntity : IBaseResultEntity {

	public string err_code;
	public string err_msg;
	public Data data;

	[Serializable]
	public class Data{
		public Result result;
	}

	[Serializable]
	public class Result {
		
		public int id;

		public string login_id;
		public string token_id;
		public string token_expire_date;
		public string full_name;

		public int status;

		public string last_login;
		public string last_logout;
		public string created_at;
		public string updated_at;

		public int is_deleted;
	}
}
