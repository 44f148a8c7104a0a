/*
 * Dialog with a title, a message and three button slots. createPopup instantiates the prefab from
 * Resources and gives each slot an OK or Cancel label or hides it; setCallBack then assigns one
 * action per slot, and show activates the popup. Any click destroys the popup and then runs that
 * slot's action if one was set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class OTPopup : MonoBehaviour
{
    public enum ButtonType
    {
        NONE,
        OK,
        CANCEL
    }

    [SerializeField]
    private Text m_TxtTitle;

    [SerializeField]
    private Text m_TxtMessage;

    [SerializeField]
    private Button m_Btn1;

    [SerializeField]
    private Button m_Btn2;

    [SerializeField]
    private Button m_Btn3;

    private UnityAction m_Callback1;
    private UnityAction m_Callback2;
    private UnityAction m_Callback3;

    public static OTPopup createPopup(string title, string message, ButtonType btn1, ButtonType btn2, ButtonType btn3)
    {
        // Resources.Load gives null when the prefab is missing, and Instantiate then throws.
        GameObject go = Instantiate(Resources.Load("_Prefabs/OTPopup") as GameObject);
        OTPopup popup = go.GetComponent<OTPopup>();
        popup.m_TxtTitle.text = title;
        popup.m_TxtMessage.text = message;
        setButton(popup.m_Btn1, btn1);
        setButton(popup.m_Btn2, btn2);
        setButton(popup.m_Btn3, btn3);
        return popup;
    }

    private static void setButton(Button button, ButtonType type)
    {
        if (type == ButtonType.NONE)
        {
            button.gameObject.SetActive(false);
            return;
        }

        button.gameObject.SetActive(true);
        // Every visible type but OK, here CANCEL, gets the cancel label.
        button.GetComponentInChildren<Text>().text = (type == ButtonType.OK) ? Constants.BUTTON_OK : Constants.BUTTON_CANCEL;
    }

    public void setCallBack(UnityAction callback1, UnityAction callback2, UnityAction callback3)
    {
        m_Callback1 = callback1;
        m_Callback2 = callback2;
        m_Callback3 = callback3;
    }

    public void show()
    {
        gameObject.SetActive(true);
    }

    public void onBtn1Click()
    {
        close(m_Callback1);
    }

    public void onBtn2Click()
    {
        close(m_Callback2);
    }

    public void onBtn3Click()
    {
        close(m_Callback3);
    }

    private void close(UnityAction callback)
    {
        // Destroy is deferred to frame end, so the callback still runs after it.
        Destroy(gameObject);
        if (callback != null)
        {
            callback();
        }
    }
}
