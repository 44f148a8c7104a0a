/*
 * Watches the screen aspect ratio every frame, in the editor too, and on each change re-weights
 * the CanvasScaler's width/height match, records landscape orientation and raises the serialized
 * event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[ExecuteInEditMode]
[RequireComponent(typeof(CanvasScaler))]
public class BalanceCanvasScale : MonoBehaviour
{
	[SerializeField] private CanvasScaler m_CanvasScaler;
	private float  m_RealRatio;
	[SerializeField] private UnityEvent m_OnScreenSizeChanged;

	private bool m_IsLandscape;
	public bool IsLandscape {get { return m_IsLandscape; }}

	void OnValidate()
	{
		if (m_CanvasScaler == null) {
			m_CanvasScaler = GetComponent<CanvasScaler>();
		}
	}

	void Reset()
	{
		OnValidate();
	}

	void Update()
	{
		float ratio = (float) Screen.width / Screen.height;
		if (ratio != m_RealRatio) {
			m_RealRatio = ratio;
			updateMatch();
		}
	}

	private void updateMatch()
	{
		float designRatio = m_CanvasScaler.referenceResolution.x / m_CanvasScaler.referenceResolution.y;

		// A screen narrower than the design, e.g. 0.5625 against a 1.78 reference, leans toward
		// width (0.25); otherwise toward height.
		if (designRatio > m_RealRatio) {
			m_CanvasScaler.matchWidthOrHeight = 0.25f;
		}
		else {
			m_CanvasScaler.matchWidthOrHeight = 0.75f;
		}
		m_IsLandscape = m_RealRatio > 1.0f;

		m_OnScreenSizeChanged.Invoke();
	}
}
