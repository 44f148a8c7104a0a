/*
 * Records agreement to the terms, then opens the registration scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TermsOfUseScene : BaseScene
{
    public void onBtnAgreeClick()
    {
        DBManager.setValue(Constants.PLAYER_PREFS_READ_TERMS_OF_USE, Constants.Completion.TRUE);
        SceneManager.LoadScene(Constants.SCENE_REGISTER);
    }
}
