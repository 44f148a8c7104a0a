/*
 * Plays an incoming voice call from a character. One of the three setData methods fills the static
 * fields before the scene loads, giving the caller, the audio to stream and the scene it came
 * from. Start vibrates the device repeatedly and loops a ring sound, or answers at once when the
 * call comes from an alarm notification. Answering stops the ringing and streams s_SoundUrl.
 * Update follows the stream through NOT_STARTED_YET, PLAYING and FINISHED, shows a time-out dialog
 * after 15 s without playback, and treats the end of the clip as a decline. Declining plays an end
 * tone twice and then leaves. For an answered call from chat or history, it first checks the
 * token, renews it by login if needed, and records the call through setVoiceHistory.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class DialScene : BaseScene
{

    [SerializeField]
    private GameObject
        m_GoMain;

    [SerializeField]
    private Image
        m_ImgAvatar;

    [SerializeField]
    private Text
        m_TxtName;

    [SerializeField]
    private GameObject
        m_GoBtnAnswer;

    [SerializeField]
    private Button
        m_BtnDecline;

    [Header("Start & End Sound")]

    [SerializeField]
    private AudioClip
        m_AudioClipStart;

    [SerializeField]
    private AudioClip
        m_AudioClipEnd;

    /// <summary>
    /// True from Start to OnDestroy. ChatScene reads it to hold its message queue while a call is
    /// open.
    /// </summary>
    public static bool s_IsInDialScene = false;

    /// <summary>
    /// Set only by setDataFromAlarmNotification. The other two setters fill s_CharTelId, which is
    /// the id sent to setVoiceHistory.
    /// </summary>
    public static string s_CharId;
    public static string s_CharTelId;
    public static string s_Name;
    public static string s_ImgUrl;
    public static string s_SoundUrl = "http://voice-host.example/uploads/tel_mp3/5e02bf4112cfee4bbe324c2541c1e1c9.mp3";
    /// <summary>
    /// Chooses the path in Start, in the time-out dialog's callback and at the end of playEndSound.
    /// </summary>
    public static FromScene s_FromScene;

    private AudioSource m_AudioSource;

    private AudioSourceState m_AudioSourceState;

    /// <summary>
    /// Seconds spent silent in NOT_STARTED_YET. The looping ring keeps isPlaying true, so counting
    /// starts once answering stops it, and the 0.5 s answer delay and the download time count too.
    /// </summary>
    private float m_WaitToStartStreaming;

    private enum AudioSourceState
    {
        NOT_STARTED_YET,
        PLAYING,
        FINISHED
    }

    public enum FromScene
    {
        CHAT,
        DIAL_HISTORY,
        ALARM_NOTIFICATION
    }

    /// <summary>
    /// Gap between vibrations.
    /// </summary>
    private readonly float DURATION_WAIT_FOR_VIBRATION = 2.0f; // 2s

    /// <summary>
    /// Gap between the two plays of the end tone, and after the second one.
    /// </summary>
    private readonly float DURATION_WAIT_FOR_ANOTHER_END_SOUND = 0.4f; // seconds

    /// <summary>
    /// Seconds of silence after answering before the time-out dialog appears.
    /// </summary>
    private readonly float TIME_OUT = 15.0f; // seconds

    /// <summary>
    /// Loop condition for waitToVibrate. It is cleared on answer or decline.
    /// </summary>
    private bool m_IsVibrating = true;

    /// <summary>
    /// Cleared by the time-out or decline. It stops the state tracking in Update and keeps a
    /// late-arriving clip from playing.
    /// </summary>
    private bool m_IsCheckAllowed = true;

    void Start()
    {
        s_IsInDialScene = true;
        Log.show("Dial scene is active");

        m_AudioSource = GetComponent<AudioSource>();
        Log.show("AudioSource NOT_STARTED_YET");

        StartCoroutine(waitToVibrate(this.DURATION_WAIT_FOR_VIBRATION));

        prepareCharacter();

        // An alarm call skips the ring sound and answers immediately.
        if (s_FromScene == FromScene.ALARM_NOTIFICATION)
        {
            onBtnAnswerClick();
        }
        else
        {
            playStartSound(m_AudioSource);
        }
    }

    void OnDestroy()
    {
        s_IsInDialScene = false;
        Log.show("Dial scene is inactive");
    }

    void Update()
    {
        if (m_IsCheckAllowed)
        {
            if (m_AudioSourceState == AudioSourceState.NOT_STARTED_YET)
            {
                if (m_AudioSource.isPlaying)
                {
                    // The ring sound also makes isPlaying true, so playback counts as the voice
                    // only once the answer button is hidden.
                    if (!m_GoBtnAnswer.activeSelf)
                    {
                        m_AudioSourceState = AudioSourceState.PLAYING;
                        Log.show("AudioSource PLAYING");
                    }
                }
                else
                {
                    m_WaitToStartStreaming += Time.deltaTime;
                    Log.show("WaitToStartStreaming = " + m_WaitToStartStreaming);

                    // There is no upper bound on the counter, but showDialogTimeOut clears
                    // m_IsCheckAllowed, so the dialog appears once.
                    if (m_WaitToStartStreaming >= this.TIME_OUT)
                    {
                        Log.show("AudioSource TIME_OUT");
                        showDialogTimeOut();
                    }
                }
            }
            else if (m_AudioSourceState == AudioSourceState.PLAYING)
            {
                if (!m_AudioSource.isPlaying)
                {
                    m_AudioSourceState = AudioSourceState.FINISHED;
                    Log.show("AudioSource FINISHED");
                    // The end of the voice clip takes the same path as pressing decline.
                    onBtnDeclineClick();
                }
            }
        }
    }

    private IEnumerator waitToVibrate(float seconds)
    {
        // The first vibration is immediate, then one every 2 s until m_IsVibrating is cleared.
        while (m_IsVibrating)
        {
            Handheld.Vibrate();
            yield return new WaitForSeconds(seconds);
        }
    }

    private void prepareCharacter()
    {
        if (s_FromScene == FromScene.ALARM_NOTIFICATION
            || s_FromScene == FromScene.CHAT
            || s_FromScene == FromScene.DIAL_HISTORY)
        {
            // The avatar is made fully transparent behind a loading overlay until the texture
            // arrives. If tex is null, both remain.
            if (s_ImgUrl != null)
            {
                Loading.showLoadingWithoutBackground(null);
                Color color = m_ImgAvatar.color;
                color.a = 0.0f;
                m_ImgAvatar.color = color;
                ImageLoader.getInstance().loadImageFromURL(s_ImgUrl, (Texture2D tex) =>
                    {
                        if (tex != null)
                        {
                            // The sprite covers the whole texture with a centred pivot.
                            m_ImgAvatar.sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), Vector2.one * 0.5f);
                            Loading.hideLoading();
                            color.a = 1.0f;
                            m_ImgAvatar.color = color;
                        }
                });
            }

            if (s_Name != null)
            {
                m_TxtName.text = s_Name;
            }
        }
    }

    /// <summary>
    /// Each setter overwrites only its own fields. For example, s_CharTelId keeps its earlier value
    /// after an alarm call.
    /// </summary>
    public static void setDataFromAlarmNotification(FromScene fromScene, string charId, string imgUrl, string name, string soundUrl)
    {
        s_FromScene = fromScene;
        s_CharId = charId;
        s_ImgUrl = imgUrl;
        s_Name = name;
        s_SoundUrl = soundUrl;
    }

    public static void setDataFromDialHistory(FromScene fromScene, string charTelId, string imgUrl, string name, string soundUrl)
    {
        s_FromScene = fromScene;
        s_CharTelId = charTelId;
        s_ImgUrl = imgUrl;
        s_Name = name;
        s_SoundUrl = soundUrl;
    }

    public static void setDataFromChat(FromScene fromScene, string charTelId, string imgUrl, string name, string soundUrl)
    {
        s_FromScene = fromScene;
        s_CharTelId = charTelId;
        s_ImgUrl = imgUrl;
        s_Name = name;
        s_SoundUrl = soundUrl;
    }

    protected void showDialogTimeOut()
    {
        Loading.hideLoading();
        m_IsCheckAllowed = false;
        m_AudioSource.Stop();
        OTPopup popup = OTPopup.createPopup(Constants.DIALOG_TITLE_ERROR, Constants.DIALOG_ERROR_NO_NETWORK_CONNECTION, OTPopup.ButtonType.OK, OTPopup.ButtonType.NONE, OTPopup.ButtonType.NONE);
        popup.setCallBack(() =>
            {
                // Chat and history unload only the dial scene. An alarm call instead loads the
                // friend list as a single scene.
                if (s_FromScene == FromScene.CHAT || s_FromScene == FromScene.DIAL_HISTORY)
                {
                    SceneManager.UnloadScene(Constants.SCENE_DIAL);
                }
                else if (s_FromScene == FromScene.ALARM_NOTIFICATION)
                {
                    SceneManager.LoadScene(Constants.SCENE_FRIEND_LIST);
                }
            }, null, null);
        popup.show();
    }

    public void onBtnDeclineClick()
    {
        
        // Both buttons are disabled so the decline sequence cannot start twice.
        m_BtnDecline.interactable = false;
        if (m_GoBtnAnswer.active)
            m_GoBtnAnswer.GetComponent<Button>().interactable = false;

        m_IsCheckAllowed = false;
        Loading.hideLoading();
        m_IsVibrating = false;
        m_AudioSource.Stop();
        // After 0.5 s the output leaves the earpiece and the end tone plays.
        StartCoroutine(BaseUtils.RunAction(0.5f, () =>
            {
                SoundUtils.playFromEarPiece(false);
                StartCoroutine(playEndSound(m_AudioSource));
            }));
    }

    private void callSetVoiceHistoryAPI(string voiceId, string tokenId)
    {
        // A result of 1 unloads the dial scene and refreshes the history scene if one is open. Any
        // other result, or a null entity, shows an error whose OK unloads the dial scene.
        StartCoroutine(APIManager.getInstance().setVoiceHistory(voiceId, tokenId, (IBaseResultEntity resultEntity, string errorMsg) =>
            {
                Loading.hideLoading();
                if (resultEntity != null)
                {
                    SetDialHistoryResultEntity setVoiceHistoryResultEntity = (SetDialHistoryResultEntity)resultEntity;
                    if (setVoiceHistoryResultEntity.data.result == 1)
                    {
                        Log.show("Set new voice history");
                        SceneManager.UnloadScene(Constants.SCENE_DIAL);
                        if (DialHistoryScene.s_Instance != null)
                        {
                            DialHistoryScene.s_Instance.getDialHistory();
                        }
                    }
                    else
                    {
                        showErrorMessage(Constants.DIALOG_TITLE_ERROR, setVoiceHistoryResultEntity.err_msg);
                    }
                }
                else
                {
                    showErrorMessage(Constants.DIALOG_TITLE_ERROR, errorMsg);
                }
            }));
    }

    private void showErrorMessage(string title, string message)
    {
        Loading.hideLoading();
        OTPopup popup = OTPopup.createPopup(title, message, OTPopup.ButtonType.OK, OTPopup.ButtonType.NONE, OTPopup.ButtonType.NONE);
        popup.setCallBack(() =>
            {
                SceneManager.UnloadScene(Constants.SCENE_DIAL);
            }, null, null);
        popup.show();
    }

    public void onBtnAnswerClick()
    {
        // A ringing clip is stopped and rewound.
        if (m_AudioSource.isPlaying)
        {
            m_AudioSource.Stop();
            m_AudioSource.time = 0f;
        }

        // With looping off, the voice clip plays once, so Update can detect its end.
        m_AudioSource.loop = false;
        m_IsVibrating = false;
        m_GoBtnAnswer.SetActive(false);
        // After 0.5 s the output switches to the earpiece and the stream starts.
        StartCoroutine(BaseUtils.RunAction(0.5f, () =>
            {
                SoundUtils.playFromEarPiece(true);

                streamAudio(s_SoundUrl);
            }));
    }

    private void streamAudio(string url)
    {
        // Without network or with a null url no stream starts, and the time-out in Update then
        // applies.
        if (isNetworkAvailable())
        {
            Log.show("Voice url " + s_SoundUrl);
            if (url != null)
            {
                StartCoroutine(APIManager.getInstance().streamAudio(url, (AudioClip audioClip, string errorMsg) =>
                    {
                        if (audioClip != null)
                        {
                            // A clip that arrives after a time-out or decline is dropped.
                            if (m_IsCheckAllowed)
                            {
                                m_AudioSource.clip = audioClip;
                                m_AudioSource.Play();
                            }
                        }
                        else
                        {
                            showDialogWithDefaultCallback(Constants.DIALOG_TITLE_ERROR, errorMsg);
                        }
                    }));
            }
        }
    }

    private void playStartSound(AudioSource audioSource)
    {
        audioSource.clip = m_AudioClipStart;
        // The ring loops until answer or decline stops it.
        audioSource.loop = true;
        audioSource.Play();
    }

    private IEnumerator playEndSound(AudioSource audioSource)
    {
        audioSource.loop = false;
        audioSource.clip = m_AudioClipEnd;
        audioSource.Play();
        // The same end clip restarts after 0.4 s, giving two tones, and a further 0.4 s passes
        // before leaving.
        yield return new WaitForSeconds(this.DURATION_WAIT_FOR_ANOTHER_END_SOUND);
        audioSource.Play();
        yield return new WaitForSeconds(this.DURATION_WAIT_FOR_ANOTHER_END_SOUND);

        if (s_FromScene == FromScene.CHAT || s_FromScene == FromScene.DIAL_HISTORY)
        {
            // A visible answer button means the call was never answered, so nothing is recorded.
            if (m_GoBtnAnswer.active)
            {
                SceneManager.UnloadScene(Constants.SCENE_DIAL);
            }
            else if (isNetworkAvailable())
            { // receiving a call
                string token = DBManager.getStringValue(Constants.PLAYER_PREFS_TOKEN);
                Log.show("Token loaded");
                Loading.showLoadingFull(null);
				StartCoroutine(APIManager.getInstance().checkToken(token, (IBaseResultEntity checkTokenBaseResultEntity, string errorMsg) =>
                    {
                        CheckTokenResultEntity checkTokenResultEntity = (CheckTokenResultEntity)checkTokenBaseResultEntity;
                        if (checkTokenResultEntity != null)
                        {
                            if (checkTokenResultEntity.err_code == APIManager.ERROR_CODE_SUCCESS)
                            {
                                callSetVoiceHistoryAPI(s_CharTelId, token);
                            }
                            else
                            {
                                // renew token
                                StartCoroutine(APIManager.getInstance().logIn(PlayerPrefs.GetString(Constants.PLAYER_PREFS_USER_ID), PlayerPrefs.GetString(Constants.PLAYER_PREFS_PASSWORD), (IBaseResultEntity loginBaseResultEntity, string errorMessage) =>
                                    {
                                        LoginResultEntity loginResultEntity = (LoginResultEntity)loginBaseResultEntity;
                                        if (loginResultEntity != null && loginResultEntity.data.result != null)
                                        {
                                            DBManager.saveUserInfo(loginResultEntity, null);
                                            token = DBManager.getStringValue(Constants.PLAYER_PREFS_TOKEN);
                                            Log.show("Renew token");
                                            callSetVoiceHistoryAPI(s_CharTelId, token);
                                        }
                                        else
                                        {
                                            Loading.hideLoading();
                                            showDialogUnknownError();
                                        }
                                    }));
                            }
                        }
                        else
                        {
                            // A missing token-check result ends with an unknown-error dialog.
                            Loading.hideLoading();
                            showDialogUnknownError();
                        }
                    }));
            }
        }
        else if (s_FromScene == FromScene.ALARM_NOTIFICATION)
        {
            // Alarm calls return to the friend list without recording history.
            SceneManager.LoadScene(Constants.SCENE_FRIEND_LIST);
        }
    }
}
