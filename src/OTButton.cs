/*
 * A Button that plays a sound effect through AudioManager on each click, using the disabled sound
 * when not interactable, before the normal click handling runs.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;

public class OTButton : Button
{
	[SerializeField]
	string mPressSound = "sfx_press";
	[SerializeField]
	string mPressSoundDisable = string.Empty;

	public string PressSound {
		get{return mPressSound;}
		set{mPressSound = value;}
	}

	
	protected override void Start ()
	{
	
	}
 
	void Update ()
	{
	
	}
	public override void OnPointerClick (PointerEventData eventData)
	{
		if(interactable)
			AudioManager.playEffect (mPressSound, 1f, false);
		else
			AudioManager.playEffect (mPressSoundDisable, 1f, false);
		base.OnPointerClick (eventData);
	}
}
