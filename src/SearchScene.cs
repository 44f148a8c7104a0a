/*
 * Finds a character by keyword and adds it as a friend. A non-blank keyword is sent after the
 * network and token checks. A found character's name and icon fill the result panel, and its id is
 * kept for the add button, whose request returns to the friend list on success. Errors at either
 * step show a dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SearchScene : BaseScene
{

    [SerializeField]
    private InputField m_InputFieldKeyword;

    [SerializeField]
    private GameObject m_GoResult;

    [SerializeField]
    private Text m_TxtName;

    [SerializeField]
    private Image m_ImgAvatar;

    /// <summary>
    /// Stays -1 until a search succeeds; a later failed search hides the panel but keeps the last
    /// id.
    /// </summary>
    private int m_FoundCharId = -1;

    void Start()
    {
        m_GoResult.SetActive(false);
    }

    public void onBtnSearchClick()
    {
        // Trimmed first, so whitespace-only input counts as empty.
        string keyword = m_InputFieldKeyword.text.Trim();
        if (keyword.Length == 0)
        {
            showDialogWithDefaultCallback(Constants.DIALOG_TITLE_ERROR, Constants.DIALOG_ERROR_INPUT_TO_SEARCH);
        }
        else if (isNetworkAvailable())
        {
            // checkToken passes only the token, so the lambda carries the keyword along.
            checkToken((string token) => callSearchCharacterAPI(token, keyword));
        }
    }

    private void callSearchCharacterAPI(string token, string keyword)
    {
        StartCoroutine(APIManager.getInstance().searchCharacter(token, keyword, (IBaseResultEntity resultEntity, string errorMsg) =>
            {
                Loading.hideLoading();
                // Hidden on every outcome, so only a successful search shows it again.
                m_GoResult.SetActive(false);
                if (resultEntity != null)
                {
                    SearchCharacterResultEntity searchCharacterResultEntity = (SearchCharacterResultEntity)resultEntity;
                    if (searchCharacterResultEntity.err_code == APIManager.ERROR_CODE_SUCCESS)
                    {
                        showResult(searchCharacterResultEntity.data.result);
                    }
                    else
                    {
                        showDialogWithDefaultCallback(Constants.DIALOG_TITLE_ERROR, searchCharacterResultEntity.err_msg);
                    }
                }
                else
                {
                    showDialogWithDefaultCallback(Constants.DIALOG_TITLE_ERROR, errorMsg);
                }
            }));
    }

    private void showResult(SearchCharacterResultEntity.Item character)
    {
        m_FoundCharId = character.id;
        m_GoResult.SetActive(true);
        m_TxtName.text = character.char_name;
        // The icon loads asynchronously; a null texture keeps the previous sprite.
        ImageLoader.getInstance().loadImageFromURL(character.icon_img, (Texture2D tex) =>
            {
                if (tex != null)
                {
                    // Uses the whole texture, with its pivot at the centre (0.5, 0.5).
                    m_ImgAvatar.sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), Vector2.one * 0.5f);
                }
            });
    }

    public void onBtnAddClick()
    {
        if (isNetworkAvailable())
        {
            checkToken(callAddCharacterAPI);
        }
    }

    private void callAddCharacterAPI(string token)
    {
        // Sends m_FoundCharId as it stands, which is -1 if no search has succeeded.
        StartCoroutine(APIManager.getInstance().addCharacter(token, m_FoundCharId, (IBaseResultEntity resultEntity, string errorMsg) =>
            {
                Loading.hideLoading();
                if (resultEntity != null)
                {
                    AddNewFriendResultEntity addNewFriendResultEntity = (AddNewFriendResultEntity)resultEntity;
                    if (addNewFriendResultEntity.err_code == APIManager.ERROR_CODE_SUCCESS)
                    {
                        // Reloading the list scene runs its Start, which fetches the friends
                        // again.
                        SceneManager.LoadScene(Constants.SCENE_FRIEND_LIST);
                    }
                    else
                    {
                        showDialogWithDefaultCallback(Constants.DIALOG_TITLE_ERROR, addNewFriendResultEntity.err_msg);
                    }
                }
                else
                {
                    showDialogWithDefaultCallback(Constants.DIALOG_TITLE_ERROR, errorMsg);
                }
            }));
    }

    public void onBtnBackClick()
    {
        SceneManager.LoadScene(Constants.SCENE_FRIEND_LIST);
    }
}
