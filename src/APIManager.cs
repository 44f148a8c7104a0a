/*
 * Wraps each chat-service endpoint as a Unity coroutine that builds a WWW request, waits for it,
 * and reports the outcome through a callback. Each JSON method follows the same path. It builds a
 * WWWForm, adds the "token-id" header when the call needs a session, and sends the request. It
 * then yields until the request finishes and parses the body with JsonUtility into a result type
 * for that endpoint. The methods share no mutable state, so calls can overlap. Each one runs only
 * when its IEnumerator is driven, such as by StartCoroutine.
 */
using UnityEngine;
using System.Collections;
using System;
using external;

/// <summary>
/// Derives from the generic Singleton base. Every public method here returns an IEnumerator, so
/// calling one without iterating it sends nothing.
/// </summary>
public class APIManager : Singleton<APIManager>
{
    /// <summary>
    /// Result-code strings kept public so callers can compare them with the codes inside result
    /// entities.
    /// </summary>
    public const string ERROR_CODE_SUCCESS = "0";
    public const string ERROR_CODE_TOKEN_HAS_BEEN_EXPIRED = "002-006";

    /// <summary>
    /// In every call made here, exactly one argument is non-null: either the parsed entity with a
    /// null message, or a null entity with an error text.
    /// </summary>
    public delegate void APICallback(IBaseResultEntity resultEntity, string errorMsg);
    /// <summary>
    /// Streaming counterpart of APICallback: either a clip with a null message, or a null clip with
    /// the WWW error.
    /// </summary>
    public delegate void APIStreamAudioCallback(AudioClip audioClip, string errorMsg);

    /// <summary>
    /// Header name that carries the session token on every authenticated request below.
    /// </summary>
    private readonly string TOKEN_ID = "token-id";
    private readonly string LOGIN_ID = "login_id";
    private readonly string PASSWORD = "password";
    private readonly string FULLNAME = "full_name";
    private readonly string CHARACTER_ID = "character_id";
    /// <summary>
    /// "?" opens a query string and "&amp;" separates later parameters; the PARAM_* prefixes
    /// already include their "=".
    /// </summary>
    private readonly string PARAM_QUESTION_MARK = "?";
    private readonly string PARAM_AND_SYMBOL = "&";
    private readonly string PARAM_KEYWORD = "keyword=";
    private readonly string PARAM_TEXT = "text=";
    private readonly string PARAM_CHARACTER_ID = "char_id=";
    private readonly string PARAM_TYPE = "type=";
    private readonly string PARAM_VOICE_ID = "voice_id=";

    /// <summary>
    /// Registration takes no token: login id, password and full name go as POST form fields, and
    /// the response is parsed as RegisterResultEntity.
    /// </summary>
    public IEnumerator register(string loginId, string password, string fullname, APICallback callback)
    {
        WWWForm form = new WWWForm();
        form.AddField(LOGIN_ID, loginId);
        form.AddField(PASSWORD, password);
        form.AddField(FULLNAME, fullname);
        string registerUrl = "http://api.chatapp.example/api/v1/user-entry";
        // Post the URL to the site
        WWW www = new WWW(registerUrl, form.data, form.headers);
           
        // Yielding the WWW suspends the coroutine until the request completes, so the checks below
        // run on a finished request.
        yield return www;

        // Success needs both a finished request and an empty error; anything else goes straight to
        // the else branch with the WWW error text.
        if (www.isDone && string.IsNullOrEmpty(www.error))
        {
            string json = www.text;

            try
            {
                // JsonUtility throws on malformed JSON, and the catch below turns that into an
                // error-message callback instead of breaking the coroutine.
                RegisterResultEntity resultEntity = JsonUtility.FromJson<RegisterResultEntity>(json);
                if (resultEntity != null)
                {
                    callback(resultEntity, null);
                }
            }
            catch (Exception ex)
            {
                callback(null, ex.Message);
            }
        }
        else
        {
            // Transport or HTTP failure: the WWW error string is passed on as the message.
            callback(null, www.error);
        }
    }

    /// <summary>
    /// Login posts the same id and password fields as registration and parses the reply as
    /// LoginResultEntity; it sends no token.
    /// </summary>
    public IEnumerator logIn(string loginId, string password, APICallback callback)
    {
        WWWForm form = new WWWForm();
        form.AddField(LOGIN_ID, loginId);
        form.AddField(PASSWORD, password);
        string url = "http://api.chatapp.example/api/v1/user-login";
        WWW www = new WWW(url, form.data, form.headers);

        yield return www;

        if (www.isDone && string.IsNullOrEmpty(www.error))
        {
            try
            {
                string json = www.text;
                LoginResultEntity resultEntity = JsonUtility.FromJson<LoginResultEntity>(json);
                if (resultEntity != null)
                {
                    callback(resultEntity, null);
                }
            }
            catch (Exception ex)
            {
                callback(null, ex.Message);
            }
        }
        else
        {
            callback(null, www.error);
        }
    }

    /// <summary>
    /// A null body makes WWW send a GET. The empty form is used only to get a header dictionary to
    /// put the token into.
    /// </summary>
    public IEnumerator getFriendList(string tokenId, APICallback callback)
    {
        WWWForm form = new WWWForm();
        var headers = form.headers;
        headers.Add(TOKEN_ID, tokenId);

        string url = "http://api.chatapp.example/api/v1/get-friend";
        WWW www = new WWW(url, null, headers);

        yield return www;

        if (www.isDone && string.IsNullOrEmpty(www.error))
        {
            try
            {
                string json = www.text;
                GetFriendListResultEntity resultEntity = JsonUtility.FromJson<GetFriendListResultEntity>(json);
                if (resultEntity != null)
                {
                    callback(resultEntity, null);
                }
            }
            catch (Exception ex)
            {
                callback(null, ex.Message);
            }
        }
        else
        {
            callback(null, www.error);
        }
    }

    public IEnumerator searchCharacter(string tokenId, string keyword, APICallback callback)
    {
        WWWForm form = new WWWForm();
        // The keyword is percent-escaped so spaces and symbols survive the query string, e.g.
        // keyword "a b" gives "...?keyword=a%20b".
        string url = "http://api.chatapp.example/api/v1/search-friend-character" + PARAM_QUESTION_MARK + PARAM_KEYWORD + Uri.EscapeDataString(keyword);
        
        var headers = form.headers;
        headers.Add(TOKEN_ID, tokenId);
        WWW www = new WWW(url, null, headers);

        yield return www;

        if (www.isDone && string.IsNullOrEmpty(www.error))
        {
            try
            {
                string json = www.text;
                SearchCharacterResultEntity resultEntity = JsonUtility.FromJson<SearchCharacterResultEntity>(json);
                if (resultEntity != null)
                {
                    callback(resultEntity, null);
                }

            }
            catch (Exception ex)
            {
                callback(null, ex.Message);
            }
        }
        else
        {
            callback(null, www.error);
        }
    }


    /// <summary>
    /// The int overload of AddField writes the character id as a form field; the token goes in the
    /// header, and the request is a POST because data is non-null.
    /// </summary>
    public IEnumerator addCharacter(string tokenId, int charId, APICallback callback)
    {
        WWWForm form = new WWWForm();
        form.AddField(CHARACTER_ID, charId);
        string url = "http://api.chatapp.example/api/v1/add-friend-character";
        var headers = form.headers;
        headers.Add(TOKEN_ID, tokenId);
        WWW www = new WWW(url, form.data, headers);

        yield return www;

        if (www.isDone && string.IsNullOrEmpty(www.error))
        {
            try
            {
                string json = www.text;
                AddNewFriendResultEntity resultEntity = JsonUtility.FromJson<AddNewFriendResultEntity>(json);
                if (resultEntity != null)
                {
                    callback(resultEntity, null);
                }
            }
            catch (Exception ex)
            {
                callback(null, ex.Message);
            }
        }
        else
        {
            callback(null, www.error);
        }
    }

    public IEnumerator getVoiceHistory(string characterId, string tokenId, APICallback callback)
    {
        WWWForm form = new WWWForm();
        var headers = form.headers;
        headers.Add(TOKEN_ID, tokenId);
        // characterId is appended without escaping, so the caller must pass a value that is
        // already valid in a URL, such as a numeric id.
        string url = "http://api.chatapp.example/api/v1/get-voice-history" + PARAM_QUESTION_MARK + PARAM_CHARACTER_ID + characterId;
        WWW www = new WWW(url, null, headers);

        yield return www;

        if (www.isDone && string.IsNullOrEmpty(www.error))
        {
            try
            {
                string json = www.text;
                GetDialHistoryResultEntity resultEntity = JsonUtility.FromJson<GetDialHistoryResultEntity>(json);
                if (resultEntity != null)
                {
                    callback(resultEntity, null);
                }
            }
            catch (Exception ex)
            {
                callback(null, ex.Message);
            }
        }
        else
        {
            callback(null, www.error);
        }
    }

    /// <summary>
    /// Both the voice id (in the query) and the token (in the header) identify the record; the form
    /// body exists only so WWW sends a POST.
    /// </summary>
    public IEnumerator setVoiceHistory(string voiceId, string tokenId, APICallback callback)
    {
        WWWForm form = new WWWForm();
        form.AddField(string.Empty, string.Empty); // POST coudn't be empty, so put a fake param inside

        var headers = form.headers;
        headers.Add(TOKEN_ID, tokenId);

        string url = "http://api.chatapp.example/api/v1/set-voice-history" + PARAM_QUESTION_MARK + PARAM_VOICE_ID + voiceId;

        WWW www = new WWW(url, form.data, headers);

        yield return www;

        if (www.isDone && string.IsNullOrEmpty(www.error))
        {
            try
            {
                string json = www.text;
                SetDialHistoryResultEntity resultEntity = JsonUtility.FromJson<SetDialHistoryResultEntity>(json);
                if (resultEntity != null)
                {
                    callback(resultEntity, null);
                }
            }
            catch (Exception ex)
            {
                callback(null, ex.Message);
            }
        }
        else
        {
            callback(null, www.error);
        }
    }

    public IEnumerator getReturnChat(string characterId, string keyword, string tokenId, APICallback callback)
    {
        WWWForm form = new WWWForm();
        var headers = form.headers;
        headers.Add(TOKEN_ID, tokenId);
        // Two query parameters are joined with "&". For example, characterId "5" and keyword "hi
        // there" produce "?char_id=5&text=hi%20there"; only the text part is escaped.
        string url = "http://api.chatapp.example/api/v1/get-return-chat" + PARAM_QUESTION_MARK
                   + PARAM_CHARACTER_ID + characterId + PARAM_AND_SYMBOL
                   + PARAM_TEXT + Uri.EscapeDataString(keyword);
        WWW www = new WWW(url, null, headers);

        yield return www;

        if (www.isDone && string.IsNullOrEmpty(www.error))
        {
            try
            {
                string json = www.text;

                GetChatResultEntity resultEntity = JsonUtility.FromJson<GetChatResultEntity>(json);
                if (resultEntity != null)
                {
                    callback(resultEntity, null);
                }
            }
            catch (Exception ex)
            {
                callback(null, ex.Message);
            }
        }
        else
        {
            callback(null, www.error);
        }
    }

    /// <summary>
    /// GET request keyed by character id in the query, parsed as GetAlarmResultEntity.
    /// </summary>
    public IEnumerator getAlarmVoice(string characterId, string tokenId, APICallback callback)
    {
        WWWForm form = new WWWForm();
        var headers = form.headers;
        headers.Add(TOKEN_ID, tokenId);
        string url = "http://api.chatapp.example/api/v1/get-alarm-voice" + PARAM_QUESTION_MARK
                        + PARAM_CHARACTER_ID + characterId;

        WWW www = new WWW(url, null, headers);

        yield return www;

        if (www.isDone && string.IsNullOrEmpty(www.error))
        {
            try
            {
                string json = www.text;
                GetAlarmResultEntity resultEntity = JsonUtility.FromJson<GetAlarmResultEntity>(json);
                if (resultEntity != null)
                {
                    callback(resultEntity, null);
                }
            }
            catch (Exception ex)
            {
                callback(null, ex.Message);
            }
        }
        else
        {
            callback(null, www.error);
        }
    }

    /// <summary>
    /// Starts downloading audio from a full URL without headers and hands back a clip once enough
    /// has arrived. Unlike the JSON methods, it does not wait for the download to finish.
    /// </summary>
    public IEnumerator streamAudio(string url, APIStreamAudioCallback callback)
    {
        // Fraction of download progress, between 0 and 1, treated as enough buffered data to begin
        // streaming.
        float wwwProgressLowerLim = 0.3f;

        // Poll interval in seconds between progress checks.
        float waitToStream = 0.1F;
        WWW www = new WWW(url);

        // Loops while the request is unfinished and progress is below 0.3. For example, progress
        // readings of 0.1 and then 0.35 exit on the second check, about 0.2 s in. A download that
        // finishes first exits at once.
        while (!www.isDone && www.progress < wwwProgressLowerLim)
        {
            Log.show(www.progress.ToString());
            yield return new WaitForSeconds(waitToStream);
        }
        // Errors are checked after the wait, so a failed request reports its message and ends the
        // coroutine before any clip is built.
        if (!string.IsNullOrEmpty(www.error))
        {
            callback(null, www.error);
            yield break;
        }

        // The arguments are threeD = false and stream = true, so the clip can play while the rest
        // of the file is still arriving.
        AudioClip speech = www.GetAudioClip(false, true);

        Log.show("Play audio clip from stream");

        callback(speech, null);
    }

    /// <summary>
    /// Parameters map to fields by meaning, not by position: userId goes to login_id and userName
    /// to full_name. The token header marks which account is changed.
    /// </summary>
    public IEnumerator updateInfo(string userName, string userId, string password, 
                                    string tokenId, APICallback callback)
    {
        WWWForm form = new WWWForm();
        form.AddField(LOGIN_ID, userId);
        form.AddField(PASSWORD, password);
        form.AddField(FULLNAME, userName);

        var headers = form.headers;
        headers.Add(TOKEN_ID, tokenId);
        string url = "http://api.chatapp.example/api/v1/update-info";
        // Post the URL to the site
        WWW www = new WWW(url, form.data, headers);

        yield return www;

        if (www.isDone && string.IsNullOrEmpty(www.error))
        {
            try
            {
                string json = www.text;
                UpdateInfoResultEntity resultEntity = JsonUtility.FromJson<UpdateInfoResultEntity>(json);
                if (resultEntity != null)
                {
                    callback(resultEntity, null);
                }
            }
            catch (Exception ex)
            {
                callback(null, ex.Message);
            }
        }
        else
        {
            callback(null, www.error);
        }
    }

    /// <summary>
    /// GET keyed by character id, parsed as GetFirstChatResultEntity.
    /// </summary>
    public IEnumerator getFirstMessage(string characterId, string tokenId, APICallback callback)
    {
        WWWForm form = new WWWForm();
        var headers = form.headers;
        headers.Add(TOKEN_ID, tokenId);
        string url = "http://api.chatapp.example/api/v1/get-chat-first-time" + PARAM_QUESTION_MARK + PARAM_CHARACTER_ID + characterId;
        WWW www = new WWW(url, null, headers);

        yield return www;

        if (www.isDone && string.IsNullOrEmpty(www.error))
        {
            try
            {
                string json = www.text;

                GetFirstChatResultEntity resultEntity = JsonUtility.FromJson<GetFirstChatResultEntity>(json);
                if (resultEntity != null)
                {
                    callback(resultEntity, null);
                }
            }
            catch (Exception ex)
            {
                callback(null, ex.Message);
            }
        }
        else
        {
            callback(null, www.error);
        }
    }

    /// <summary>
    /// GET keyed by character id, parsed as GetNoticeResultEntity.
    /// </summary>
    public IEnumerator getNotice(string characterId, string tokenId, APICallback callback)
    {
        WWWForm form = new WWWForm();
        var headers = form.headers;
        headers.Add(TOKEN_ID, tokenId);
        string url = "http://api.chatapp.example/api/v1/get-notice"  + PARAM_QUESTION_MARK + PARAM_CHARACTER_ID + characterId;
        WWW www = new WWW(url, null, headers);

        yield return www;

        if (www.isDone && string.IsNullOrEmpty(www.error))
        {
            try
            {
                string json = www.text;
                GetNoticeResultEntity resultEntity = JsonUtility.FromJson<GetNoticeResultEntity>(json);
                if (resultEntity != null)
                {
                    callback(resultEntity, null);
                }
            }
            catch (Exception ex)
            {
                callback(null, ex.Message);
            }
        }
        else
        {
            callback(null, www.error);
        }
    }

    /// <summary>
    /// Sends only the token header to the check endpoint; the verdict is in the parsed
    /// CheckTokenResultEntity.
    /// </summary>
    public IEnumerator checkToken(string tokenId, APICallback callback)
    {
        WWWForm form = new WWWForm();
        var headers = form.headers;
        headers.Add(TOKEN_ID, tokenId);
        string url = "http://api.chatapp.example/api/v1/check-user-token";
        WWW www = new WWW(url, null, headers);

        yield return www;

        if (www.isDone && string.IsNullOrEmpty(www.error))
        {
            try
            {
                string json = www.text;

                CheckTokenResultEntity resultEntity = JsonUtility.FromJson<CheckTokenResultEntity>(json);
                if (resultEntity != null)
                {
                    callback(resultEntity, null);
                }
            }
            catch (Exception ex)
            {
                callback(null, ex.Message);
            }
        }
        else
        {
            callback(null, www.error);
        }
    }
}
