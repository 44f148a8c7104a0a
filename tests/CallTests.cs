/*
 * Drives the voice-call flows end to end through the harness. A chat phrase brings an incoming
 * call, the history screen calls again, and a launch carrying a character id plays the alarm call.
 * Each test taps through real scenes and steps frames until the expected scene or screen text
 * appears. It also reads the server replacement's voice history over HTTP with the token that
 * registerUser stored.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// A voice call, the call history, the launch from a tapped alarm.
/// </summary>
public class CallTests : AppTest
{
    private static string history()
    {
        // Reads character 1's voice history with the stored token. Spaces are stripped so
        // substring checks such as "char_tel_id":101 don't depend on the JSON layout.
        return get("/api/v1/get-voice-history?char_id=1", DBManager.getStringValue(Constants.PLAYER_PREFS_TOKEN)).Replace(" ", "");
    }

    [Fact]
    public void anAnsweredCallStreamsTheVoiceAndIsRecordedADeclinedOneIsNot()
    {
        openQuietChat();
        type("m_InputField", "電話して");
        tap("送信");
        until(() => loaded(Constants.SCENE_DIAL));
        untilShown("text m_TxtName: さくらからの電話");
        // The incoming call must have vibrated the phone before it is answered.
        Assert.True(Host.VibrateCount > 0);
        tap("応答");

        // Playback start and end are detected from the captured Host output lines, not from scene
        // state.
        until(() => output().Contains(">>> AudioSource PLAYING"));
        until(() => !loaded(Constants.SCENE_DIAL));
        Assert.Contains(">>> AudioSource FINISHED", output());
        // The history is polled because the answered call reaches the server only after the dial
        // scene closes.
        until(() => history().Contains("\"char_tel_id\":101"));

        tap("通話");
        until(() => loaded(Constants.SCENE_DIAL));
        tap("拒否");
        until(() => !loaded(Constants.SCENE_DIAL));
        // Half a second of frames gives a declined call time to post anything. The history must
        // still hold only the one answered call.
        frames(0.5);
        Assert.Single(JsonUtility.FromJson<GetDialHistoryResultEntity>(history()).data.result);
    }

    [Fact]
    public void callHistoryListsCallsWithDatesCallsAgainAndIsRefreshed()
    {
        openQuietChat();
        post("/api/v1/set-voice-history?voice_id=101", DBManager.getStringValue(Constants.PLAYER_PREFS_TOKEN), "", "");
        tap("履歴");
        until(() => loaded(Constants.SCENE_DIAL_HISTORY));
        untilShown("text m_TxtContent: さくらからの電話");
        Assert.Contains("text m_TxtDate: " + System.DateTime.Now.ToString("yyyy.MM.dd"), screen());

        tap("さくらからの電話");
        until(() => loaded(Constants.SCENE_DIAL));
        Assert.Equal("http://img.chatapp.example/uploads/char_tel_img/sakura_101.png", DialScene.s_ImgUrl);
        tap("応答");
        until(() => !loaded(Constants.SCENE_DIAL), 20);

        until(() => all<DialHistoryItem>().Count == 2);
        Assert.NotNull(DialHistoryScene.s_Instance);
        tap("戻る");
        until(() => DialHistoryScene.s_Instance == null);
    }

    [Fact]
    public void aTappedAlarmPlaysTheAlarmCallThenTheFriendListAndChatRepliesAgain()
    {
        registerUser();
        markChatSeen();
        Host.LaunchCharId = "1";
        start(Constants.SCENE_DIAL);

        untilShown("text m_TxtName: さくらのモーニングコール");
        until(() => output().Contains(">>> AudioSource PLAYING"));
        until(() => loaded(Constants.SCENE_FRIEND_LIST), 20);
        Assert.False(loaded(Constants.SCENE_DIAL));
        tap("さくら");
        until(() => loaded(Constants.SCENE_CHAT));
        type("m_InputField", "こんにちは");
        tap("送信");
        untilShown("こんにちは！今日もいい天気だね。");
    }
}
