/*
 * Edits the stored name, login id and password. Start fills the fields from the stored values.
 * After validation a confirm popup appears, and only its OK button runs the network and token
 * checks and sends the trimmed values. On success the new values are stored and the friend list
 * opens; errors show a dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UpdateInfoScene : BaseScene
{

    [SerializeField]
    private InputField m_InputFieldUserName;

    [SerializeField]
    private InputField m_InputFieldUserId;

    [SerializeField]
    private InputField m_InputFieldPassword;

    void Start()
    {
        m_InputFieldUserName.text = DBManager.getStringValue(Constants.PLAYER_PREFS_USER_NAME);
        m_InputFieldUserId.text = DBManager.getStringValue(Constants.PLAYER_PREFS_USER_ID);
        m_InputFieldPassword.text = DBManager.getStringValue(Constants.PLAYER_PREFS_PASSWORD);
    }

    public void onBtnUpdateClick()
    {
        string userName = m_InputFieldUserName.text;
        string userId = m_InputFieldUserId.text;
        string password = m_InputFieldPassword.text;

        // There is no network check yet; that waits for the OK in the popup.
        if (areFieldsValid(userName, userId, password))
        {
            OTPopup popup = OTPopup.createPopup(Constants.DIALOG_TITLE_EMPTY, Constants.DIALOG_CONFIRM_UPDATE_INFO, OTPopup.ButtonType.OK, OTPopup.ButtonType.CANCEL, OTPopup.ButtonType.NONE);
            // Only button 1, labelled OK, gets an action; Cancel just closes the popup.
            popup.setCallBack(() =>
                {
                    if (isNetworkAvailable())
                    {
                        // The values were read at click time, so edits made while the popup is
                        // open are not sent.
                        checkToken((string token) => callUpdateInfoAPI(token, userName.Trim(), userId.Trim(), password.Trim()));
                    }
                }, null, null);
            popup.show();
        }
    }

    private void callUpdateInfoAPI(string token, string userName, string userId, string password)
    {
        StartCoroutine(APIManager.getInstance().updateInfo(userName, userId, password, token, (IBaseResultEntity resultEntity, string errorMsg) =>
            {
                Loading.hideLoading();
                if (resultEntity != null)
                {
                    UpdateInfoResultEntity updateInfoResultEntity = (UpdateInfoResultEntity)resultEntity;
                    if (updateInfoResultEntity.err_code == APIManager.ERROR_CODE_SUCCESS)
                    {
                        // Stores the trimmed values, which Start shows the next time this scene
                        // opens.
                        DBManager.saveUserInfo(userName, userId, password);
                        SceneManager.LoadScene(Constants.SCENE_FRIEND_LIST);
                    }
                    else
                    {
                        showDialogWithDefaultCallback(Constants.DIALOG_TITLE_ERROR, updateInfoResultEntity.err_msg);
                    }
                }
                else
                {
                    showDialogWithDefaultCallback(Constants.DIALOG_TITLE_ERROR, errorMsg);
                }
            }));
    }

    public void onBtnBackClick()
    {
        SceneManager.LoadScene(Constants.SCENE_FRIEND_LIST);
    }
}
