using UnityEngine;

public class APIConfig{

    #if UNITY_EDITOR

    public const string URL_ROOT_URL = "http://app-server.example";                                                     //Online Testing

    public const string URL_API = "http://app-server.example/api/v1";                                                   //Online Testing

    public const string API_REGISTER = "http://app-server.example/api/v1/user-entry";                                   //Online Testing
    public const string API_LOGIN = "http://app-server.example/api/v1/user-login";                                      //Online Testing

    public const string API_GET_FRIEND_LIST = "http://app-server.example/api/v1/get-friend";                            //Online Testing
    public const string API_SEARCH_CHARACTER = "http://app-server.example/api/v1/search-friend-character";               //Online Testing
    public const string API_ADD_CHARACTER = "http://app-server.example/api/v1/add-friend-character";                    //Online Testing

    public const string API_GET_VOICE_HISTORY = "http://app-server.example/api/v1/get-voice-history";                   //Online Testing
    public const string API_SET_VOICE_HISTORY = "http://app-server.example/api/v1/set-voice-history";                   //Online Testing

    public const string API_CHECK_TOKEN = "http://app-server.example/api/v1/check-user-token";                          //Online Testing

    public const string API_GET_RETURN_CHAT = "http://app-server.example/api/v1/get-return-chat";                       //Online Testing

    public const string API_GET_ALARM_VOICE = "http://app-server.example/api/v1/get-alarm-voice";                       //Online Testing
    public const string API_UPDATE_INFO = "http://app-server.example/api/v1/update-info";                               //Online Testing
    public const string API_GET_FIRST_CHAT = "http://app-server.example/api/v1/get-chat-first-time";                     //Online Testing
    public const string API_GET_NOTICE = "http://app-server.example/api/v1/get-notice";                                  //Online Testing

#else

    public const string URL_ROOT_URL = "http://app-server.example";
    
    public const string URL_API = "http://app-server.example/api/v1";

    public const string API_REGISTER = "http://app-server.example/api/v1/user-entry";
    public const string API_LOGIN = "http://app-server.example/api/v1/user-login";

    public const string API_GET_FRIEND_LIST = "http://app-server.example/api/v1/get-friend";
    public const string API_SEARCH_CHARACTER = "http://app-server.example/api/v1/search-friend-character";
    public const string API_ADD_CHARACTER = "http://app-server.example/api/v1/add-friend-character";

    public const string API_GET_VOICE_HISTORY = "http://app-server.example/api/v1/get-voice-history";
    public const string API_SET_VOICE_HISTORY = "http://app-server.example/api/v1/set-voice-history";

    public const string API_CHECK_TOKEN = "http://app-server.example/api/v1/check-user-token";

    public const string API_GET_RETURN_CHAT = "http://app-server.example/api/v1/get-return-chat";

    public const string API_GET_ALARM_VOICE = "http://app-server.example/api/v1/get-alarm-voice";
    public const string API_UPDATE_INFO = "http://app-server.example/api/v1/update-info";
    public const string API_GET_FIRST_CHAT = "http://app-server.example/api/v1/get-chat-first-time";
    public const string API_GET_NOTICE = "http://app-server.example/api/v1/get-notice";

#endif

}
