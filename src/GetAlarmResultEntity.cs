/*
 * Result holder whose Data wraps a single Item with char_id, tel_name, char_img, voice_data,
 * several message strings, view dates kept as strings, and status and is_deleted as ints.
 */
using UnityEngine;
using System;

using JsonFx.Json;

[Serializable]
public class GetAlarmResultEntity : IBaseResultEntity {

	public string err_code;
	public string err_msg;
	public Data data;

	[Serializable]
	public class Data{
		public Item result;
	}

	[Serializable]
	public class Item {
		
		public int id;
		public string viewdate_start;
		public string viewdate_end;
		public int char_id;
		public string tel_name;
		public string char_img;
		public string voice_data;
        public string chat_miss_message;
        public string alert_set_message;
        public string alert_set_miss_message;
        public string alert_cancel_message;
        public int status;
		public int is_deleted;
	}
}
