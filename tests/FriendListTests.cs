/*
 * Checks the friend list built from the server replacement: names, unread counts kept in phone
 * storage, notices and the app badge. It then checks the search scene's empty-keyword dialog and
 * adding a found character. Last, it sends a remote-notification command while the terms scene is
 * showing.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The friend list, search and add, a tapped remote notification.
/// </summary>
public class FriendListTests : AppTest
{
    [Fact]
    public void friendListShowsFriendsUnreadCountsNoticesAndTheBadge()
    {
        registerUser();
        // Three unread messages for character 1 are stored before the scene loads, so both the
        // list and the badge must show 3.
        MessageQueueHelper.getInstance().savedUnReadMessage("1", 3);
        start(Constants.SCENE_FRIEND_LIST);

        untilShown("text m_TxtName: さくら");
        untilShown("text m_TxtPendingMessagesCount: 3");
        Assert.Contains("text m_TxtName: 運営事務局", screen());
        Assert.DoesNotContain("ゆうき", screen());
        until(() => FriendListScene.s_Characters.Count == 2 && FriendListScene.s_Characters[0].Notifications.Count == 4);
        // Character 1's avatar must have been loaded into a sprite; the test expects a texture 2
        // pixels wide.
        Assert.Equal(2, FriendListScene.s_Characters.First(c => c.Id == 1).ImgAvatar.sprite.texture.width);
        until(() => Host.NativeCalls.Any(call => call.EndsWith("SetBadgeNumber(3)")));
    }

    [Fact]
    public void searchRefusesAnEmptyKeywordThenFindsAndAddsACharacter()
    {
        registerUser();
        start(Constants.SCENE_FRIEND_LIST);
        tap("検索");
        until(() => loaded(Constants.SCENE_SEARCH));

        tap("検索");
        untilShown(Constants.DIALOG_ERROR_INPUT_TO_SEARCH);
        tap(Constants.BUTTON_OK);
        // The failed empty search must leave no add button on screen.
        Assert.DoesNotContain("追加", screen());
        type("m_InputFieldKeyword", "ゆうき");
        tap("検索");
        untilShown("text m_TxtName: ゆうき");
        tap("追加");

        until(() => loaded(Constants.SCENE_FRIEND_LIST));
        untilShown("text m_TxtName: ゆうき");
    }

    [Fact]
    public void aTappedRemoteNotificationOpensTheFriendList()
    {
        DBManager.prepareDbForTheFirstTime();
        registerUser();
        // Terms are marked unread so start lands on the terms scene. The notification command must
        // still route to the friend list.
        DBManager.setValue(Constants.PLAYER_PREFS_READ_TERMS_OF_USE, Constants.Completion.FALSE);
        start(Constants.SCENE_TERMS_OF_USE);

        Assert.True(m_Commands.send("Local Push Notification HandleNIFTYNotification news"));

        until(() => loaded(Constants.SCENE_FRIEND_LIST));
        untilShown("さくら");
    }
}
