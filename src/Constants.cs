/*
 * Collects app-wide constants: scene names, PlayerPrefs keys, user-facing Japanese dialog and
 * alarm texts, input length limits, and small integer codes. DBManager stores the Completion and
 * Toggle values in PlayerPrefs, so changing them changes how existing saved data is read.
 */
using UnityEngine;

public class Constants
{
    public const string APP_ICON_NAME = "ic_logo";

    // performance
    public const int FRAME_RATE = 60;

    // Scene
    public const string SCENE_HOME = "Home";
    /// <summary>
    /// Each scene constant must match a scene name in the build settings for scene loading by name
    /// to find it.
    /// </summary>
    public const string SCENE_TERMS_OF_USE = "TermsOfUse";
    public const string SCENE_REGISTER = "Register";
    public const string SCENE_LOGIN = "Login";
    public const string SCENE_FRIEND_LIST = "FriendList";
    public const string SCENE_SEARCH = "Search";
    public const string SCENE_USER_MANUAL = "UserManual";
    public const string SCENE_USER_MANUAL_HOW_TO_CHAT = "HowToChat";
    public const string SCENE_USER_MANUAL_HOW_TO_CALL = "HowToCall";
    public const string SCENE_USER_MANUAL_HOW_TO_SEARCH = "HowToSearch";
    public const string SCENE_USER_MANUAL_DETAIL = "UserManualDetail";
    public const string SCENE_DIAL = "Dial";
    public const string SCENE_DIAL_HISTORY = "DialHistory";
    public const string SCENE_CHAT = "Chat";
    public const string SCENE_UPDATE_INFO = "UpdateInfo";

    // Local Storage Keys
    //key value format [ property_name ]
    public const string PLAYER_PREFS_READ_TERMS_OF_USE = "PLAYER_PREFS_READ_TERMS_OF_USE";// int
    /// <summary>
    /// The trailing comments give the PlayerPrefs type for each key: read it with GetInt or
    /// GetString to match how it was written.
    /// </summary>
    public const string PLAYER_PREFS_LOGGED_IN = "PLAYER_PREFS_LOGGED_IN"; // int
    public const string PLAYER_PREFS_USER_NAME = "PLAYER_PREFS_USER_NAME"; // string
    public const string PLAYER_PREFS_USER_ID = "PLAYER_PREFS_USER_ID"; // string
    public const string PLAYER_PREFS_PASSWORD = "PLAYER_PREFS_PASSWORD"; // string
    public const string PLAYER_PREFS_TOKEN = "PLAYER_PREFS_TOKEN"; // string
    public const string PLAYER_PREFS_CHARACTER_FIRST_CHAT = "PLAYER_PREFS_CHARACTER_FIRST_CHAT";
    public const string PLAYER_PREFS_CHARACTER_READ_NOTIFICATIONS = "PLAYER_PREFS_CHARACTER_READ_NOTIFICATIONS"; // string
    public const string PLAYER_PRERS_CHARACTER_UNREAD_MESSAGES_COUNT = "PLAYER_PRERS_CHARACTER_UNREAD_MESSAGES_COUNT";
    public const string PLAYER_PRERS_TOOGLE = "PLAYER_PRERS_TOOGLE"; // int;

    // Notification
    public const string NOTIFICATION_ALARM_DEFAULT = "アラームがあります！";

    // Dialog
    public const string DIALOG_TITLE_EMPTY = "";
    /// <summary>
    /// Dialog texts shown to the user in Japanese. Several contain "\n" to force a line break
    /// inside the dialog.
    /// </summary>
    public const string DIALOG_TITLE_ERROR = "エラー";
    public const string DIALOG_ERROR_NO_NETWORK_CONNECTION = "インターネット状況を\n確認する。";
    public const string DIALOG_ERROR_EMPTY_FIELD = "全て項目を入力してください。";
    public const string DIALOG_ERROR_ID_4_12_CHARACTERS = "IDを4～12文字で\n入力してください。";
    public const string DIALOG_ERROR_PASSWORD_CONTAINS_SPECIAL_CHARACTERS = "パスワードが正しくありません。";
    public const string DIALOG_ERROR_PASSWORD_8_16_CHARACTERS = "パスワードを8～16文字で\n入力してください。";
    public const string DIALOG_ERROR_INPUT_TO_SEARCH = "キーワードを入力してください。";
    public const string DIALOG_ERROR_UNKNOWN= "もう一度ログインしてください";
    public const string DIALOG_CONFIRM_UPDATE_INFO = "ユーザー情報を変更しますか？";
    public const string DIALOG_CONTENT_CHARATER_IS_DISABLED = "送信専用のアカウントです。";

    public const string BUTTON_OK = "はい";
    public const string BUTTON_CANCEL = "いいえ";
   
    /// <summary>
    /// Inclusive length bounds for the login id (4 to 12) and password (8 to 16), matching the
    /// ranges named in the dialog messages above.
    /// </summary>
    public const int FIELD_ID_MIN_LENGTH = 4;
    public const int FIELD_ID_MAX_LENGTH = 12;
    public const int FIELD_PASSWORD_MIN_LENGTH = 8;
    public const int FIELD_PASSWROD_MAX_LENGTH = 16;

    /// <summary>
    /// Alarm phrase suffixes appended after a number of minutes or hours to build an alarm choice
    /// text.
    /// </summary>
    public const string ALARM_SUFFIX_MINUTE = "分後に起こして";
    public const string ALARM_SUFFIX_HOUR = "時間後に起こして";
    public const string ALARM_CANCEL = "起こさなくて大丈夫";
    public const string ALARM_CANCEL_NEW = "起こさなくていい";
    /// <summary>
    /// Placeholder token in bracketed form.
    /// </summary>
    public const string USER_REPLACEMENT = "【user】";

    public static class Completion
    {
        /// <summary>
        /// Int flags stored in PlayerPrefs in place of bools; only 0 counts as false in DBManager's
        /// checks.
        /// </summary>
        public static int FALSE = 0;
        public static int TRUE = 1;
    }

    public static class Toggle
    {
        /// <summary>
        /// Stored under PLAYER_PRERS_TOOGLE; first-run setup writes ON.
        /// </summary>
        public static int OFF = 0;
        public static int ON = 1;
    }

    public static class VoceType
    {
        /// <summary>
        /// Voice kinds start at 1.
        /// </summary>
        public static int CALL = 1;
        public static int ALARM = 2;
    }

    public static class AlarmStatus
    {
        /// <summary>
        /// Non-positive status codes; the negative values mark outcomes other than NONE.
        /// </summary>
        public static int NONE = 0;
        public static int FAILURE = -1;
        public static int CANCEL = -2;
    }

    public enum ChatResponseType
    {
        /// <summary>
        /// Explicit values keep the mapping stable if the enum is parsed from numbers.
        /// </summary>
        NONE = 0,
        NORMAL = 1,
        QUESTION = 2,
        SPECIAL = 3,
        CALL = 4,
    }

    public enum ChatStatus
    {
        /// <summary>
        /// Starts at 1, so 0 is not a defined ChatStatus.
        /// </summary>
        ENABLED = 1,
        DISABLED = 2,
    }
}
