/*
 * Result holder whose Data holds one Result: an int type plus a list of Items, each with char_id,
 * images, voice data, two response texts, a miss message and status fields.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using JsonFx.Json;

[Serializable]
public class GetChatResultEntity : IBaseResultEntity {

	public string err_code;
	public string err_msg;
	public Data data;

	[Serializable]
	public class Data{
		public Result result;
	}

	[Serializable]
	public class Result{
		public int type;
		public List<Item> content;
	}

	[Serializable]
	public class Item {
		
		public int id;
		public string viewdate_start;
		public string viewdate_end;
		public int char_id;
        /// <summary>
        /// The @ escapes the keyword, so this field's name is class.
        /// </summary>
        public int @class;
		public string tel_name;
		public string char_img;
		public string voice_data;
		public string response_img;
		public string response_text_1;
		public string response_text_2;
        public string chat_miss_message;
        public int status;
		public int is_deleted;
	}
}
