/*
 * Result holder whose Data holds a list of Items, each with id, char_id, char_name, icon_img, view
 * dates as strings, status and chat_status.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using JsonFx.Json;

[Serializable]
public class GetFriendListResultEntity : IBaseResultEntity {

	public string err_code;
	public string err_msg;
	public Data data;

	[Serializable]
	public class Data{
		public List<Item> result;
	}

	[Serializable]
	public class Item {
		
		public int id;
		public int char_id;
		public string viewdate_start;
		public string viewdate_end;
		public string char_name;
		public string icon_img;
		public int status;
        public int chat_status;
    }
}
