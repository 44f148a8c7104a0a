/*
 * Chat bubble holding a link: openUrl passes the bubble's current content text straight to
 * Application.OpenURL, so whatever text is displayed is what gets opened.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatUrlItem : MonoBehaviour, IBaseItem
{
	#region Member Variable(s)

        [SerializeField]
        private Image m_ImgAvatar;

        [SerializeField]
        private Text m_TxtContent;
	#endregion

	public void openUrl()
	{
		Application.OpenURL(m_TxtContent.text);
	}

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
	#endregion
}
