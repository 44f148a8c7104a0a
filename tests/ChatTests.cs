/*
 * Exercises the chat with character 1: the first-visit greeting and notices, and replies carrying
 * text, an image and a link. It also covers a send-only character, paging older history by pulling
 * the scroll view, and alarm phrases that reach native notification calls. messageCount reads the
 * child count of the message container inside the loaded chat root, so it counts only items
 * actually built on screen.
 */
using System.Linq;
using UnityEngine;
using Player;
using Xunit;

/// <summary>
/// Chat with its history, greeting, notices and replies; alarms set by chat.
/// </summary>
public class ChatTests : AppTest
{
    private static int messageCount()
    {
        return Scenes.find(Host.Roots().First(root => root.name == Constants.SCENE_CHAT).transform, "m_GoMessageContainer").childCount;
    }

    private void send(string text)
    {
        type("m_InputField", text);
        tap("送信");
    }

    [Fact]
    public void chatShowsTheGreetingAndNoticesOneByOneThenRepliesOfEachKindAndKeepsThem()
    {
        registerUser("太郎");
        start(Constants.SCENE_FRIEND_LIST);
        tap("さくら");

        untilShown("はじめまして、太郎さん！さくらです。");
        // Notices arrive one at a time, so the second greeting line is still absent when the first
        // appears.
        Assert.DoesNotContain("いつでも話しかけてね。", screen());
        untilShown("いつでも話しかけてね。");
        untilShown("新しいスタンプが登場したよ！");
        untilShown("http://www.chatapp.example/news/1");
        // After the notices an incoming call opens. Declining it returns to the chat.
        until(() => loaded(Constants.SCENE_DIAL));
        tap("拒否");
        until(() => !loaded(Constants.SCENE_DIAL));
        send("晴れ & 元気?");
        untilShown("元気だよ！");
        untilShown("太郎さんは元気？");
        send("写真みせて");
        untilShown("これ見て！");
        until(() => all<ChatItem>().Any(item => item.ImgContent != null && item.ImgContent.sprite != null));
        tap("http://www.chatapp.example/news/1");
        Assert.Contains("http://www.chatapp.example/news/1", Host.OpenedUrls);

        tap("戻る");
        // Leaving and reopening the chat must rebuild it from saved history, greeting included.
        until(() => !loaded(Constants.SCENE_CHAT));
        tap("さくら");
        untilShown("元気だよ！");
        Assert.Contains("はじめまして、太郎さん！さくらです。", screen());
    }

    [Fact]
    public void aSendOnlyCharacterCantBeWrittenTo()
    {
        registerUser();
        start(Constants.SCENE_FRIEND_LIST);
        tap("運営事務局");
        // The dump marks the input field locked for a send-only character. Tapping the covering
        // panel must then show the disabled-character dialog.
        untilShown("input m_InputField:  (locked)");

        tap("m_GoHideChatPannel");
        untilShown(Constants.DIALOG_CONTENT_CHARATER_IS_DISABLED);
    }

    [Fact]
    public void olderMessagesComeOnPullAndTheGreetingOnce()
    {
        registerUser();
        ChatMessageManager.getInstance().initFetching("1");
        for (int i = 0; i < 25; i++)
        {
            // Twenty-five saved messages alternate sides by parity. The final count of 27 expected
            // below is two items beyond this history.
            ChatMessageManager.getInstance().addMessage(new ChatMessageModel("old " + i, i % 2 == 0, ChatMessageModel.ChatMessageTypeEnum.TEXT), true);
        }
        markChatSeen();
        DBManager.setValue(Constants.PLAYER_PREFS_CHARACTER_FIRST_CHAT + "1", Constants.Completion.FALSE);   // notices seen, greeting not
        start(Constants.SCENE_FRIEND_LIST);
        tap("さくら");
        untilShown("old 24");
        untilShown("いつでも話しかけてね。");
        frames(2);
        int shown = messageCount();
        // Fewer than 27 items built proves the history is paged rather than loaded at once.
        Assert.True(shown < 27);

        // Each poll scrolls by -50 and steps frames until an older group is added. The second loop
        // keeps pulling until all 27 are present.
        until(() => m_Commands.scroll("m_ScrollRect", -50f) && messageCount() > shown);
        until(() => m_Commands.scroll("m_ScrollRect", -50f) && messageCount() == 27);
        // After older pages are merged in, the greeting line must still appear exactly once.
        Assert.Single(all<ChatItem>(), item => item.TxtContent != null && item.TxtContent.text == "いつでも話しかけてね。");
    }

    [Fact]
    public void alarmPhrasesScheduleCancelOrRefuseTheAlarm()
    {
        openQuietChat();

        send("30分後に起こして");
        untilShown("わかった、時間になったら電話するね！");
        // Thirty minutes reaches native code as 1,800,000 ms for character 1.
        Assert.Contains(Host.NativeCalls, call => call.Contains("SetNotification(1, 1800000"));
        send("起こさなくて大丈夫");
        untilShown("わかった、起こさないね。");
        Assert.Contains(Host.NativeCalls, call => call.Contains("CancelNotification(1,"));
        send("13時間後に起こして");
        untilShown("ごめんね、12時間以内でお願い。");
        // Thirteen hours is refused, so only the set and the cancel reached native code.
        Assert.Equal(2, Host.NativeCalls.Count(call => call.Contains("Notification(1,")));
    }
}
