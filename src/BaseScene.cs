/*
 * Base MonoBehaviour for scenes, holding shared helpers for the loading overlay, error dialogs,
 * network checks, token renewal and input validation. Dialogs are built with OTPopup and show a
 * single OK button. The unknown-error dialog sends the player back to the login scene when it is
 * dismissed. checkToken chains two APIManager coroutines: a token check and, if the server refuses
 * the token, a fresh login with the stored credentials before the caller's request runs. The
 * Loading overlay is shared state: checkToken turns it on and turns it off itself only on its
 * failure paths.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using System.Collections;

public class BaseScene : MonoBehaviour
{
    /// <summary>
    /// Seconds the full-screen loading overlay stays up during a scene transition.
    /// </summary>
    private readonly float DURATION_WAIT_TO_HIDE_LOADING = 0.3f;

    /// <summary>
    /// Clears any overlay already showing, then starts a coroutine that shows the full-screen
    /// overlay for DURATION_WAIT_TO_HIDE_LOADING seconds and hides it again. The call itself
    /// returns at once.
    /// </summary>
    protected void showSceneTransitionLoading()
    {
        Loading.hideLoading();
        StartCoroutine(waitToHideLoading(DURATION_WAIT_TO_HIDE_LOADING));
    }

    private IEnumerator waitToHideLoading(float seconds)
    {
        Loading.showLoadingFull();
        // WaitForSeconds counts scaled time, so the wait follows Time.timeScale.
        yield return new WaitForSeconds(seconds);
        Loading.hideLoading();
    }

    protected void showDialogWithDefaultCallback(string title, string message)
    {
        OTPopup popup = OTPopup.createPopup(title, message, OTPopup.ButtonType.OK, OTPopup.ButtonType.NONE, OTPopup.ButtonType.NONE);
        // No callback is attached to any of the three button slots.
        popup.setCallBack(null, null, null);
        popup.show();
    }

    protected void showDialogUnknownError()
    {
        OTPopup popup = OTPopup.createPopup(Constants.DIALOG_TITLE_ERROR, Constants.DIALOG_ERROR_UNKNOWN, OTPopup.ButtonType.OK, OTPopup.ButtonType.NONE, OTPopup.ButtonType.NONE);
        // The callback in the first slot goes with the OK button, which is passed first to
        // createPopup, and it loads the login scene.
        popup.setCallBack(delegate ()
        {
            SceneManager.LoadScene(Constants.SCENE_LOGIN);
        }, null, null);
        popup.show();
    }

    /// <summary>
    /// Unlike isNetworkAvailableWithoutDialog, this shows the no-connection error dialog as a side
    /// effect when it returns false.
    /// </summary>
    protected bool isNetworkAvailable()
    {
        if(!ConnectionUtils.isNetworkAvailable())
        {
            showDialogWithDefaultCallback(Constants.DIALOG_TITLE_ERROR, Constants.DIALOG_ERROR_NO_NETWORK_CONNECTION);
            return false;
        }
        return true;
    }

    protected bool isNetworkAvailableWithoutDialog()
    {
        if (!ConnectionUtils.isNetworkAvailable())
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Runs callAPI with the stored token, or with a new one after logging in again with the saved
    /// id and password when the stored one is refused.
    /// </summary>
    protected void checkToken(System.Action<string> callAPI)
    {
        // The stored token is read once here. If the server refuses it, callAPI receives the newly
        // saved token instead of this one.
        string token = DBManager.getStringValue(Constants.PLAYER_PREFS_TOKEN);
        Loading.showLoadingFull();
        StartCoroutine(APIManager.getInstance().checkToken(token, (IBaseResultEntity checkTokenBaseResultEntity, string errorMsg) =>
            {
                CheckTokenResultEntity checkTokenResultEntity = (CheckTokenResultEntity)checkTokenBaseResultEntity;
                if (checkTokenResultEntity != null)
                {
                    if (checkTokenResultEntity.err_code == APIManager.ERROR_CODE_SUCCESS)
                    {
                        // On success the loading overlay is left showing, and callAPI runs inside
                        // the coroutine callback rather than before checkToken returns.
                        callAPI(token);
                    }
                    else
                    {
                        // renew token
                        StartCoroutine(APIManager.getInstance().logIn(DBManager.getStringValue(Constants.PLAYER_PREFS_USER_ID), DBManager.getStringValue(Constants.PLAYER_PREFS_PASSWORD), (IBaseResultEntity loginBaseResultEntity, string errorMessage) =>
                            {
                                LoginResultEntity loginResultEntity = (LoginResultEntity)loginBaseResultEntity;
                                // A renewal counts as successful only when both the entity and its
                                // data.result are non-null.
                                if (loginResultEntity != null && loginResultEntity.data.result != null)
                                {
                                    DBManager.saveUserInfo(loginResultEntity, null);
                                    Log.show("Renew token");
                                    // The token is read again from storage after saveUserInfo, so
                                    // callAPI gets the newly stored value rather than the refused
                                    // one captured above.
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
                    // A null check-token result hides the overlay and shows the dialog that leads
                    // back to login.
                    Loading.hideLoading();
                    showDialogUnknownError();
                }
            }));
    }

    /// <summary>
    /// Shows one error dialog for the first rule that fails and returns false. A null userName
    /// skips the name check, so the same method serves two-field and three-field forms. The rules
    /// run in this order: no field is blank after trimming, the trimmed id length is within the id
    /// bounds, the trimmed password length is within the password bounds, and the trimmed password
    /// holds only ASCII letters, digits and spaces.
    /// </summary>
    protected bool areFieldsValid(string userName, string userId, string password)
    {
        if(userName == null)
        {
            if (userId.Trim().Length == 0 || password.Trim().Length == 0)
            {
                showDialogWithDefaultCallback(Constants.DIALOG_TITLE_ERROR, Constants.DIALOG_ERROR_EMPTY_FIELD);
                return false;
            }
        }
        else
        {

            if (userName.Trim().Length == 0 || userId.Trim().Length == 0 || password.Trim().Length == 0)
            {
                showDialogWithDefaultCallback(Constants.DIALOG_TITLE_ERROR, Constants.DIALOG_ERROR_EMPTY_FIELD);
                return false;
            }
        }
        

        // Both bounds are inclusive and are measured after trimming, so leading and trailing
        // spaces never count toward the length.
        if (userId.Trim().Length < Constants.FIELD_ID_MIN_LENGTH || userId.Trim().Length > Constants.FIELD_ID_MAX_LENGTH)
        {
            showDialogWithDefaultCallback(Constants.DIALOG_TITLE_ERROR, Constants.DIALOG_ERROR_ID_4_12_CHARACTERS);
            return false;
        }

        if (password.Trim().Length < Constants.FIELD_PASSWORD_MIN_LENGTH || password.Trim().Length > Constants.FIELD_PASSWROD_MAX_LENGTH)
        {
            showDialogWithDefaultCallback(Constants.DIALOG_TITLE_ERROR, Constants.DIALOG_ERROR_PASSWORD_8_16_CHARACTERS);
            return false;
        }
        // Spaces inside the password pass this check, because the allowed pattern includes a
        // space.
        if (StringUtils.containsSpecialCharacters(password.Trim()))
        {
            showDialogWithDefaultCallback(Constants.DIALOG_TITLE_ERROR, Constants.DIALOG_ERROR_PASSWORD_CONTAINS_SPECIAL_CHARACTERS);
            return false;
        }

        return true;
    }
}
