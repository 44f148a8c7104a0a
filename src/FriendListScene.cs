/*
 * Shows the user's friends and their unread counts. After the network and token checks, Start
 * requests the friend list. On success showFriendList builds one row per friend, records it in
 * s_Characters, registers a message queue for it and starts a notice request for it, then starts
 * the unread count coroutine. Tapping a row stores it as ChatScene.s_Character and loads the chat
 * scene on top. A failed list request shows an error dialog.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class FriendListScene : BaseScene
{

    [SerializeField]
    private GameObject m_GoListContainer;

    [SerializeField]
    private GameObject m_GoFriendListItem;

    /// <summary>
    /// Static, so the rows stay reachable from other scenes; it is cleared and refilled in server
    /// order on each successful list load.
    /// </summary>
    public static List<FriendListCharacterItem> s_Characters = new List<FriendListCharacterItem>();

    void Start()
    {
        if (isNetworkAvailable())
        {
            checkToken(callGetFriendListAPI);
        }
    }

    private void callGetFriendListAPI(string token)
    {
        StartCoroutine(APIManager.getInstance().getFriendList(token, (IBaseResultEntity resultEntity, string errorMsg) =>
            {
                Loading.hideLoading();
                if (resultEntity != null)
                {
                    GetFriendListResultEntity getFriendListResultEntity = (GetFriendListResultEntity)resultEntity;
                    if (getFriendListResultEntity.err_code == APIManager.ERROR_CODE_SUCCESS)
                    {
                        showFriendList(getFriendListResultEntity.data.result, token);
                    }
                    else
                    {
                        showDialogWithDefaultCallback(Constants.DIALOG_TITLE_ERROR, getFriendListResultEntity.err_msg);
                    }
                }
                else
                {
                    showDialogWithDefaultCallback(Constants.DIALOG_TITLE_ERROR, errorMsg);
                }
            }));
    }

    private void showFriendList(List<GetFriendListResultEntity.Item> friends, string token)
    {
        s_Characters.Clear();

        for (int i = 0; i < friends.Count; i++)
        {
            GameObject itemObject = Instantiate(m_GoFriendListItem, m_GoListContainer.transform, false);
            FriendListCharacterItem item = itemObject.GetComponent<FriendListCharacterItem>();
            item.setData(friends[i], i);
            item.Callback = () =>
            {
                ChatScene.s_Character = item;
                SceneManager.LoadScene(Constants.SCENE_CHAT, LoadSceneMode.Additive);
            };
            s_Characters.Add(item);

            // The queue key is the character id as text, e.g. id 7 gives "7".
            MessageQueueHelper.getInstance().addNewMessageQueue(item.Id.ToString());
            // There is one request per friend and all of them run at once; each reply appends its
            // notices to its row whenever it arrives, possibly after the counts are shown.
            callGetNoticeAPI(item, token);
        }

        StartCoroutine(showPendingMessagesCount());
    }

    private void callGetNoticeAPI(FriendListCharacterItem item, string token)
    {
        StartCoroutine(APIManager.getInstance().getNotice(item.Id.ToString(), token, (IBaseResultEntity resultEntity, string errorMsg) =>
            {
                // A failed request gives null and the cast keeps it null; err_code is not checked
                // here, so any reply with a result list adds its notices.
                GetNoticeResultEntity getNoticeResultEntity = (GetNoticeResultEntity)resultEntity;
                if (getNoticeResultEntity != null && getNoticeResultEntity.data != null && getNoticeResultEntity.data.result != null)
                {
                    foreach (GetNoticeResultEntity.Item notice in getNoticeResultEntity.data.result)
                    {
                        item.Notifications.Add(new FriendListCharacterItem.NotificationItem(notice.id, notice.comment, notice.url, notice.picture,
                            notice.char_tel_id, notice.tel_name, notice.char_img, notice.voice_data));
                    }
                }
                else
                {
                    Log.show("No notice for charId = " + item.Id + " " + errorMsg);
                }
            }));
    }

    /// <summary>
    /// Waits one frame, so that each item's own Start (which hides the count) has run.
    /// </summary>
    private IEnumerator showPendingMessagesCount()
    {
        yield return null;

        foreach (FriendListCharacterItem item in s_Characters)
        {
            // The key is the prefix constant followed by the id, e.g. the prefix plus "7"; a count
            // of zero or less leaves the row's counter as its Start left it.
            int count = DBManager.getIntValue(Constants.PLAYER_PRERS_CHARACTER_UNREAD_MESSAGES_COUNT + item.Id);
            if (count > 0)
            {
                item.GameObjectPendingMessagesCountContainer.SetActive(true);
                item.TxtPendingMessagesCount.text = count.ToString();
            }
        }
        // Called once, after every row's count has been applied.
        MessageQueueHelper.getInstance().updateBadgeNumber();
    }

    public void onBtnSearchClick()
    {
        SceneManager.LoadScene(Constants.SCENE_SEARCH);
    }

    public void onBtnUpdateInfoClick()
    {
        SceneManager.LoadScene(Constants.SCENE_UPDATE_INFO);
    }
}
