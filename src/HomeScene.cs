/*
 * Start-up scene: it sets the frame rate and prepares storage, then, once no alarm character check
 * is pending, opens the terms of use if they are not agreed, else login if the user is not logged
 * in, else the friend list.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class HomeScene : BaseScene
{
    void Start()
    {
        ScreenUtils.setFrameRate(Constants.FRAME_RATE);
        DBManager.prepareDbForTheFirstTime();
        StartCoroutine(waitToLoadNextScene());
    }

    /// <summary>
    /// Waits while a tapped alarm is resolved; its call scene then replaces this one.
    /// </summary>
    private IEnumerator waitToLoadNextScene()
    {
        yield return new WaitUntil(() => !LocalPushNotification.s_CheckingCharId);

        if (!DBManager.agreedTermOfUse())
        {
            SceneManager.LoadScene(Constants.SCENE_TERMS_OF_USE);
        }
        else if (!DBManager.isLoggedIn())
        {
            SceneManager.LoadScene(Constants.SCENE_LOGIN);
        }
        else
        {
            SceneManager.LoadScene(Constants.SCENE_FRIEND_LIST);
        }
    }
}
