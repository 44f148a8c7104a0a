/*
 * Result holder whose Data wraps a single Item with char_name, icon_img, two first-chat texts,
 * view dates as strings, and status and is_deleted as ints.
 */
using UnityEngine;
using System;

using JsonFx.Json;

[Serializable]
public class GetFirstChatResultEntity : IBaseResultEntity {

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
		public string char_name;
		public string icon_img;
        public string first_chat_text_1;
        public string first_chat_text_2;
        public int status;
		public int is_deleted;
	}
}
