/*
 * Wraps PlayerPrefs as a small key-value store for login state, user details and settings.
 * prepareDbForTheFirstTime must run before the readers so every key has a defined default. The
 * saveUserInfo overloads copy fields from register or login results, or from edited values. The
 * getters and checks read the same keys, defined in Constants.
 */
using UnityEngine;

public class DBManager 
{
    // Use player prefs to manage table saving
    public static void prepareDbForTheFirstTime() 
    {
        // The terms-of-use key serves as the first-run marker. Once it exists, later launches skip
        // all defaults, so stored values are never reset here.
        if(!PlayerPrefs.HasKey(Constants.PLAYER_PREFS_READ_TERMS_OF_USE))
        {
            // init db
            PlayerPrefs.SetInt(Constants.PLAYER_PREFS_READ_TERMS_OF_USE, Constants.Completion.FALSE);
            PlayerPrefs.SetInt(Constants.PLAYER_PREFS_LOGGED_IN, Constants.Completion.FALSE);
            PlayerPrefs.SetString(Constants.PLAYER_PREFS_TOKEN, string.Empty);
            PlayerPrefs.SetString(Constants.PLAYER_PREFS_USER_NAME, string.Empty);
            PlayerPrefs.SetString(Constants.PLAYER_PREFS_USER_ID, string.Empty);
            PlayerPrefs.SetString(Constants.PLAYER_PREFS_PASSWORD, string.Empty);
            // The toggle is saved locally and also pushed to RemoteNotification so both start as
            // ON.
            PlayerPrefs.SetInt(Constants.PLAYER_PRERS_TOOGLE, Constants.Toggle.ON);

            // set toggle
            RemoteNotification.SetToggle(Constants.Toggle.ON);
        }
    }

    /// <summary>
    /// Stores token, name and login id from the registration reply, plus the password the user
    /// typed, since the reply does not supply one.
    /// </summary>
    public static void saveUserInfo(RegisterResultEntity resultEntity, string password)
    {
        PlayerPrefs.SetString(Constants.PLAYER_PREFS_TOKEN, resultEntity.data.result.token_id);
        PlayerPrefs.SetString(Constants.PLAYER_PREFS_USER_NAME, resultEntity.data.result.full_name);
        PlayerPrefs.SetString(Constants.PLAYER_PREFS_USER_ID, resultEntity.data.result.login_id);
        PlayerPrefs.SetString(Constants.PLAYER_PREFS_PASSWORD, password);
    }

    /// <summary>
    /// When password is null, the stored password is left as it was and only the reply fields are
    /// overwritten.
    /// </summary>
    public static void saveUserInfo(LoginResultEntity resultEntity, string password = null)
    {
        PlayerPrefs.SetString(Constants.PLAYER_PREFS_TOKEN, resultEntity.data.result.token_id);
        PlayerPrefs.SetString(Constants.PLAYER_PREFS_USER_NAME, resultEntity.data.result.full_name);
        PlayerPrefs.SetString(Constants.PLAYER_PREFS_USER_ID, resultEntity.data.result.login_id);
        if(password != null)
        {
            PlayerPrefs.SetString(Constants.PLAYER_PREFS_PASSWORD, password);
        }
    }

    /// <summary>
    /// Updates the profile fields only; the stored token is untouched.
    /// </summary>
    public static void saveUserInfo(string userName, string userId, string password)
    {
        PlayerPrefs.SetString(Constants.PLAYER_PREFS_USER_NAME, userName);
        PlayerPrefs.SetString(Constants.PLAYER_PREFS_USER_ID, userId);
        PlayerPrefs.SetString(Constants.PLAYER_PREFS_PASSWORD, password);
    }   

    public static void setValue(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
    }

    public static void setValue(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
    }

    /// <summary>
    /// PlayerPrefs returns 0 for a missing int key and an empty string for a missing string key.
    /// </summary>
    public static int getIntValue(string key)
    {
        return PlayerPrefs.GetInt(key);
    }

    public static string getStringValue(string key)
    {
        return PlayerPrefs.GetString(key);
    }

    public static bool isLoggedIn()
    {
        // Only 0 reads as not logged in; any other stored int, not just 1, counts as logged in. A
        // missing key reads as 0, so the result is false.
        if(PlayerPrefs.GetInt(Constants.PLAYER_PREFS_LOGGED_IN) == Constants.Completion.FALSE)
        {
            return false;
        }
        return true;
    }

    public static bool agreedTermOfUse()
    {
        // Same rule as isLoggedIn, applied to the terms-of-use flag.
        if(PlayerPrefs.GetInt(Constants.PLAYER_PREFS_READ_TERMS_OF_USE) == Constants.Completion.FALSE)
        {
            return false;
        }
        return true;
    }

    public static string getUserName()
    {
        // Returns an empty string when no name was ever saved.
        string userName = PlayerPrefs.GetString(Constants.PLAYER_PREFS_USER_NAME);
        if (userName == null)
        {
            return string.Empty;
        }
        return userName;
    }
}
