/**
 * ChatItem.cs
 *
 * Class for chat item
 */

using UnityEngine;
using UnityEngine.UI;
using external;

/// <summary>
/// Chat bubble that can show text, an avatar and an inline image fetched from a URL; m_ImgUrl is
/// only stored and read back through ImgUrl.
/// </summary>
public class ChatItem : MonoBehaviour, IBaseItem
{
	#region Member Variable(s)

		[SerializeField]
		private Image m_ImgAvatar;

		[SerializeField]
		private Text m_TxtContent;

		[SerializeField]
		private Image m_ImgContent;

		[SerializeField]
		private GameObject m_GoImgPlaceHolder;

		private string m_ImgUrl;

	#endregion

	#region Shared Method(s)

		/// <summary>
		/// Requests the texture asynchronously. When a non-null texture arrives, the placeholder is
		/// hidden and the content image is made fully opaque (alpha 1), then given a sprite
		/// covering the whole texture with its pivot at the centre. A null texture changes nothing,
		/// so the placeholder stays visible.
		/// </summary>
		public void loadImgFromUrl(string url)
        {
            ImageLoader.getInstance().loadImageFromURL(url, delegate(Texture2D tex)
            {
                if (tex != null)
                {
					if (m_GoImgPlaceHolder != null)
					{
						m_GoImgPlaceHolder.SetActive(false);
					}
                    if (m_ImgContent != null)
                    {
                        var update_color = m_ImgContent.color;
                        update_color.a = 1f;
                        m_ImgContent.color = update_color;
                        m_ImgContent.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one / 2);
                    }
                }
            }); // Load image from url
        }

	#endregion

	#region Property Getter/Setter(s)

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

		public Image ImgContent
		{
			get
			{
				return m_ImgContent;
			}

			set
			{
				m_ImgContent = value;
			}
		}

		public string ImgUrl
		{
			get
			{
				return m_ImgUrl;
			}

			set
			{
				m_ImgUrl = value;
			}
		}
	#endregion
}
