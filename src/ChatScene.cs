/*
 * Shows a chat with the character held in s_Character. Start fetches saved history through
 * ChatMessageManager and renders it into the scroll view, then either shows pending notifications
 * or requests the first-chat message from MessageQueueHelper. Each frame, Update takes the head of
 * m_Messages and turns it into a character bubble, or into a call that opens the dial scene
 * additively. It then locks the queue for a fixed delay so replies appear one at a time. The
 * user's own messages are stored, shown and passed to MessageQueueHelper.receiveMessage. Any added
 * bubble sets m_IsScrolling, which drives a per-frame scroll to the bottom, and pulling the
 * content past its top pages in older history groups.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class ChatScene : BaseScene {

	[SerializeField]
	private GameObject m_GoHideChatPannel;

	[SerializeField]
	private Text m_TxtHeader;

	[SerializeField]
	private ScrollRect m_ScrollRect;

	[SerializeField]
	private InputField m_InputField;

	[SerializeField]
	private Button m_BtnSend;

	[SerializeField]
	private GameObject m_GoMessageContainer;

	[SerializeField]
	private GameObject m_GoWaiting;

	[SerializeField]
	private GameObject m_OldMessageLoadingIcon;

	[Header("Prefabs")]

	[SerializeField]
	private GameObject m_GoCharacterTextMessage;

	[SerializeField]
	private GameObject m_GoCharacterImageMessage;

	[SerializeField]
	private GameObject m_GoCharacterUrlMessage;

	[SerializeField]
	private GameObject m_GoCharacterCallMessage;

	[SerializeField]
	private GameObject m_GoUserMessage;
	[Header("Sounds")]

	[SerializeField]
	private AudioClip m_AudioClipSend;

	/// <summary>
	/// Character whose chat is shown. Start, initView and onChatRangeClick cast it to
	/// FriendListCharacterItem, so it must hold one before the scene starts.
	/// </summary>
	public static IBaseItem s_Character = null;

	/// <summary>
	/// Typing indicator created by showWaiting. While it exists the send button stays disabled, and
	/// fadeOutWaiting shrinks and then destroys it.
	/// </summary>
	private GameObject m_GoWaitingInstance;

	/// <summary>
	/// Pending character messages, with the head at index 0. If the network is unavailable in Start
	/// it stays this empty list, so no reply is ever played.
	/// </summary>
	private List<MessageQueueHelper.Message> m_Messages = new List<MessageQueueHelper.Message>();

	/// <summary>
	/// Set while one queued message is being shown. waitToLoadAnotherMessage clears it after
	/// MESSAGE_RESPONSE_TIME, which spaces replies 1.5 s apart.
	/// </summary>
	private bool m_LockMessageQueue;

	/// <summary>
	/// True while the typing indicator is shrinking. controlMessageQueue does not take the next
	/// message until this is cleared.
	/// </summary>
	private bool m_FadeOutWaiting;

	/// <summary>
	/// Lets only one older group load per pull. It stays set from the fetch until one second after
	/// the content has been repositioned.
	/// </summary>
	private bool m_IsLoadingOldMessage;

	/// <summary>
	/// If the first history group leaves fewer children than this in the container, one more older
	/// group is loaded at start.
	/// </summary>
	private readonly int MIN_MESSAGE_COUNT_AT_START = 10;

    private string m_CharId;

	private readonly float MESSAGE_RESPONSE_TIME = 1.5f;

	private readonly float MESSAGE_FORWARD_TIME = 0.1f;

	private readonly float WAITING_FADE_OUT_SPEED = 7.0f;

	private readonly float WAITING_WAIT_TO_DESTROY = 0.05f;

	private readonly float SCROLLVIEW_WAIT_TO_SCROLL = 0.2f;

	private readonly float SCROLLVIEW_SPEED = 7.0f;

	/// <summary>
	/// Threshold shared by the normalized scroll position and the typing indicator's x scale.
	/// </summary>
	private readonly float SCROLLVIEW_EPSILON = 0.005f;

	/// <summary>
	/// Starts true so the first frames scroll toward the bottom. addMessageToScrollView and
	/// scrollToBottomAfterLoadingHistory set it again.
	/// </summary>
	private bool m_IsScrolling = true;

	private static ChatScene s_Instance = null;

	private ChatScene() { }

	/// <summary>
	/// Returns the instance that Start registered. Before any Start has run, it creates one through
	/// the private constructor.
	/// </summary>
	public static ChatScene getInstance() {
		if (s_Instance == null) {
			s_Instance = new ChatScene();
		}

		return s_Instance;
	}

	void Start () {
        // The id is read before the network check, which gates only the reset and fetch of the
        // message queue.
        m_CharId = ((FriendListCharacterItem) s_Character).Id.ToString ();
        if (isNetworkAvailableWithoutDialog()) {
            MessageQueueHelper.getInstance().resetMessageQueue(m_CharId);
            m_Messages = MessageQueueHelper.getInstance().getMessageQueue(m_CharId);
        }
		s_Instance = this;
		// The avatars are set on the prefabs before loadHistory instantiates bubbles from them.
		initView ();
		loadHistory ();
	}

	void Update () {
		// The queue is processed before the send button state is computed, so a newly pending
		// message disables sending in the same frame.
		controlMessageQueue(m_CharId);
		controlButtonSendState ();
		scrollToBottomWhenJustAddingMessage ();
		fadeOutWaiting ();
	}

	private void loadHistory() {
		// initFetching returns the newest group. renderOldMessages inserts its bubbles above any
		// existing ones.
		ChatMessageGroupModel latestMessageGroup = ChatMessageManager.getInstance ().initFetching(m_CharId);
		renderOldMessages (latestMessageGroup);

		// If the latest group yields 6 bubbles, then 6 < 10 and one older group is rendered. The
		// check is not repeated, so the total can still stay under 10.
		if (m_GoMessageContainer.transform.childCount < MIN_MESSAGE_COUNT_AT_START) {
			ChatMessageGroupModel olderMessageGroup = ChatMessageManager.getInstance().fetchOlderMessageGroup();
			if (olderMessageGroup != null) {
				renderOldMessages (olderMessageGroup);
			}
		}
		checkFirstChat ();
	}

	/// <summary>
	/// A stored value of TRUE under the prefix plus the character id means the first chat already
	/// happened.
	/// </summary>
	private void checkFirstChat(){
		if (DBManager.getIntValue (Constants.PLAYER_PREFS_CHARACTER_FIRST_CHAT + m_CharId) == Constants.Completion.TRUE) {
			// not first chat
			showSceneTransitionLoading ();
			MessageQueueHelper.getInstance().showNotifications (m_CharId);
		} else {
			MessageQueueHelper.getInstance().getFirstChatMessage(m_CharId);
		}
	}

	private void initView() {
		// While this icon is visible, more history may exist. checkRenderOlderMessage hides it
		// once a fetch returns null.
		m_OldMessageLoadingIcon.SetActive (true);

		// Sprites are assigned on the prefab assets themselves, so every bubble instantiated later
		// carries the character's avatar.
		ChatItem characterTextMessage = m_GoCharacterTextMessage.GetComponent<ChatItem> ();
        characterTextMessage.ImgAvatar.sprite = (s_Character as FriendListCharacterItem).ImgAvatar.sprite;

		ChatItem characterImageMessage = m_GoCharacterImageMessage.GetComponent<ChatItem> ();
		characterImageMessage.ImgAvatar.sprite = (s_Character as FriendListCharacterItem).ImgAvatar.sprite;

		ChatCallItem callMessage = m_GoCharacterCallMessage.GetComponent<ChatCallItem> ();
		callMessage.ImgAvatar.sprite = (s_Character as FriendListCharacterItem).ImgAvatar.sprite;

		ChatUrlItem chatUrlItem = m_GoCharacterUrlMessage.GetComponent<ChatUrlItem> ();
		chatUrlItem.ImgAvatar.sprite = (s_Character as FriendListCharacterItem).ImgAvatar.sprite;

		m_TxtHeader.text = (s_Character as FriendListCharacterItem).TxtName.text;

		// A disabled character gets a non-interactable input. onChatRangeClick shows the reason in
		// a popup.
		if ((s_Character as FriendListCharacterItem).Status == (int) Constants.ChatStatus.DISABLED) {
			InputField.interactable = false;
		}
	}

	/// <summary>
	/// Ignores scrollPos and decides from the content's anchored position instead. Nothing happens
	/// while a load is running or after history is exhausted.
	/// </summary>
	public void checkRenderOlderMessage(Vector2 scrollPos) {
        
		if (!m_IsLoadingOldMessage && m_OldMessageLoadingIcon.activeSelf) {
                                 
            // Loads only after the content is pulled more than one unit past its top and no touch
            // or left mouse button is down, that is, once the drag is released.
            if (m_ScrollRect.content.anchoredPosition.y < -1.0f && Input.touchCount == 0 && !Input.GetMouseButton (0)) {
				ChatMessageGroupModel olderMessageGroup = ChatMessageManager.getInstance ().fetchOlderMessageGroup ();

				if (olderMessageGroup == null) {
					m_OldMessageLoadingIcon.SetActive(false);
				} else {
					m_IsLoadingOldMessage = true;
					m_ScrollRect.StopMovement ();
                    // Movement stays unrestricted while the content grows and is restored to
                    // Elastic one second after repositioning.
                    m_ScrollRect.movementType = ScrollRect.MovementType.Unrestricted;

                    // The bubble that was at the top before the insertion. It serves as the anchor
                    // that keeps the reader's place.
                    RectTransform firstChildRectTransform = (RectTransform) m_ScrollRect.content.GetChild (0);
					renderOldMessages (olderMessageGroup);
                                        
					// recalculate the rectsize
					LayoutRebuilder.ForceRebuildLayoutImmediate (m_ScrollRect.content);

					// The repositioning is run through BaseUtils.RunAction with zero delay, after
					// the layout has been rebuilt.
					StartCoroutine (BaseUtils.RunAction (0.0f,
                     () => {
                         // If the old top bubble is now off screen, the content is moved so that
                         // bubble sits at the top, clamped to 0..(content height − viewport
                         // height). Example: content 2000, viewport 800, child y −1200 gives
                         // position 1200, which is within 0..1200.
                         if (!ScreenUtils.IsVisibleFrom (firstChildRectTransform, Camera.main)) {
                             RectTransform content = m_ScrollRect.content;
                             content.anchoredPosition = new Vector2 (0.0f, Mathf.Clamp (-firstChildRectTransform.anchoredPosition.y, 0, content.rect.height - ((RectTransform) m_ScrollRect.transform).rect.height));
                         }
                         StartCoroutine (BaseUtils.RunAction (1.0f,
                             () => {
                                 m_ScrollRect.movementType = ScrollRect.MovementType.Elastic;
                                 m_IsLoadingOldMessage = false;
						}));
					}));
				}
			}
		}
	}

	private void sendMessage(string content) {

		// The message is stored before its bubble is shown.
		ChatMessageManager.getInstance ().addMessage (new ChatMessageModel (content, true, ChatMessageModel.ChatMessageTypeEnum.TEXT), true);
       
		GameObject itemPrefabs = Instantiate (m_GoUserMessage);

		ChatItem userMessage = itemPrefabs.GetComponent<ChatItem>();
		userMessage.TxtContent.text = content;

		// The bubble is parented after MESSAGE_FORWARD_TIME (0.1 s).
		StartCoroutine (addMessageToScrollView (itemPrefabs, this.MESSAGE_FORWARD_TIME));
	}

	private void controlMessageQueue(string charId) {
		// A message is taken only when the queue is non-empty, unlocked, no indicator is fading
		// and the dial scene is not open.
		if (m_Messages.Count > 0 && !m_LockMessageQueue && !m_FadeOutWaiting && !DialScene.s_IsInDialScene) {
			m_LockMessageQueue = true;

			if (m_Messages[0].type == MessageQueueHelper.MessageType.TEXT) {
				createTextResponseMessage (m_Messages [0].content);
				// m_Messages is not trimmed here. Only removeMessageFromQueue removes the head, so
				// the next frame sees a new head only through the list the helper returned.
				MessageQueueHelper.getInstance().removeMessageFromQueue (charId);
			} else if(m_Messages[0].type == MessageQueueHelper.MessageType.IMAGE) {
				createImageResponseMessage (m_Messages [0].content);
				MessageQueueHelper.getInstance().removeMessageFromQueue (charId);
			} else if (m_Messages[0].type == MessageQueueHelper.MessageType.URL) {
				createUrlResponseMessage (m_Messages [0].content);
				MessageQueueHelper.getInstance().removeMessageFromQueue (charId);
			} else if (m_Messages[0].type == MessageQueueHelper.MessageType.CALL) {
				createCallResponseMessage (m_Messages [0]);
				// DialScene's static fields are filled before the additive load. s_IsInDialScene
				// then pauses this queue until the dial scene is destroyed.
				DialScene.setDataFromChat (DialScene.FromScene.CHAT, m_Messages [0].charTelId, m_Messages [0].charImg, m_Messages [0].telName, m_Messages [0].voiceData);
				SceneManager.LoadScene (Constants.SCENE_DIAL, LoadSceneMode.Additive);
				MessageQueueHelper.getInstance().removeMessageFromQueue (charId);
			}

			playMessageSound ();

			Log.show("Message queue length: " + m_Messages.Count);
			// Unlocks the queue after 1.5 s.
			StartCoroutine (waitToLoadAnotherMessage(this.MESSAGE_RESPONSE_TIME));
		}

        // Whenever the queue is empty, the unread count for this character is saved as 0, every
        // frame.
        if (m_Messages.Count == 0) {
			MessageQueueHelper.getInstance ().savedUnReadMessage (m_CharId, 0);
		}
	}

	private void createTextResponseMessage(string message) {
		GameObject itemPrefabs = Instantiate (m_GoCharacterTextMessage);

		ChatItem characterMessage = itemPrefabs.GetComponent<ChatItem>();
		characterMessage.TxtContent.text = message;

		StartCoroutine (addMessageToScrollView (itemPrefabs));
	}

	private void createCallResponseMessage(MessageQueueHelper.Message message) {
		GameObject itemPrefabs = Instantiate (m_GoCharacterCallMessage);

		ChatCallItem callMessage = itemPrefabs.GetComponent<ChatCallItem>();
		callMessage.init (message.charTelId, message.charImg, message.voiceData);

		StartCoroutine (addMessageToScrollView (itemPrefabs));
	}

	private void createUrlResponseMessage(string message) {
		GameObject itemPrefabs = Instantiate (m_GoCharacterUrlMessage);

		ChatUrlItem characterMessage = itemPrefabs.GetComponent<ChatUrlItem>();
		characterMessage.TxtContent.text = message;

		StartCoroutine (addMessageToScrollView (itemPrefabs));
	}

	private void createImageResponseMessage(string url) {
		GameObject itemPrefabs = Instantiate (m_GoCharacterImageMessage);

		ChatItem characterMessage = itemPrefabs.GetComponent<ChatItem>();
		characterMessage.loadImgFromUrl (url);

		StartCoroutine (addMessageToScrollView (itemPrefabs));
	}

	/// <summary>
	/// worldPositionStays false keeps the prefab's local layout under the container. Setting
	/// m_IsScrolling starts the scroll to the bottom.
	/// </summary>
	private IEnumerator addMessageToScrollView(GameObject itemPrefabs, float waitSeconds = 0f) {
		yield return new WaitForSeconds (waitSeconds);

		itemPrefabs.transform.SetParent (m_GoMessageContainer.transform, false);
		m_IsScrolling = true;
	}

	private void fadeOutWaiting() {
		if (m_FadeOutWaiting) {
			// Each frame the scale moves 7·deltaTime of the way to zero. At 60 fps that is about
			// 11.7%, so x drops below 0.005 after about 43 frames (≈0.7 s).
			m_GoWaitingInstance.transform.localScale = Vector3.Lerp (m_GoWaitingInstance.transform.localScale, Vector3.zero, this.WAITING_FADE_OUT_SPEED * Time.deltaTime);
			if (m_GoWaitingInstance.transform.localScale.x < this.SCROLLVIEW_EPSILON) {
				m_FadeOutWaiting = false;
				// Fading ends here, which can resume the queue, but the instance lives 0.05 s
				// longer. The send button stays disabled until it is destroyed.
				StartCoroutine (waitToDestroyWaiting (this.WAITING_WAIT_TO_DESTROY));
			}
		}
	}

	private IEnumerator waitToDestroyWaiting(float seconds) {
		yield return new WaitForSeconds (seconds);
		Destroy (m_GoWaitingInstance);
	}

	private void scrollToBottomWhenJustAddingMessage() {
		if (m_IsScrolling) {
			// Canvases are updated so the normalized position reflects any newly parented content
			// before the lerp.
			Canvas.ForceUpdateCanvases();

			float currentVerticalNormalizedPosition = m_ScrollRect.verticalNormalizedPosition;

			// Eases toward 0, the bottom, until within SCROLLVIEW_EPSILON.
			m_ScrollRect.verticalNormalizedPosition = Mathf.Lerp (currentVerticalNormalizedPosition, 0.0f, this.SCROLLVIEW_SPEED * Time.deltaTime);
			if (m_ScrollRect.verticalNormalizedPosition <= this.SCROLLVIEW_EPSILON) {
                m_IsScrolling = false;

            }
            Canvas.ForceUpdateCanvases ();
		}
	}

	private IEnumerator scrollToBottomAfterLoadingHistory() {
		// Gives the rendered history 0.2 s before the scroll to the bottom begins.
		yield return new WaitForSeconds (this.SCROLLVIEW_WAIT_TO_SCROLL);
		m_IsScrolling = true;
	}

	private void controlButtonSendState() {
		// Sending is disabled for blank or whitespace input, while the typing indicator exists, or
		// while any message is queued.
		if (InputField.text.Trim().Length == 0 || m_GoWaitingInstance != null || m_Messages.Count > 0) {
			m_BtnSend.interactable = false;
		} else {
			m_BtnSend.interactable = true;
		}
	}

	private void clearInputField() {
		InputField.text = string.Empty;
	}

	public void showWaiting() {
		m_GoWaitingInstance = Instantiate (m_GoWaiting);
		StartCoroutine (addMessageToScrollView (m_GoWaitingInstance, this.MESSAGE_FORWARD_TIME));
	}

	public void hideWaiting() {
		// Only starts the fade. fadeOutWaiting reads m_GoWaitingInstance, so showWaiting must have
		// run first.
		m_FadeOutWaiting = true;
	}

	private void playMessageSound() {
		// An AudioSource is required on this GameObject. Stopping first restarts a clip already in
		// progress.
		AudioSource audioSource = GetComponent<AudioSource> ();
		audioSource.Stop ();
		audioSource.clip = m_AudioClipSend;
		audioSource.Play ();
	}

	private IEnumerator waitToLoadAnotherMessage(float seconds) {
		yield return new WaitForSeconds (seconds);
		m_LockMessageQueue = false;
	}

	private void renderOldMessages (ChatMessageGroupModel messageGroup) {
        // Walks from last to first and moves each bubble to first sibling, so the list order is
        // kept above existing bubbles. For [A,B,C], C goes on top, then B above it, then A, giving
        // A,B,C.
        for (int i = messageGroup.list_message.Count - 1; i >= 0; i--) {
			ChatMessageModel chatMessage = messageGroup.list_message [i];
			GameObject itemPrefabs = null;

			// The user's own messages are always rendered as text.
			if (chatMessage.is_mychat) {
				itemPrefabs = Instantiate (m_GoUserMessage, m_GoMessageContainer.transform, false);
				ChatItem userMessageItemScript = itemPrefabs.GetComponent<ChatItem> ();
				userMessageItemScript.TxtContent.text = chatMessage.message;
			} else {
				switch (chatMessage.type) {
				case ChatMessageModel.ChatMessageTypeEnum.TEXT:
					itemPrefabs = Instantiate (m_GoCharacterTextMessage, m_GoMessageContainer.transform, false);
					ChatItem characterMessageItemScript = itemPrefabs.GetComponent<ChatItem> ();
					characterMessageItemScript.TxtContent.text = chatMessage.message;
					break;
				case ChatMessageModel.ChatMessageTypeEnum.IMAGE:
					itemPrefabs = Instantiate (m_GoCharacterImageMessage, m_GoMessageContainer.transform, false);
					ChatItem characterImageMessageItemScript = itemPrefabs.GetComponent<ChatItem> ();
					characterImageMessageItemScript.loadImgFromUrl (chatMessage.message);
					break;
				case ChatMessageModel.ChatMessageTypeEnum.URL:
					itemPrefabs = Instantiate (m_GoCharacterUrlMessage, m_GoMessageContainer.transform, false);
					ChatUrlItem characterUrlMessageItemScript = itemPrefabs.GetComponent<ChatUrlItem> ();
					characterUrlMessageItemScript.TxtContent.text = chatMessage.message;
					break;
				case ChatMessageModel.ChatMessageTypeEnum.CALL:
					itemPrefabs = Instantiate (m_GoCharacterCallMessage, m_GoMessageContainer.transform, false);
					ChatCallItem characterCallMessageItemScript = itemPrefabs.GetComponent<ChatCallItem> ();
					characterCallMessageItemScript.init (chatMessage.charTelId, chatMessage.avatar, chatMessage.message);
					break;
				}
			}
            
			// itemPrefabs stays null for a character message type the switch does not handle.
			if (itemPrefabs != null) {
				itemPrefabs.transform.SetAsFirstSibling ();
			}

			// The scroll is queued after the last insertion. An empty group starts no scroll.
			if (i == 0) {
				StartCoroutine (scrollToBottomAfterLoadingHistory ());
			}
            
		}
	}

	public void onBtnBackClick() {
		Loading.hideLoading ();
        // The unread count saved after the unload is the number of messages still queued.
        SceneManager.UnloadScene(Constants.SCENE_CHAT);
		MessageQueueHelper.getInstance ().savedUnReadMessage (m_CharId, m_Messages.Count);
	}

	public void onBtnDialHistoryClick() {
		SceneManager.LoadScene (Constants.SCENE_DIAL_HISTORY, LoadSceneMode.Additive);
	}

	public void onBtnSendClick() {
		string inputFieldContent = InputField.text;
		if (inputFieldContent != null && inputFieldContent.Trim().Length > 0) {
			sendMessage (inputFieldContent);
			clearInputField ();
			// The helper receives the message after the bubble and the stored copy are created.
			MessageQueueHelper.getInstance ().receiveMessage (m_CharId, inputFieldContent);
		}

		// The sound plays even when blank input sent nothing.
		playMessageSound ();
	}

	public void onChatRangeClick() {
        // Only disabled characters get a popup. Its OK callback is null, so the popup just closes.
        if ((s_Character as FriendListCharacterItem).Status == (int) Constants.ChatStatus.DISABLED) {
            OTPopup received_dlg = OTPopup.createPopup (Constants.DIALOG_TITLE_EMPTY, Constants.DIALOG_CONTENT_CHARATER_IS_DISABLED, OTPopup.ButtonType.OK, OTPopup.ButtonType.NONE, OTPopup.ButtonType.NONE);
            received_dlg.setCallBack(null, null, null);
            received_dlg.show ();
        }
	}

	public InputField InputField {
		get {
			return m_InputField;
		}
		set {
			m_InputField = value;
		}
	}
}
