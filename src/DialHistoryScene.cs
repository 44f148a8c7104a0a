/*
 * Lists the call history between the user and the character chosen in the chat scene. Start
 * records the instance and calls getDialHistory, which, after the network and token checks,
 * requests the history for that character's id. On success showDialHistory rebuilds the rows;
 * otherwise an error dialog shows the server or request message. Tapping a row hands its call data
 * to the dial scene and loads that scene on top.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class DialHistoryScene : BaseScene
{

    [SerializeField]
    private GameObject m_GoListContainer;

    [SerializeField]
    private GameObject m_GoDialHistoryItem;

    public static DialHistoryScene s_Instance;

    void Start()
    {
        s_Instance = this;
        getDialHistory();
    }

    public void getDialHistory()
    {
        if (isNetworkAvailable())
        {
            checkToken(callGetVoiceHistoryAPI);
        }
    }

    private void callGetVoiceHistoryAPI(string token)
    {
        // ChatScene.s_Character must be a FriendListCharacterItem set before this scene starts, as
        // the friend list tap does; a null there throws here.
        string charId = ((FriendListCharacterItem)ChatScene.s_Character).Id.ToString();
        StartCoroutine(APIManager.getInstance().getVoiceHistory(charId, token, (IBaseResultEntity resultEntity, string errorMsg) =>
            {
                Loading.hideLoading();
                if (resultEntity != null)
                {
                    GetDialHistoryResultEntity getDialHistoryResultEntity = (GetDialHistoryResultEntity)resultEntity;
                    if (getDialHistoryResultEntity.err_code == APIManager.ERROR_CODE_SUCCESS)
                    {
                        showDialHistory(getDialHistoryResultEntity.data.result);
                    }
                    else
                    {
                        showDialogWithDefaultCallback(Constants.DIALOG_TITLE_ERROR, getDialHistoryResultEntity.err_msg);
                    }
                }
                else
                {
                    showDialogWithDefaultCallback(Constants.DIALOG_TITLE_ERROR, errorMsg);
                }
            }));
    }

    private void showDialHistory(List<GetDialHistoryResultEntity.Item> calls)
    {
        // Removes the rows of an earlier load; Destroy only takes effect at frame end, so
        // childCount stays fixed while this loop counts down.
        for (int i = m_GoListContainer.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(m_GoListContainer.transform.GetChild(i).gameObject);
        }

        foreach (GetDialHistoryResultEntity.Item call in calls)
        {
            GameObject itemObject = Instantiate(m_GoDialHistoryItem, m_GoListContainer.transform, false);
            DialHistoryItem item = itemObject.GetComponent<DialHistoryItem>();
            item.setData(call);
            // Each closure captures its own item, so a tap passes that row's call; Additive keeps
            // this scene loaded beneath the dial scene.
            item.Callback = () =>
            {
                DialScene.setDataFromDialHistory(DialScene.FromScene.DIAL_HISTORY, item.CharTelId.ToString(), item.CharTelImg, item.TxtContent.text, item.SoundUrl);
                SceneManager.LoadScene(Constants.SCENE_DIAL, LoadSceneMode.Additive);
            };
        }
    }

    public void onBtnBackClick()
    {
        SceneManager.UnloadScene(Constants.SCENE_DIAL_HISTORY);
    }
}
