/*
 * Result holder whose Data wraps one Item with the same fields as a friend-list Item minus
 * char_id.
 */
using UnityEngine;
using System;

using JsonFx.Json;

[Serializable]
public class SearchCharacterResultEntity : IBaseResultEntity {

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
		public int status;
        public int chat_status;
    }
}
