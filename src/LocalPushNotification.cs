/*
 * Persistent object that connects Android local notifications to scene routing. On Start it
 * survives scene loads and asks the native notification class for a character id. If one is
 * present, it checks the stored token, logging in again with the saved credentials if the token is
 * refused. It then fetches that character's alarm voice and opens the dial scene with it. The
 * public static s_CheckingCharId is set true at start and cleared when there is no id or once the
 * alarm request returns. Static helpers schedule and cancel notifications through
 * LocalNotification.
 */
using System;
using external;
using UnityEngine;
using System.Runtime.InteropServices;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LocalPushNotification : BaseScene
{
    /// <summary>
    /// True while the character id from a notification is still being handled; reset to true on
    /// every Start.
    /// </summary>
    public static bool s_CheckingCharId = true;
    private static string fullClassName = "notification.UnityNotificationManager";
    private static string mainActivityClassName = "com.unity3d.player.UnityPlayerNativeActivity";
    [SerializeField] private bool isDebug;
    /// <summary>
    /// An __Internal import binds to natively linked code, as on iOS builds.
    /// </summary>
    [DllImport("__Internal")]
    private static extern string getNotificationUserInfo();

    void Start()
    {
        s_CheckingCharId = true;
        RegisterForNotif();
        // DontDestroyOnLoad keeps this object, and the coroutines it starts, alive through the
        // scene loads that its own callbacks trigger.
        DontDestroyOnLoad(gameObject);
        AndroidJavaClass jc = new AndroidJavaClass(fullClassName);
        if (jc != null)
        {
            // The value from the native getCharId goes straight to HandleAlarmNotification, where
            // null or empty means there is no alarm to open.
            string charId = jc.CallStatic<string>("getCharId");
            jc.Dispose();
            HandleAlarmNotification(charId);
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    private void RegisterForNotif()
    {
    }

    /// <summary>
    /// Schedules notification id after delay, which the log line treats as seconds. A fixed color
    /// and the ExactAndAllowWhileIdle mode are passed along with the caller's options.
    /// </summary>
    public static void ScheduleAlarmNotification(int id, long delay, string title = "",
        string message = "", bool sound = true, bool vibrate = true, bool lights = true,
        string bigIcon = "", string charId = "")
    {
        Debug.Log($"push {id} delay:{delay} message:{message} startTime:{DateTime.Now} endTime:{DateTime.Now.AddSeconds(delay)}");
        LocalNotification.SendNotification(id, delay, title, message, new Color32(0xff, 0x44, 0x44, 255),
            sound, vibrate, lights, bigIcon, charId, LocalNotification.NotificationExecuteMode.ExactAndAllowWhileIdle);
    }

    /// <summary>
    /// Takes the same parameters as ScheduleAlarmNotification and forwards them with the same color
    /// and mode, so a caller can pass the values it scheduled with.
    /// </summary>
    public static void CancelLocalNotification(int id, long delay, string title = "",
        string message = "", bool sound = true, bool vibrate = true, bool lights = true,
        string bigIcon = "", string charId = "")
    {
        LocalNotification.CancelNotification(id, delay, title, message, new Color32(0xff, 0x44, 0x44, 255),
            sound, vibrate, lights, bigIcon, charId, LocalNotification.NotificationExecuteMode.ExactAndAllowWhileIdle);
    }

    public static void testNativeAndroidCallback()
    {
        Debug.Log("Test native android callback");

        AndroidJavaClass jc = new AndroidJavaClass(fullClassName);
        if (jc != null)
        {
            // Debug aid that calls the native callBackToUnity with three fixed strings.
            jc.CallStatic("callBackToUnity", "Local Push Notification", "HandleLocalNotification", "Hello");
            jc.Dispose();
        }
    }

    /// <summary>
    /// Public, with a single string parameter, so it can also be reached by name through Unity
    /// messaging as well as from Start.
    /// </summary>
    public void HandleAlarmNotification(string message)
    {
        Debug.Log("Unity HandleAlarmNotification() " + message);

        if (!string.IsNullOrEmpty(message))
        {
            getAlarmData(message);
        }
        else
        {
            s_CheckingCharId = false;
        }
    }

    private void getAlarmData(string charId)
    {
        // isNetworkAvailable shows the no-connection dialog itself; in that case nothing else
        // happens here.
        if (isNetworkAvailable())
        {
            string token = DBManager.getStringValue(Constants.PLAYER_PREFS_TOKEN);
            Loading.showLoadingFull();
            // Same token-check and re-login sequence as BaseScene.checkToken, with two
            // differences. Failures load the login scene directly instead of showing a dialog, and
            // the credentials are read with PlayerPrefs.GetString.
            StartCoroutine(APIManager.getInstance().checkToken(token,
                (tokenBaseeResultEntity, errorMsg) =>
                {
                    CheckTokenResultEntity tokenResultEntity = (CheckTokenResultEntity) tokenBaseeResultEntity;

                    if (tokenResultEntity != null)
                    {
                        if(tokenResultEntity.err_code == APIManager.ERROR_CODE_SUCCESS)
                        {
                            callGetAlarmAPI(charId, token);
                        }
                        else
                        {
                            StartCoroutine(APIManager.getInstance().logIn(UnityEngine.PlayerPrefs.GetString(Constants.PLAYER_PREFS_USER_ID), UnityEngine.PlayerPrefs.GetString(Constants.PLAYER_PREFS_PASSWORD), 
                            (loginBaseResultEntity, errorMessage) =>
                            {
                                LoginResultEntity loginResultEntity = (LoginResultEntity)loginBaseResultEntity;
                                if (loginResultEntity != null && loginResultEntity.data.result != null)
                                {
                                    DBManager.saveUserInfo(loginResultEntity);
                                    // The captured token variable is replaced with the newly saved
                                    // token before the alarm request.
                                    token = DBManager.getStringValue(Constants.PLAYER_PREFS_TOKEN);
                                    Log.show("Renew token");
                                    callGetAlarmAPI(charId, token);
                                }
                                else
                                {
                                    // LoadScene switches scenes on a later frame, so hideLoading
                                    // after it still runs within this callback.
                                    SceneManager.LoadScene(Constants.SCENE_LOGIN);
                                    Loading.hideLoading();
                                }
                            }));
                        }
                    }
                    else
                    {
                        SceneManager.LoadScene(Constants.SCENE_LOGIN);
                        Loading.hideLoading();
                    }
                }));
        }
    }

    private void callGetAlarmAPI(string charId, string token)
    {
        StartCoroutine(APIManager.getInstance().getAlarmVoice(charId, token,
                    (resultEntity, errorMsg) =>
                    {
                        // The overlay is hidden first, whatever the response.
                        Loading.hideLoading();
                        if (resultEntity != null)
                        {
                            GetAlarmResultEntity getAlarmResultEntity = (GetAlarmResultEntity)resultEntity;

                            // Dial data is handed over through DialScene's static setter before
                            // the dial scene loads. With no result, the player stays on the
                            // current scene.
                            if (getAlarmResultEntity.data.result != null)
                            {
                                DialScene.setDataFromAlarmNotification(DialScene.FromScene.ALARM_NOTIFICATION, charId,
                                    getAlarmResultEntity.data.result.char_img, getAlarmResultEntity.data.result.tel_name, getAlarmResultEntity.data.result.voice_data);
                                SceneManager.LoadScene(Constants.SCENE_DIAL);
                                Log.show("LocalPushNotification move to DialScene");
                            }
                        }
                        // Cleared on every response, including a null one.
                        s_CheckingCharId = false;
                    }));
    }

    /// <summary>
    /// Uses the message only for logging and always opens the friend list scene.
    /// </summary>
    public void HandleNIFTYNotification(string message)
    {
        Debug.Log("Unity HandleNIFTYNotification() " + message);
        
        SceneManager.LoadScene(Constants.SCENE_FRIEND_LIST);

    }
}
