// Stand-in for Unity's UI: Graphic, Text, Image, Selectable, Button, InputField, ScrollRect, LayoutElement, CanvasScaler, LayoutRebuilder.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI;

public abstract class Graphic : UIBehaviour
{
    [SerializeField] private Color m_Color = new(1f, 1f, 1f);

    public Color color { get => m_Color; set => m_Color = value; }
    public RectTransform rectTransform => (RectTransform) transform;
}

public class Text : Graphic
{
    [SerializeField] private string m_Text = string.Empty;

    public string text { get => m_Text; set => m_Text = value ?? string.Empty; }
}

public class Image : Graphic
{
    [SerializeField] private Sprite m_Sprite;
    [SerializeField] private float m_FillAmount = 1f;

    public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
}

public class Selectable : UIBehaviour
{
    [SerializeField] private bool m_Interactable = true;

    public bool interactable { get => m_Interactable; set => m_Interactable = value; }
}

public class Button : Selectable
{
    public class ButtonClickedEvent : UnityEvent
    {
    }

    [SerializeField] private ButtonClickedEvent m_OnClick = new();

    public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

    /// <summary>
    /// eventData is not read here, so a click with any pointer button fires onClick, while Unity's
    /// Button responds only to the left button.
    /// </summary>
    public virtual void OnPointerClick(PointerEventData eventData)
    {
        if (isActiveAndEnabled && interactable)
        {
            m_OnClick.Invoke();
        }
    }
}

public class InputField : Selectable
{
    [SerializeField] private string m_Text = string.Empty;

    public string text { get => m_Text; set => m_Text = value ?? string.Empty; }
}

public class ScrollRect : UIBehaviour
{
    public enum MovementType
    {
        Unrestricted,
        Elastic
    }

    public class ScrollRectEvent : UnityEvent<Vector2>
    {
    }

    [SerializeField] private RectTransform m_Content;
    [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
    [SerializeField] private ScrollRectEvent m_OnValueChanged = new();
    private float m_VerticalNormalizedPosition = 1f;

    public RectTransform content { get => m_Content; set => m_Content = value; }
    public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }
    public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

    // Nothing scrolls by itself here: there is no movement to stop.
    public void StopMovement()
    {
    }

    // 1 is the top, 0 the bottom; setting it moves the content over the part that does not fit.
    public float verticalNormalizedPosition
    {
        get => m_VerticalNormalizedPosition;
        set
        {
            // onValueChanged is never raised by this stub, while Unity's ScrollRect raises it when
            // the content position changes.
            m_VerticalNormalizedPosition = value;
            if (m_Content != null)
            {
                float range = Math.Max(0f, m_Content.rect.height - ((RectTransform) transform).rect.height);
                m_Content.anchoredPosition = new Vector2(m_Content.anchoredPosition.x, (1f - value) * range);
            }
        }
    }
}

public class LayoutElement : UIBehaviour
{
    [SerializeField] private float m_PreferredWidth = -1f;
    [SerializeField] private float m_PreferredHeight = -1f;

    public float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
    public float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
}

public class CanvasScaler : UIBehaviour
{
    [SerializeField] private Vector2 m_ReferenceResolution = new(800f, 600f);
    [SerializeField] private float m_MatchWidthOrHeight;

    public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }
    public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set => m_MatchWidthOrHeight = value; }
}

public static class LayoutRebuilder
{
    // A vertical list: active children stacked from the top at their preferred (else own) height;
    // the root takes their total height.
    public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
    {
        float y = 0f;
        foreach (RectTransform child in layoutRoot)
        {
            if (child.gameObject.activeSelf)
            {
                LayoutElement element = child.GetComponent<LayoutElement>();
                float height = element != null && element.preferredHeight >= 0f ? element.preferredHeight : child.rect.height;
                child.anchoredPosition = new Vector2(child.anchoredPosition.x, -y - height * (1f - child.m_Pivot.y));
                y += height;
            }
        }
        layoutRoot.sizeDelta = new Vector2(layoutRoot.sizeDelta.x, y);
    }
}
