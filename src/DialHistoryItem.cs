/*
 * Shows one row of the dial history list. setData copies a history entry into the row: it starts
 * an asynchronous avatar load, fills the name and date text, and keeps the tel id, tel image and
 * voice URL for later use. A click is forwarded to whatever Callback the owner has assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using external;

public class DialHistoryItem : MonoBehaviour, IBaseItem
{
	#region Member Variable(s)

		[SerializeField]
		private Image m_ImgAvatar;

		[SerializeField]
		private Text m_TxtContent;

		[SerializeField]
		private Text m_TxtDate;

		private int m_CharTelId;

		private string m_SoundUrl;

		private string m_CharTelImg;
		private onItemClickListener m_Callback;
	#endregion

    public delegate void onItemClickListener();

	public void onItemClick()
	{
		// Callback must be assigned before the row can be clicked; invoking a null delegate
		// throws.
		m_Callback();
	}

	public void setData(GetDialHistoryResultEntity.Item item)
	{
		var url = item.char_img;
		// The avatar is set only when the texture arrives, which can be after the fields below are
		// filled; a null texture keeps the previous sprite.
		ImageLoader.getInstance().loadImageFromURL(url, delegate(Texture2D tex) {
            if (tex != null)
            {
                ImgAvatar.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one / 2);
            }
        });
		CharTelImg = item.char_tel_img;
		TxtContent.text = item.tel_name;
		SoundUrl = item.voice_data;
		CharTelId = item.char_tel_id;
		// The server's created_at string is parsed into a date and formatted again for display.
		TxtDate.text = DateTimeUtils.parseDateTimeToString(DateTimeUtils.parseStringToDateTime(item.created_at));
	}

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

		public Text TxtContent
		{
			get
			{
				return m_TxtContent;
			}

			set
			{
				m_TxtContent = value;
			}
		}

		public Text TxtDate
		{
			get
			{
				return m_TxtDate;
			}

			set
			{
				m_TxtDate = value;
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

		public string SoundUrl
		{
			get
			{
				return m_SoundUrl;
			}

			set
			{
				m_SoundUrl = value;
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

		public string CharTelImg
		{
			get
			{
				return m_CharTelImg;
			}

			set
			{
				m_CharTelImg = value;
			}
		}
	#endregion
}
