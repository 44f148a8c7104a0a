/*
 * Logs the user in. After field validation and a network check it sends the trimmed id and
 * password; on success it stores the user info, marks the user logged in and opens the friend
 * list. Failures show the server or request error.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LoginScene : BaseScene
{

    [SerializeField]
    private InputField m_InputFieldUserId;

    [SerializeField]
    private InputField m_InputFieldPassword;

    public void onBtnLoginClick()
    {
        string userId = m_InputFieldUserId.text;
        string password = m_InputFieldPassword.text;

        // Null stands for the user name, which this form does not have.
        if (areFieldsValid(null, userId, password) && isNetworkAvailable())
        {
            // Trimmed once here, so the request and saveUserInfo get the same password.
            password = password.Trim();
            Loading.showLoadingFull();
            StartCoroutine(APIManager.getInstance().logIn(userId.Trim(), password, (IBaseResultEntity resultEntity, string errorMsg) =>
                {
                    Loading.hideLoading();
                    if (resultEntity != null)
                    {
                        LoginResultEntity loginResultEntity = (LoginResultEntity)resultEntity;
                        if (loginResultEntity.err_code == APIManager.ERROR_CODE_SUCCESS)
                        {
                            DBManager.saveUserInfo(loginResultEntity, password);
                            // Stored before LoadScene, which replaces this scene.
                            DBManager.setValue(Constants.PLAYER_PREFS_LOGGED_IN, Constants.Completion.TRUE);
                            SceneManager.LoadScene(Constants.SCENE_FRIEND_LIST);
                        }
                        else
                        {
                            showDialogWithDefaultCallback(Constants.DIALOG_TITLE_ERROR, loginResultEntity.err_msg);
                        }
                    }
                    else
                    {
                        showDialogWithDefaultCallback(Constants.DIALOG_TITLE_ERROR, errorMsg);
                    }
                }));
        }
    }

    public void onBtnRegisterClick()
    {
        SceneManager.LoadScene(Constants.SCENE_REGISTER);
    }
}
