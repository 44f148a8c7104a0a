/*
 * Multiplies the LayoutElement's positive preferred height and width by the device density once on
 * Awake; zero or negative sizes are left as they are.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(LayoutElement))]
public class UIElementView : MonoBehaviour
{
	[SerializeField]
	private LayoutElement mLayoutElement;

	void OnValidate()
	{
		mLayoutElement = GetComponent<LayoutElement>();
	}

	void Reset()
	{
		OnValidate();
	}

	void Awake()
	{
		if (mLayoutElement.preferredHeight > 0f) {
			mLayoutElement.preferredHeight *= BaseUtils.getDeviceDensity();
		}
		
		if (mLayoutElement.preferredWidth > 0f) {
			mLayoutElement.preferredWidth *= BaseUtils.getDeviceDensity();
		}
	}
	
	void Update () {
	
	}
}
