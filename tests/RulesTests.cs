/*
 * Checks the rules the scenes rely on: alarm phrase parsing, form checks and their dialog, server
 * date parsing, and the read-notice store. It also covers unread counts with the badge and paging
 * chat history in groups. FormProbe subclasses BaseScene only to reach the protected
 * areFieldsValid check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the jobs rest on: alarm phrases, the form checks, dates, lists, read notices and
/// unread counts, the chat history groups.
/// </summary>
public class RulesTests : AppTest
{
    private class FormProbe : BaseScene
    {
        public bool check(string userName, string userId, string password)
        {
            return areFieldsValid(userName, userId, password);
        }
    }

    /// <summary>
    /// A valid phrase gives seconds, so 12 hours is 43200. 721 minutes or extra text before or
    /// after the phrase gives -1. A cancel phrase gives -2, and unrelated text gives 0.
    /// </summary>
    [Theory]
    [InlineData("12時間後に起こして", 43200)]
    [InlineData("721分後に起こして", -1)]
    [InlineData("あと30分後に起こして", -1)]
    [InlineData("30分後に起こしてね", -1)]
    [InlineData("起こさなくていい", -2)]
    [InlineData("おはよう", 0)]
    public void alarmPhrasesGiveSecondsOrAStatus(string text, int expected)
    {
        Assert.Equal(expected, StringUtils.checkAlarmString(text));
    }

    /// <summary>
    /// A space is allowed, while a kana-only string counts as special.
    /// </summary>
    [Theory]
    [InlineData("pass word1", false)]
    [InlineData("パスワード", true)]
    public void onlyLettersDigitsAndSpacesAreNotSpecial(string text, bool expected)
    {
        Assert.Equal(expected, StringUtils.containsSpecialCharacters(text));
    }

    /// <summary>
    /// Rows follow the rule order: blank fields first, then an id of 4 to 12 characters after
    /// trimming (" abc " fails as 3), then a password of 8 to 16, then special characters. A null
    /// name is not treated as blank, while a lone space is.
    /// </summary>
    [Theory]
    [InlineData(null, " ", "password1", Constants.DIALOG_ERROR_EMPTY_FIELD)]
    [InlineData(" ", "user1", "password1", Constants.DIALOG_ERROR_EMPTY_FIELD)]
    [InlineData(null, " abc ", "password1", Constants.DIALOG_ERROR_ID_4_12_CHARACTERS)]
    [InlineData(null, "user12345678x", "password1", Constants.DIALOG_ERROR_ID_4_12_CHARACTERS)]
    [InlineData(null, "user1", "password1234567890", Constants.DIALOG_ERROR_PASSWORD_8_16_CHARACTERS)]
    [InlineData(null, "user1", "password!", Constants.DIALOG_ERROR_PASSWORD_CONTAINS_SPECIAL_CHARACTERS)]
    [InlineData("太郎", "user1", " pass word ", null)]
    public void formChecksShowTheFirstFailingRule(string userName, string userId, string password, string message)
    {
        FormProbe probe = new GameObject("Form").AddComponent<FormProbe>();

        // The dialog text is read from the screen dump only when a rule failed.
        Assert.Equal(message == null, probe.check(userName, userId, password));
        if (message != null)
        {
            Assert.Contains("text m_TxtMessage: " + message, screen());
        }
    }

    [Fact]
    public void datesParseTheServerFormatOnly()
    {
        // Only the dash-separated server format parses; a slash format and null both throw
        // InvalidCastException.
        Assert.Equal("2026.12.14", DateTimeUtils.parseDateTimeToString(DateTimeUtils.parseStringToDateTime("2026-12-14 09:05:00")));
        Assert.Throws<InvalidCastException>(() => DateTimeUtils.parseStringToDateTime("2026/12/14"));
        Assert.Throws<InvalidCastException>(() => DateTimeUtils.parseStringToDateTime(null));
    }

    [Fact]
    public void readNoticesAreSavedOnceAndNotShownAgain()
    {
        MessageQueueHelper helper = MessageQueueHelper.getInstance();
        Assert.NotNull(helper.gameObject);
        helper.addReadNotification("7", 3);
        // The repeated id 3 is stored once and insertion order is kept.
        helper.addReadNotification("7", 3);
        helper.addReadNotification("7", 5);

        Assert.Equal(new List<int> { 3, 5 }, helper.getSavedNotifications("7").Ids);
        // An unknown character yields an empty list, not null.
        Assert.Empty(helper.getSavedNotifications("8").Ids);
        Assert.True(ListUtils.isInList(helper.getSavedNotifications("7").Ids, 5));
        Assert.False(ListUtils.isInList(helper.getSavedNotifications("7").Ids, 4));
    }

    [Fact]
    public void unreadCountsFollowTheQueueAndTheBadgeSumsThem()
    {
        registerUser();
        start(Constants.SCENE_FRIEND_LIST);
        until(() => FriendListScene.s_Characters.Count == 2 && FriendListScene.s_Characters[0].Notifications.Count == 4);
        // searchCharacterId returns the list index, 1 for character 2, or -1 when the id is
        // absent.
        Assert.Equal(1, ListUtils.searchCharacterId(FriendListScene.s_Characters, "2"));
        Assert.Equal(-1, ListUtils.searchCharacterId(FriendListScene.s_Characters, "9"));
        FriendListCharacterItem item = FriendListScene.s_Characters[0];
        ChatScene.s_Character = item;
        ChatMessageManager.getInstance().initFetching("1");
        MessageQueueHelper helper = MessageQueueHelper.getInstance();

        // Showing notices twice must not double them: four stay four, and the last native call
        // sets the badge to 4.
        helper.showNotifications("1");
        helper.showNotifications("1");
        Assert.Equal("4", item.TxtPendingMessagesCount.text);
        Assert.EndsWith("SetBadgeNumber(4)", Host.NativeCalls[Host.NativeCalls.Count - 1]);
        // Removing one queued message lowers the count to 3. Resetting then hides the counter and
        // sets the badge to 0.
        helper.removeMessageFromQueue("1");
        Assert.Equal("3", item.TxtPendingMessagesCount.text);
        helper.resetMessageQueue("1");
        Assert.False(item.GameObjectPendingMessagesCountContainer.activeSelf);
        Assert.EndsWith("SetBadgeNumber(0)", Host.NativeCalls[Host.NativeCalls.Count - 1]);
    }

    [Fact]
    public void chatHistoryComesNewestGroupFirstThenOlderGroupsThenNull()
    {
        ChatMessageManager manager = ChatMessageManager.getInstance();
        // A character with no history yields an empty group.
        Assert.Empty(manager.initFetching("9").list_message);
        for (int i = 0; i < 25; i++)
        {
            manager.addMessage(new ChatMessageModel("m" + i, true, ChatMessageModel.ChatMessageTypeEnum.TEXT), true);
        }
        // The 26th message is a call, whose message text is its voice field.
        manager.addMessage(new ChatMessageModel("101", "img", "voice", false, ChatMessageModel.ChatMessageTypeEnum.CALL), true);
        // Switching to character 10 and adding there must not leak into character 9's history.
        manager.initFetching("10");
        manager.addMessage(new ChatMessageModel("other", true, ChatMessageModel.ChatMessageTypeEnum.TEXT), true);

        List<string> seen = new List<string>();
        // Groups come newest first. Each older group is placed before those already seen,
        // rebuilding chronological order until fetchOlderMessageGroup returns null.
        for (ChatMessageGroupModel group = manager.initFetching("9"); group != null; group = manager.fetchOlderMessageGroup())
        {
            List<string> texts = group.list_message.ConvertAll(message => message.message);
            texts.AddRange(seen);
            seen = texts;
        }
        Assert.Equal(26, seen.Count);
        Assert.Equal("m0", seen[0]);
        Assert.Equal("voice", seen[25]);
    }
}
