/*
 * Result holder whose Data holds a list of Items: a comment with its view date, url and picture,
 * plus response_tel_flag with char_tel_id, tel_name, image and voice data.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using JsonFx.Json;

[Serializable]
public class GetNoticeResultEntity : IBaseResultEntity {
	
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
		public string viewdate;
		public string comment;
		public string url;
		public string picture;
		public int status;
		public int response_tel_flag;
		public int char_tel_id;
		public string tel_name;
		public string char_img;
		public string voice_data;
	}
}
