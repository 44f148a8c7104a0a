/*
 * Represents a call entry in the chat: init stores the call's tel id, image and voice data, and
 * onClick hands them to the dial scene marked as coming from chat, then loads that scene on top of
 * the current one.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ChatCallItem : MonoBehaviour
{

	#region Member Variable(s)

        [SerializeField]
        private Image m_ImgAvatar;

        private string charTelId;

        private string charImg;

        private string voiceData;
	#endregion

	#region Property Getter/Setter(s)

		public string CharTelId
		{
			get
			{
				return charTelId;
			}

			set
			{
				charTelId = value;
			}
		}

		public string CharImg
		{
			get
			{
				return charImg;
			}

			set
			{
				charImg = value;
			}
		}

		public string VoiceData
		{
			get
			{
				return voiceData;
			}

			set
			{
				voiceData = value;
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

	public void init(string charTelId, string charImg, string voiceData)
	{
		CharTelId = charTelId;
		CharImg = charImg;
		VoiceData = voiceData;
		Log.show("Set call data from history charTelId = " + charTelId + ", charImg = " + charImg + ", voiceData = " + voiceData);
	}

	public void onClick()
	{
		// The empty string fills the tel-name argument, since this item does not keep a tel name.
		DialScene.setDataFromChat(DialScene.FromScene.CHAT, CharTelId, CharImg, string.Empty, VoiceData);
		// Additive loading keeps the chat scene loaded underneath the dial scene.
		SceneManager.LoadScene(Constants.SCENE_DIAL, LoadSceneMode.Additive);
	}
}
