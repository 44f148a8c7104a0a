/*
 * Keeps a queue of incoming chat messages for each character id and fetches those messages from
 * the server. The first-chat and return-chat flows check the stored token, log in again with saved
 * credentials if the token is rejected, then call the API. Each result is turned into Message
 * objects and passed to addMessageToQueue. Adding a message substitutes the user's name, records
 * notification ids as read in stored JSON, pushes the message to ChatMessageManager, and refreshes
 * the friend-list pending count and the app badge. Removing or clearing a queue refreshes those
 * counts the same way, and getInstance keeps one instance alive across scene loads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using external;

public class MessageQueueHelper : BaseScene
{
    /// <summary>
    /// Set by getInstance when it creates a new GameObject, or by Start on an instance already
    /// placed in a scene.
    /// </summary>
    private static MessageQueueHelper s_Instance;

    public List<MessageQueue> messageQueues = new List<MessageQueue>();
	public int badgeCount = 0;

	/// <summary>
	/// Java class looked up through AndroidJavaClass when setting the launcher badge.
	/// </summary>
	private static string fullClassName = "notification.UnityNotificationManager";
	private static string mainActivityClassName = "com.unity3d.player.UnityPlayerNativeActivity";

	#region Extra data classes

		/// <summary>
		/// One character's messages in arrival order; removeMessageFromQueue takes from the front.
		/// </summary>
		public class MessageQueue
		{
	        public string charId;
	        public List<Message> messages = new List<Message>();

			public MessageQueue(string charId, List<Message> messages)
			{
				this.charId = charId;
				this.messages = messages;
			}
		}

		public enum MessageType
		{
			TEXT = 0,
			IMAGE = 1,
			URL = 2,
			CALL = 3
		}

		/// <summary>
		/// Text, image and URL messages use content, while call messages use the tel fields and
		/// leave content null. notificationId is -1 when the message does not come from a
		/// notification.
		/// </summary>
		public class Message
		{
			// Text, IMAGE, URL
			public string content;
	        public MessageType type;
			public int notificationId;
			// Call
	        public DialScene.FromScene fromScene;
	        public string charTelId;
	        public string charImg;
	        public string telName;
	        public string voiceData;

			public Message(string content, MessageType type, int notificationId = -1)
			{
				this.content = content;
				this.type = type;
				this.notificationId = notificationId;
			}

			public Message(DialScene.FromScene fromScene, string charTelId, string charImg, string telName, string voiceData, MessageType type, int notificationId = -1)
			{
				this.fromScene = fromScene;
				this.charTelId = charTelId;
				this.charImg = charImg;
				this.telName = telName;
				this.voiceData = voiceData;
				this.type = type;
				this.notificationId = notificationId;
			}
		}

	#endregion

	#region Shared preferences for notification

		/// <summary>
		/// Serialised with JsonUtility, which writes public fields, so Ids must stay a public field
		/// to be saved.
		/// </summary>
		[Serializable]
		public class Notifications
		{
			public List<int> Ids = new List<int>();
		}

	#endregion

	#region Singleton methods

		/// <summary>
		/// Instances come from AddComponent in getInstance or from a scene object, not from new.
		/// </summary>
		private MessageQueueHelper()
        {

        }

        /// <summary>
        /// Creates a GameObject carrying this component on first use; later calls return the cached
        /// instance.
        /// </summary>
        public static MessageQueueHelper getInstance()
        {
            if (s_Instance == null)
            {
                s_Instance = new GameObject("MessageQueueHelper").AddComponent<MessageQueueHelper>();
            }
            return s_Instance;
        }

    #endregion

	/// <summary>
	/// An instance placed in a scene replaces the cached one and, like one made by getInstance, is
	/// kept alive across scene loads.
	/// </summary>
	private void Start()
	{
		s_Instance = this;
		DontDestroyOnLoad(this);
	}

	#region APIs for message list

		/// <summary>
		/// Linear search by exact charId match; returns the first matching index, or -1 when no
		/// queue exists.
		/// </summary>
		public int containsMessageQueue(string charId)
		{
			for (var i = 0; i < messageQueues.Count; i++)
			{
				if (messageQueues[i].charId.Equals(charId))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns the live list rather than a copy, so a caller's changes affect the queue;
		/// returns null when the character has no queue.
		/// </summary>
		public List<Message> getMessageQueue(string charId)
		{
			var index = containsMessageQueue(charId);
			if (index != -1)
			{
				return messageQueues[index].messages;
			}
			return null;
		}

		/// <summary>
		/// Creates an empty queue only when none exists, so calling it twice for the same id still
		/// leaves one queue.
		/// </summary>
		public void addNewMessageQueue(string charId)
		{
			if (containsMessageQueue(charId) == -1)
			{
				messageQueues.Add(new MessageQueue(charId, new List<Message>()));
			}
		}

		/// <summary>
		/// Messages for a character without a queue are dropped without notice, so
		/// addNewMessageQueue must run first. The name substitution below happens after appending,
		/// but still shows because the list holds the same object.
		/// </summary>
		private void addMessageToQueue(string charId, Message message)
		{
			var index = containsMessageQueue(charId);
			if (index != -1)
			{
				messageQueues[index].messages.Add(message);

				if (message.content != null)
				{
					if (message.content.Contains(Constants.USER_REPLACEMENT))
					{
						// Every occurrence of Constants.USER_REPLACEMENT is replaced with the
						// stored user name.
						message.content = message.content.Replace(Constants.USER_REPLACEMENT, DBManager.getUserName());
					}
				}

				// Save readed notification
				if (message.notificationId != -1)
				{
					// A notification-sourced message is marked read as soon as it is queued, so
					// later showNotifications calls skip it.
					addReadNotification(charId, message.notificationId);
				}

				// Save to DB & show in chat list
				if (message.type == MessageType.TEXT)
				{
					// Each type maps to the matching ChatMessageModel type; call messages pass tel
					// id, image and voice data instead of content.
					ChatMessageManager.getInstance().addMessage(new ChatMessageModel(message.content, false, ChatMessageModel.ChatMessageTypeEnum.TEXT), true);
				}
				else if (message.type == MessageType.IMAGE)
				{
					ChatMessageManager.getInstance().addMessage(new ChatMessageModel(message.content, false, ChatMessageModel.ChatMessageTypeEnum.IMAGE), true);
				}
				else if (message.type == MessageType.URL)
				{
					ChatMessageManager.getInstance().addMessage(new ChatMessageModel(message.content, false, ChatMessageModel.ChatMessageTypeEnum.URL), true);
				}
				else if (message.type == MessageType.CALL)
				{
					ChatMessageManager.getInstance().addMessage(new ChatMessageModel(message.charTelId, message.charImg, message.voiceData, false, ChatMessageModel.ChatMessageTypeEnum.CALL), true);
				}

				// Update badge number & friend list item
				updateUnreadMessagesCount(charId, getMessageQueue(charId).Count);
				// The friend-list count is the queue length after adding (3 after the third
				// message), and the badge total is then recomputed from those counts.
				updateBadgeNumber();
			}
		}

		/// <summary>
		/// Drops the oldest message; the queue must not be empty, because RemoveAt(0) on an empty
		/// list throws.
		/// </summary>
		public void removeMessageFromQueue(string charId)
		{
			var index = containsMessageQueue(charId);
			if (index != -1)
			{
				messageQueues[index].messages.RemoveAt(0);

				// Update badge number & friend list item
				updateUnreadMessagesCount(charId, messageQueues[index].messages.Count);
				updateBadgeNumber();
			}
		}

		/// <summary>
		/// Emptying the queue sets the count to 0, which hides the friend-list count and lowers the
		/// badge total.
		/// </summary>
		public void resetMessageQueue(string charId)
		{
			var index = containsMessageQueue(charId);
			if (index != -1)
			{
				messageQueues[index].messages.Clear();

				// Update badge number & friend list item
				updateUnreadMessagesCount(charId, messageQueues[index].messages.Count);
				updateBadgeNumber();
			}
		}

	#endregion

	#region APIs for first chat

		/// <summary>
		/// Does nothing when no network is available. Otherwise it shows the waiting indicator and
		/// validates the stored token. If the token is rejected, it logs in with the saved user id
		/// and password, saves the returned user info and continues with the new token. A null
		/// check result or failed login shows the unknown-error dialog.
		/// </summary>
		public void getFirstChatMessage(string charId)
		{
			if (isNetworkAvailable())
			{
				var token = DBManager.getStringValue(Constants.PLAYER_PREFS_TOKEN);
				ChatScene.getInstance().showWaiting();
				StartCoroutine(APIManager.getInstance().checkToken(token, delegate (IBaseResultEntity tokenBaseResultEntity, string errorMsg) {
					var checkTokenResultEntity = (CheckTokenResultEntity) tokenBaseResultEntity;
					if (checkTokenResultEntity != null)
					{
						if (checkTokenResultEntity.err_code == APIManager.ERROR_CODE_SUCCESS)
						{
							callGetFirstChatAPI(token, charId);
						}
						else
						{
							StartCoroutine(APIManager.getInstance().logIn(PlayerPrefs.GetString(Constants.PLAYER_PREFS_USER_ID), PlayerPrefs.GetString(Constants.PLAYER_PREFS_PASSWORD), delegate(IBaseResultEntity loginBaseResultEntity, string errorMessage) {
								var loginResultEntity = (LoginResultEntity) loginBaseResultEntity;
								if (loginResultEntity != null && loginResultEntity.data.result != null)
								{
									DBManager.saveUserInfo(loginResultEntity, null);
									// The token is read back from storage after saveUserInfo so
									// the renewed one is sent.
									token = DBManager.getStringValue(Constants.PLAYER_PREFS_TOKEN);
									Log.show("Renew token");
									callGetFirstChatAPI(token, charId);
								}
								else
								{
									showDialogUnknownError();
								}
							}));
						}
					}
					else
					{
						showDialogUnknownError();
					}
				}));
			}
		}

		/// <summary>
		/// Hides the waiting indicator as soon as a response arrives. On success it queues up to
		/// two first-chat texts, skipping empty ones, marks the character's first chat as done in
		/// storage, then queues unread notifications. An error code or null result shows an error
		/// dialog instead.
		/// </summary>
		private void callGetFirstChatAPI(string token, string charId)
		{
			StartCoroutine(APIManager.getInstance().getFirstMessage(charId, token, delegate(IBaseResultEntity resultEntity, string errorMsg) {
				ChatScene.getInstance().hideWaiting();
				if (resultEntity != null)
				{
					var getFirstChatResultEntity = (GetFirstChatResultEntity) resultEntity;
					if (getFirstChatResultEntity.err_code == APIManager.ERROR_CODE_SUCCESS)
					{
						var first_chat_text_1 = getFirstChatResultEntity.data.result.first_chat_text_1;
						var first_chat_text_2 = getFirstChatResultEntity.data.result.first_chat_text_2;
						if (!string.IsNullOrEmpty(first_chat_text_1))
						{
							addMessageToQueue(charId, new Message(first_chat_text_1, MessageType.TEXT));
						}
						if (!string.IsNullOrEmpty(first_chat_text_2))
						{
							addMessageToQueue(charId, new Message(first_chat_text_2, MessageType.TEXT));
						}
						Log.show("Update first chat charId = " + charId);
						DBManager.setValue(Constants.PLAYER_PREFS_CHARACTER_FIRST_CHAT + charId, Constants.Completion.TRUE);
						showNotifications(charId);
					}
					else
					{
						showDialogWithDefaultCallback(Constants.DIALOG_TITLE_ERROR, getFirstChatResultEntity.err_msg);
					}
				}
				else
				{
					showDialogWithDefaultCallback(Constants.DIALOG_TITLE_ERROR, errorMsg);
				}
			}));
		}
	#endregion

	#region APIs for return chat

		/// <summary>
		/// Uses the same token check and re-login as getFirstChatMessage. When
		/// StringUtils.checkAlarmString gives anything other than NONE for the text, that value
		/// goes to the alarm API; otherwise the text is sent as the return-chat keyword.
		/// </summary>
		public void receiveMessage(string charId, string content)
		{
			if (isNetworkAvailable())
			{
				var token = DBManager.getStringValue(Constants.PLAYER_PREFS_TOKEN);
				ChatScene.getInstance().showWaiting();
				StartCoroutine(APIManager.getInstance().checkToken(token, delegate (IBaseResultEntity tokenBaseResultEntity, string errorMsg) {
					var checkTokenResultEntity = (CheckTokenResultEntity) tokenBaseResultEntity;
					if (checkTokenResultEntity != null)
					{
						if (checkTokenResultEntity.err_code == APIManager.ERROR_CODE_SUCCESS)
						{
							if (StringUtils.checkAlarmString(content) != Constants.AlarmStatus.NONE)
							{
								callGetAlarmAPI(charId, token, StringUtils.checkAlarmString(content));
							}
							else
							{
								callGetReturnChatAPI(charId, content, token, content);
							}
						}
						else
						{
							StartCoroutine(APIManager.getInstance().logIn(PlayerPrefs.GetString(Constants.PLAYER_PREFS_USER_ID), PlayerPrefs.GetString(Constants.PLAYER_PREFS_PASSWORD), delegate(IBaseResultEntity loginBaseResultEntity, string errorMessage) {
								var loginResultEntity = (LoginResultEntity) loginBaseResultEntity;
								if (loginResultEntity != null && loginResultEntity.data.result != null)
								{
									DBManager.saveUserInfo(loginResultEntity, null);
									token = DBManager.getStringValue(Constants.PLAYER_PREFS_TOKEN);
									Log.show("Renew token");
									if (StringUtils.checkAlarmString(content) != Constants.AlarmStatus.NONE)
									{
										callGetAlarmAPI(charId, token, StringUtils.checkAlarmString(content));
									}
									else
									{
										callGetReturnChatAPI(charId, content, token, content);
									}
								}
								else
								{
									showDialogUnknownError();
								}
							}));
						}
					}
					else
					{
						showDialogUnknownError();
					}
				}));
			}
		}

		/// <summary>
		/// Handles the response by type. NONE queues the first item's miss message if present.
		/// NORMAL, QUESTION and SPECIAL queue, for each item, text 1, text 2 and the image,
		/// whichever are present, in that order. CALL queues one call message built from the first
		/// item. NONE and CALL read items[0], so those responses need at least one item. Example:
		/// two items each with text 1 and an image give four messages in the order text, image,
		/// text, image.
		/// </summary>
		private void callGetReturnChatAPI(string charId, string keywork, string token, string content)
		{
			StartCoroutine(APIManager.getInstance().getReturnChat(charId, keywork, token, delegate(IBaseResultEntity resultEntity, string errorMsg) {
				if (resultEntity != null)
				{
					var getChatResultEntity = (GetChatResultEntity) resultEntity;
					if (getChatResultEntity.data.result != null)
					{
						ChatScene.getInstance().hideWaiting();
						var type = getChatResultEntity.data.result.type;
						Log.show("Return chat type: " + type);
						var items = getChatResultEntity.data.result.content;
						if (type == (int) Constants.ChatResponseType.NONE)
						{
							if (!string.IsNullOrEmpty(items[0].chat_miss_message))
							{
								addMessageToQueue(charId, new Message(items[0].chat_miss_message, MessageType.TEXT));
							}
						}
						else if (type == (int) Constants.ChatResponseType.NORMAL || type == (int) Constants.ChatResponseType.QUESTION || type == (int) Constants.ChatResponseType.SPECIAL)
						{
							for (var i = 0; i < items.Count; i++)
							{
								if (!string.IsNullOrEmpty(items[i].response_text_1))
								{
									addMessageToQueue(charId, new Message(items[i].response_text_1, MessageType.TEXT));
								}
								if (!string.IsNullOrEmpty(items[i].response_text_2))
								{
									addMessageToQueue(charId, new Message(items[i].response_text_2, MessageType.TEXT));
								}
								if (!string.IsNullOrEmpty(items[i].response_img))
								{
									addMessageToQueue(charId, new Message(items[i].response_img, MessageType.IMAGE));
								}
							}
						}
						else if (type == (int) Constants.ChatResponseType.CALL)
						{
							addMessageToQueue(charId, new Message(DialScene.FromScene.CHAT, items[0].id.ToString(), items[0].char_img, items[0].tel_name, items[0].voice_data, MessageType.CALL));
						}
					}
					else
					{
						ChatScene.getInstance().hideWaiting();
						showDialogWithDefaultCallback(Constants.DIALOG_TITLE_ERROR, getChatResultEntity.err_msg);
					}
				}
				else
				{
					ChatScene.getInstance().hideWaiting();
					showDialogWithDefaultCallback(Constants.DIALOG_TITLE_ERROR, errorMsg);
				}
			}));
		}
		/// <summary>
		/// charId must parse as an int, which becomes the local notification id; otherwise the
		/// method returns before any request.
		/// </summary>
		private void callGetAlarmAPI(string charId, string token, int seconds)
		{
			int id = 0;
			try
			{
				id = int.Parse(charId);
			}
			catch
			{
				return;
			}
			StartCoroutine(APIManager.getInstance().getAlarmVoice(charId, token, delegate(IBaseResultEntity resultEntity, string errorMsg) {
				ChatScene.getInstance().hideWaiting();
				if (resultEntity != null)
				{
					var getAlarmResultEntity = (GetAlarmResultEntity) resultEntity;
					if (getAlarmResultEntity.data.result != null)
					{
						// Without voice data, only the miss message is queued and no notification
						// is scheduled or cancelled.
						if (string.IsNullOrEmpty(getAlarmResultEntity.data.result.voice_data))
						{
							addMessageToQueue(charId,  new Message(getAlarmResultEntity.data.result.chat_miss_message, MessageType.TEXT));
						}
						else
						{
							// seconds doubles as a status: FAILURE and CANCEL are special values,
							// and any other value is the delay passed to
							// ScheduleAlarmNotification.
							if (seconds == Constants.AlarmStatus.FAILURE)
							{
								addMessageToQueue(charId,  new Message(getAlarmResultEntity.data.result.alert_set_miss_message, MessageType.TEXT));
							}
							else if (seconds == Constants.AlarmStatus.CANCEL)
							{
								// Cancel alarm
								LocalPushNotification.CancelLocalNotification(id, seconds, "Alarm", Constants.NOTIFICATION_ALARM_DEFAULT, true, true, true, Constants.APP_ICON_NAME, charId);
								Log.show("Cancel alarm charId = " + charId);
								addMessageToQueue(charId,  new Message(getAlarmResultEntity.data.result.alert_cancel_message, MessageType.TEXT));
							}
							else
							{
								// Alarm
								LocalPushNotification.ScheduleAlarmNotification(id, seconds, "Alarm", Constants.NOTIFICATION_ALARM_DEFAULT, true, true, true, Constants.APP_ICON_NAME, charId);
								Log.show("Set alarm charId = " + charId + ", seconds = " + seconds);
								addMessageToQueue(charId,  new Message(getAlarmResultEntity.data.result.alert_set_message, MessageType.TEXT));
							}
						}
					}
				}
			}));
		}
	#endregion

	/// <summary>
	/// Reads the notifications of the FriendListCharacterItem held in ChatScene.s_Character and
	/// queues each one not yet recorded as read. Every non-empty part (comment, URL, picture, call)
	/// becomes its own message tagged with the notification id. A notification with several parts
	/// is queued in full, because the read check happens before its first part marks it read.
	/// </summary>
	public void showNotifications(string charId)
	{
		var friendListCharacterItem = (FriendListCharacterItem) ChatScene.s_Character;
		var notifications = friendListCharacterItem.Notifications;
		for (var i = 0; i < notifications.Count; i++)
		{
			if (!ListUtils.isInList(getSavedNotifications(charId).Ids, notifications[i].Id))
			{
				if (!string.IsNullOrEmpty(notifications[i].Comment))
				{
					addMessageToQueue(charId, new Message(notifications[i].Comment, MessageType.TEXT, notifications[i].Id));
				}
				if (!string.IsNullOrEmpty(notifications[i].Url))
				{
					addMessageToQueue(charId, new Message(notifications[i].Url, MessageType.URL, notifications[i].Id));
				}
				if (!string.IsNullOrEmpty(notifications[i].Picture))
				{
					addMessageToQueue(charId, new Message(notifications[i].Picture, MessageType.IMAGE, notifications[i].Id));
				}
				if (!string.IsNullOrEmpty(notifications[i].VoiceData))
				{
					addMessageToQueue(charId, new Message(DialScene.FromScene.CHAT, notifications[i].CharTelId.ToString(), notifications[i].CharImg, notifications[i].TelName, notifications[i].VoiceData, MessageType.CALL, notifications[i].Id));
				}
			}
		}
	}

	/// <summary>
	/// Loads the character's stored read-id list, or starts an empty one, appends notiId only if it
	/// is absent, and writes the JSON back. Example: stored [5] plus id 7 saves [5,7], while adding
	/// 5 again leaves [5].
	/// </summary>
	public void addReadNotification(string charId, int notiId)
	{
		var jsonString = DBManager.getStringValue(Constants.PLAYER_PREFS_CHARACTER_READ_NOTIFICATIONS + charId);
		var item = JsonUtility.FromJson<Notifications>(jsonString);
		if (item == null)
		{
			item = new Notifications();
		}
		if (!ListUtils.isInList(getSavedNotifications(charId).Ids, notiId))
		{
			item.Ids.Add(notiId);
		}
		var json = JsonUtility.ToJson(item);
		DBManager.setValue(Constants.PLAYER_PREFS_CHARACTER_READ_NOTIFICATIONS + charId, json);
	}

	public Notifications getSavedNotifications(string charId)
	{
		var jsonString = DBManager.getStringValue(Constants.PLAYER_PREFS_CHARACTER_READ_NOTIFICATIONS + charId);
		var item = JsonUtility.FromJson<Notifications>(jsonString);
		// When deserialisation yields null, an empty list is returned, so callers never receive
		// null.
		if (item == null)
		{
			item = new Notifications();
		}
		return item;
	}

	public void savedUnReadMessage(string charId, int count)
	{
		// Stores the count under a key built from the constant prefix plus charId.
		DBManager.setValue(Constants.PLAYER_PRERS_CHARACTER_UNREAD_MESSAGES_COUNT + charId, count);
	}

	/// <summary>
	/// Compares each row's numeric Id as a string with charId. A positive count shows the row's
	/// badge with that number; 0 hides the badge and clears its text, which updateBadgeNumber then
	/// skips.
	/// </summary>
	private void updateUnreadMessagesCount(string charId, int count)
	{
		for (var i = 0; i < FriendListScene.s_Characters.Count; i++)
		{
			if (FriendListScene.s_Characters[i].Id.ToString().Equals(charId))
			{
				if (count > 0)
				{
					FriendListScene.s_Characters[i].GameObjectPendingMessagesCountContainer.SetActive(true);
					FriendListScene.s_Characters[i].TxtPendingMessagesCount.text = count.ToString();
				}
				else
				{
					FriendListScene.s_Characters[i].GameObjectPendingMessagesCountContainer.SetActive(false);
					FriendListScene.s_Characters[i].TxtPendingMessagesCount.text = string.Empty;
				}
			}
		}
	}

	/// <summary>
	/// Sums the numbers shown in the rows' badge text rather than the queue lengths, so only
	/// characters in FriendListScene.s_Characters count, and text that does not parse is skipped.
	/// Example: rows showing 2, empty and 3 give a badge of 5.
	/// </summary>
	public void updateBadgeNumber()
	{
		var totalCount = 0;
		for (var i = 0; i < FriendListScene.s_Characters.Count; i++)
		{
			var strCount = FriendListScene.s_Characters[i].TxtPendingMessagesCount.text;
			if (!string.IsNullOrEmpty(strCount))
			{
				try
				{
					totalCount += int.Parse(strCount);
				}
				catch
				{

				}
			}
		}
		setBadgeNumber(totalCount);
	}

	/// <summary>
	/// Calls the static Java method SetBadgeNumber with the total, then disposes the class
	/// reference.
	/// </summary>
	public void setBadgeNumber(int count)
	{
		AndroidJavaClass jc = new AndroidJavaClass(fullClassName);
		if (jc != null)
		{
			jc.CallStatic("SetBadgeNumber" ,count);
			jc.Dispose();
		}
		Log.show("Badge number = " + count);
	}
}
