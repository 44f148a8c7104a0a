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

    private void checkToken(System.Action<string> callAPI)
    {
        string token = DBManager.getStringValue(Constants.PLAYER_PREFS_TOKEN);
        Loading.showLoadingFull();
        StartCoroutine(APIManager.getInstance().checkToken(token, (IBaseResultEntity checkTokenBaseResultEntity, string errorMsg) =>
            {
                CheckTokenResultEntity checkTokenResultEntity = (CheckTokenResultEntity)checkTokenBaseResultEntity;
                if (checkTokenResultEntity != null)
                {
                    if (checkTokenResultEntity.err_code == APIManager.ERROR_CODE_SUCCESS)
                    {
                        callAPI(token);
                    }
                    else
                    {
                        // renew token
                        StartCoroutine(APIManager.getInstance().logIn(DBManager.getStringValue(Constants.PLAYER_PREFS_USER_ID), DBManager.getStringValue(Constants.PLAYER_PREFS_PASSWORD), (IBaseResultEntity loginBaseResultEntity, string errorMessage) =>
                            {
                                LoginResultEntity loginResultEntity = (LoginResultEntity)loginBaseResultEntity;
                                if (loginResultEntity != null && loginResultEntity.data.result != null)
                                {
                                    DBManager.saveUserInfo(loginResultEntity, null);
                                    Log.show("Renew token");
                                    callAPI(DBManager.getStringValue(Constants.PLAYER_PREFS_TOKEN));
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
                    Loading.hideLoading();
                    showDialogUnknownError();
                }
            }));
    }
    public void onBtnUpdateClick()
    {
        string userName = m_InputFieldUserName.text;
        string userId = m_InputFieldUserId.text;
        string password = m_InputFieldPassword.text;

        if (areFieldsValid(userName, userId, password))
        {
            OTPopup popup = OTPopup.createPopup(Constants.DIALOG_TITLE_EMPTY, Constants.DIALOG_CONFIRM_UPDATE_INFO, OTPopup.ButtonType.OK, OTPopup.ButtonType.CANCEL, OTPopup.ButtonType.NONE);
            popup.setCallBack(() =>
                {
                    if (isNetworkAvailable())
                    {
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
