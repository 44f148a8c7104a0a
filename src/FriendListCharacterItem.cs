/*
 * Represents a friend-list row for one character, together with the notifications attached to it.
 * setData fills the id, list position, chat status and name, and starts an avatar load. The
 * pending-message badge is hidden in Start and otherwise driven from outside through the exposed
 * container and Text. NotificationItem bundles the parts of one notification (comment, link,
 * picture and an optional call with tel id, name, image and voice), and the row holds a list of
 * them in Notifications.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using external;

public class FriendListCharacterItem : MonoBehaviour, IBaseItem {

    public delegate void onItemClickListener();

    /// <summary>
    /// Id and CharTelId are -1 unless given; the call-related fields stay null when the
    /// notification carries no call.
    /// </summary>
    public class NotificationItem
    {
        private int m_Id = -1;
        private string m_Comment;
        private string m_Url;
        private string m_Picture;

		private int m_CharTelId = -1;
		private string m_TelName;
		private string m_CharImg;
		private string m_VoiceData;

        public NotificationItem(int id, string comment, string url, string picture, int charTelId = -1, string telName = null, string charImg = null, string voiceData = null)
        {
			m_Id = id;
			m_Comment = comment;
			m_Url = url;
			m_Picture = picture;
			m_CharTelId = charTelId;
			m_TelName = telName;
			m_CharImg = charImg;
			m_VoiceData = voiceData;
        }

        /// <summary>
        /// Counts the non-empty parts among comment, URL, picture and voice data; tel id, name and
        /// image are not counted. Example: a comment plus a picture gives 2, and all four empty
        /// gives 0.
        /// </summary>
        public int count()
        {
            var total = 0;
            if (!string.IsNullOrEmpty(Comment))
            {
                total++;
            }
            if (!string.IsNullOrEmpty(Url))
            {
                total++;
            }
            if (!string.IsNullOrEmpty(Picture))
            {
                total++;
            }
            if (!string.IsNullOrEmpty(VoiceData))
            {
                total++;
            }
            return total;
        }

        #region Property Getter/Setter(s)

            public int Id
            {
                get
                {
                    return m_Id;
                }

                set
                {
                    m_Id = value;
                }
            }

            public string Comment
            {
                get
                {
                    return m_Comment;
                }

                set
                {
                    m_Comment = value;
                }
            }

            public string Url
            {
                get
                {
                    return m_Url;
                }

                set
                {
                    m_Url = value;
                }
            }

            public string Picture
            {
                get
                {
                    return m_Picture;
                }

                set
                {
                    m_Picture = value;
                }
            }

			public int CharTelId
			{
				get
				{
					return m_CharTelId;
				}

				set
				{
					m_CharTelId = value;
				}
			}

			public string TelName
			{
				get
				{
					return m_TelName;
				}

				set
				{
					m_TelName = value;
				}
			}

			public string CharImg
			{
				get
				{
					return m_CharImg;
				}

				set
				{
					m_CharImg = value;
				}
			}

			public string VoiceData
			{
				get
				{
					return m_VoiceData;
				}

				set
				{
					m_VoiceData = value;
				}
			}
        #endregion
    }

    #region Member Variable(s)

        [SerializeField]
        private Image m_ImgAvatar;

        [SerializeField]
        private Text m_TxtName;

        [SerializeField]
        private GameObject m_GameObjectPendingMessagesCountContainer;

        [SerializeField]
        private Text m_TxtPendingMessagesCount;

        private onItemClickListener m_Callback;
        /// <summary>
        /// Position, Id and Status stay -1 until setData runs.
        /// </summary>
        private int m_Position = -1;
        private int m_Id = -1;
        /// <summary>
        /// Starts empty; MessageQueueHelper.showNotifications reads this list to queue unread
        /// notifications.
        /// </summary>
        private List<NotificationItem> m_Notifications = new List<NotificationItem>();
        private int m_Status = -1;

    #endregion

    #region Overriden Methods

        private void Start()
        {
            // The badge starts hidden; a count made visible before Start runs would be hidden
            // again here.
            m_GameObjectPendingMessagesCountContainer.SetActive(false);
        }

    #endregion

    #region Class Event Methods

        public void onItemClick()
        {
            // Throws if no Callback has been assigned.
            m_Callback();
        }

		/// <summary>
		/// Records itemPosition as the row's index and copies the server item's id, chat status and
		/// name. The avatar appears later, when the image load completes, and only if a texture was
		/// returned.
		/// </summary>
		public void setData(GetFriendListResultEntity.Item item, int itemPosition)
        {
            Id = item.char_id;
            Position = itemPosition;
			Status = item.chat_status;

			// Load image from url
			ImageLoader.getInstance().loadImageFromURL(item.icon_img, delegate(Texture2D tex)
            {
                if (tex != null)
                {
                    ImgAvatar.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one / 2);
                }
            }); // Load image from url

			TxtName.text = item.char_name;
		}
    #endregion

    #region Property Getter/Setter(s)

        public Image ImgAvatar
        {
            get
            {
                return m_ImgAvatar;
            }

            set
            {
                m_ImgAvatar = value;
            }
        }

        public Text TxtName
        {
            get
            {
                return m_TxtName;
            }

            set
            {
                m_TxtName = value;
            }
        }

        public GameObject GameObjectPendingMessagesCountContainer
        {
            get
            {
                return m_GameObjectPendingMessagesCountContainer;
            }

            set
            {
                m_GameObjectPendingMessagesCountContainer = value;
            }
        }

        public Text TxtPendingMessagesCount
        {
            get
            {
                return m_TxtPendingMessagesCount;
            }

            set
            {
                m_TxtPendingMessagesCount = value;
            }
        }

        public onItemClickListener Callback
        {
            get
            {
                return m_Callback;
            }

            set
            {
                m_Callback = value;
            }
        }

        public int Position
        {
            get
            {
                return m_Position;
            }

            set
            {
                m_Position = value;
            }
        }

        public int Id
        {
            get
            {
                return m_Id;
            }

            set
            {
                m_Id = value;
            }
        }

        public List<NotificationItem> Notifications
        {
            get
            {
                return m_Notifications;
            }

            set
            {
                // Replacing the list swaps the reference; getters hand out the live list, not a
                // copy.
                m_Notifications = value;
            }
        }

        public int Status
        {
            get
            {
                return m_Status;
            }

            set
            {
                m_Status = value;
            }
        }
    #endregion
}
