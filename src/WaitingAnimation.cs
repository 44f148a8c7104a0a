/*
 * Bobs an image up and down: each frame its local y is set to 6·sin((time+offset)·10), with x and
 * z kept from Start, so y swings between −6 and 6 around zero rather than around its starting y.
 */
using UnityEngine;
using UnityEngine.UI;


public class WaitingAnimation : MonoBehaviour {

    [SerializeField]
    private Image m_Img;
    private readonly float SPEED = 10.0f;
    private readonly float RANGE = 6.0f;
    private bool m_FinishWaiting = false;

    private Vector3 m_VectorPosition =  Vector3.zero;

    /// <summary>
    /// Shifts the phase so several instances can bob out of step.
    /// </summary>
    public float offset = 0.0f;

    void Start() {
        m_VectorPosition = m_Img.rectTransform.localPosition;
    }

    void Update()
    {
        m_VectorPosition.y = RANGE * Mathf.Sin((Time.time + offset) * SPEED);
        
        m_Img.rectTransform.localPosition = m_VectorPosition;
    }
}
