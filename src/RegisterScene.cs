/*
 * Creates an account. After checking all three fields and the network it sends the trimmed id,
 * password and name; on success it stores the user info, marks the user logged in and opens the
 * friend list. Failures show the server or request error. A separate button opens the login scene
 * instead.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class RegisterScene : BaseScene
{

    [SerializeField]
    private InputField m_InputFieldUserName;

    [SerializeField]
    private InputField m_InputFieldUserId;

    [SerializeField]
    private InputField m_InputFieldPassword;

    public void onBtnRegisterClick()
    {
        string userName = m_InputFieldUserName.text;
        string userId = m_InputFieldUserId.text;
        string password = m_InputFieldPassword.text;

        // Fields are validated before trimming, as the user typed them.
        if (areFieldsValid(userName, userId, password) && isNetworkAvailable())
        {
            // Trimmed once, so the request and saveUserInfo use the same password.
            password = password.Trim();
            Loading.showLoadingFull();
            // The argument order here is id, password, then name.
            StartCoroutine(APIManager.getInstance().register(userId.Trim(), password, userName.Trim(), (IBaseResultEntity resultEntity, string errorMsg) =>
                {
                    Loading.hideLoading();
                    if (resultEntity != null)
                    {
                        RegisterResultEntity registerResultEntity = (RegisterResultEntity)resultEntity;
                        if (registerResultEntity.err_code == APIManager.ERROR_CODE_SUCCESS)
                        {
                            DBManager.saveUserInfo(registerResultEntity, password);
                            DBManager.setValue(Constants.PLAYER_PREFS_LOGGED_IN, Constants.Completion.TRUE);
                            SceneManager.LoadScene(Constants.SCENE_FRIEND_LIST);
                        }
                        else
                        {
                            showDialogWithDefaultCallback(Constants.DIALOG_TITLE_ERROR, registerResultEntity.err_msg);
                        }
                    }
                    else
                    {
                        showDialogWithDefaultCallback(Constants.DIALOG_TITLE_ERROR, errorMsg);
                    }
                }));
        }
    }

    public void onBtnLoginClick()
    {
        SceneManager.LoadScene(Constants.SCENE_LOGIN);
    }
}
