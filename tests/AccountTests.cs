/*
 * Drives the account screens end to end. Tests set up stored values through DBManager, or server
 * state through post and registerUser, and every test calls start with the scene expected first;
 * most then type into fields given by their member names, tap by label and wait until a scene is
 * loaded or a text is shown. Where registerUser's array is used, its first two entries serve as
 * login id and password, and its third is compared with the token stored later. Waiting goes
 * through until, untilShown and frames because scene changes and requests finish on later frames,
 * not within a tap.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The start, terms of use, register, log in, the refused token, update info, offline.
/// </summary>
public class AccountTests : AppTest
{
    [Fact]
    public void firstRunPreparesStorageAndTheToggleThenShowsTheTerms()
    {
        start(Constants.SCENE_TERMS_OF_USE);

        Assert.True(PlayerPrefs.HasKey(Constants.PLAYER_PREFS_LOGGED_IN));
        // The native call text is matched character for character, including the key's spelling,
        // so this string has to change along with the code that builds the call.
        Assert.Contains(Host.NativeCalls, call => call.Contains("SetToggle(PLAYER_PRERS_TOOGLE, 1)"));
        Assert.Equal(Constants.FRAME_RATE, Application.targetFrameRate);
    }

    [Fact]
    public void startRoutesByTermsAndLoginState()
    {
        DBManager.prepareDbForTheFirstTime();
        DBManager.setValue(Constants.PLAYER_PREFS_READ_TERMS_OF_USE, Constants.Completion.TRUE);
        // No assert follows because start is given the scene each stored state must lead to: read
        // terms with no login gives Login here, and a registered user gives the friend list below.
        start(Constants.SCENE_LOGIN);

        // Host.Reset runs before registerUser so that the second start begins anew from the state
        // registerUser leaves behind.
        Host.Reset();
        registerUser();
        start(Constants.SCENE_FRIEND_LIST);
    }

    [Fact]
    public void agreeingToTheTermsOpensRegister()
    {
        start(Constants.SCENE_TERMS_OF_USE);
        tap("同意する");

        until(() => loaded(Constants.SCENE_REGISTER));
        Assert.True(DBManager.agreedTermOfUse());
    }

    [Fact]
    public void registerRefusesAnEmptyFieldThenLogsTheNewUserIn()
    {
        start(Constants.SCENE_TERMS_OF_USE);
        tap("同意する");
        until(() => loaded(Constants.SCENE_REGISTER));

        // Tapping 登録 with every field still empty must bring up the empty-field dialog, and that
        // dialog has to be closed with OK before typing.
        tap("登録");
        untilShown(Constants.DIALOG_ERROR_EMPTY_FIELD);
        tap(Constants.BUTTON_OK);
        // The time of day to hundredths keeps the id new on each run against the same server: at
        // 14:30:25.17 it is new14302517.
        string id = "new" + System.DateTime.Now.ToString("HHmmssff");
        type("m_InputFieldUserName", "太郎");
        type("m_InputFieldUserId", id);
        type("m_InputFieldPassword", "password1");
        tap("登録");

        until(() => loaded(Constants.SCENE_FRIEND_LIST));
        Assert.True(DBManager.isLoggedIn());
        Assert.Equal(id, DBManager.getStringValue(Constants.PLAYER_PREFS_USER_ID));
        // Starting again after Reset must reach the friend list directly, so the login has to have
        // been kept in storage.
        Host.Reset();
        start(Constants.SCENE_FRIEND_LIST);
    }

    [Fact]
    public void loginShowsTheServersMessageForAWrongPasswordThenLogsIn()
    {
        string[] user = registerUser();
        // Marking the user logged out makes start route to Login, although registerUser's stored
        // state otherwise leads to the friend list.
        DBManager.setValue(Constants.PLAYER_PREFS_LOGGED_IN, Constants.Completion.FALSE);
        // The expected refusal text is asked of the server with the same wrong password, so the
        // test follows whatever message the server sends.
        string refusal = JsonUtility.FromJson<LoginResultEntity>(post("/api/v1/user-login", null, "login_id", user[0], "password", "password2")).err_msg;
        start(Constants.SCENE_LOGIN);

        type("m_InputFieldUserId", user[0]);
        type("m_InputFieldPassword", "password2");
        tap("ログイン");
        untilShown(refusal);
        tap(Constants.BUTTON_OK);
        type("m_InputFieldPassword", user[1]);
        tap("ログイン");

        until(() => loaded(Constants.SCENE_FRIEND_LIST));
        Assert.True(DBManager.isLoggedIn());
    }

    [Fact]
    public void aRefusedTokenIsRenewedWithTheSavedIdAndPassword()
    {
        string[] user = registerUser();
        // A login made directly against the server leaves the app's saved token refused, and that
        // refusal is what makes the app renew the token from the saved id and password.
        post("/api/v1/user-login", null, "login_id", user[0], "password", user[1]);
        start(Constants.SCENE_FRIEND_LIST);

        untilShown("さくら");
        string token = DBManager.getStringValue(Constants.PLAYER_PREFS_TOKEN);
        Assert.NotEqual(user[2], token);
        // Spaces are stripped so that the match does not depend on how the server spaces its JSON.
        // The test requires err_code 0 for the new token.
        Assert.Contains("\"err_code\":\"0\"", get("/api/v1/check-user-token", token).Replace(" ", ""));
    }

    [Fact]
    public void aFailedRenewalShowsTheDialogThenLogin()
    {
        string[] user = registerUser();
        post("/api/v1/user-login", null, "login_id", user[0], "password", user[1]);
        // A wrong saved password makes the renewal fail as well as the token.
        DBManager.setValue(Constants.PLAYER_PREFS_PASSWORD, "password9");
        start(Constants.SCENE_FRIEND_LIST);

        untilShown(Constants.DIALOG_ERROR_UNKNOWN);
        tap(Constants.BUTTON_OK);
        until(() => loaded(Constants.SCENE_LOGIN));
    }

    [Fact]
    public void updateInfoRefusesATakenIdAndChangesTheNameAfterTheConfirm()
    {
        string[] other = registerUser();
        // The second user is the one start opens on, and the first user's login id is the taken id
        // typed below.
        string[] user = registerUser("太郎");
        start(Constants.SCENE_FRIEND_LIST);
        tap("ユーザー情報");
        until(() => loaded(Constants.SCENE_UPDATE_INFO));
        untilShown("input m_InputFieldUserName: 太郎");

        type("m_InputFieldUserName", "花子");
        type("m_InputFieldUserId", other[0]);
        tap("変更");
        untilShown(Constants.DIALOG_CONFIRM_UPDATE_INFO);
        tap(Constants.BUTTON_CANCEL);
        // Half a second of frames gives a request time to finish in case Cancel sent one, and the
        // name must still be the old one afterwards.
        frames(0.5);
        Assert.Equal("太郎", DBManager.getUserName());
        tap("変更");
        tap(Constants.BUTTON_OK);
        untilShown("このログインIDは既に使われています");
        tap(Constants.BUTTON_OK);
        // The refused change must not touch the stored login id.
        Assert.Equal(user[0], DBManager.getStringValue(Constants.PLAYER_PREFS_USER_ID));
        string id = "upd" + System.DateTime.Now.ToString("HHmmssff");
        type("m_InputFieldUserId", id);
        tap("変更");
        tap(Constants.BUTTON_OK);

        until(() => loaded(Constants.SCENE_FRIEND_LIST));
        Assert.Equal("花子", DBManager.getUserName());
        Assert.Equal(id, DBManager.getStringValue(Constants.PLAYER_PREFS_USER_ID));
        // The friend's greeting must already use the changed name.
        tap("さくら");
        untilShown("はじめまして、花子さん！");
    }

    [Fact]
    public void offlineShowsTheNetworkDialogInsteadOfARequest()
    {
        DBManager.prepareDbForTheFirstTime();
        DBManager.setValue(Constants.PLAYER_PREFS_READ_TERMS_OF_USE, Constants.Completion.TRUE);
        start(Constants.SCENE_LOGIN);
        // Reachability is cut only after start, so the start-up runs normally and the login tap is
        // the first thing to meet the offline state.
        Application.internetReachability = NetworkReachability.NotReachable;

        type("m_InputFieldUserId", "nobody1");
        type("m_InputFieldPassword", "password1");
        tap("ログイン");

        untilShown("インターネット状況を");
        // Waiting before the checks shows that nothing happened after the dialog: the app stays on
        // Login and the user is not logged in.
        frames(0.5);
        Assert.True(loaded(Constants.SCENE_LOGIN));
        Assert.False(DBManager.isLoggedIn());
    }
}
