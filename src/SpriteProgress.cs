using UnityEngine;

[ExecuteInEditMode]
public class SpriteProgress : MonoBehaviour {

	public GameObject mContentProgress;
	[Range(0f,1f)]
	public float mPercent;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void SetValue(float percent)
	{
		mPercent = Mathf.Clamp(percent,0f,1f);
		// Scales along x only, around the pivot; 0.5 halves the bar's width.
		mContentProgress.transform.localScale = new Vector3(mPercent,1,1);
	}

}
