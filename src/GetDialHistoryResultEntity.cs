/*
 * Result holder whose Data holds a list of Items, each linking an id and a char_tel_id to a
 * char_id, with images, voice data, status and a created_at string.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using JsonFx.Json;

[Serializable]
public class GetDialHistoryResultEntity : IBaseResultEntity {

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
        public int char_tel_id;
		public int char_id;
		public string viewdate_start;
		public string viewdate_end;
		public string tel_name;
		public string char_img;
		public string char_tel_img;
		public string voice_data;
		public int status;
		public string created_at;
	}
}
