using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ImageProgress : MonoBehaviour {
	[SerializeField]
	Image mContentProgress;
	/// <summary>
	/// Range only limits the inspector slider; setValue clamps values set from code.
	/// </summary>
	[Range(0f,1f)]
	public float mPercent;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	}

	public void setValue(float percent)
	{
		mPercent = Mathf.Clamp(percent,0f,1f);
		mContentProgress.fillAmount = percent;
	}

	public float getValue()
	{
		return mPercent;
	}

}
