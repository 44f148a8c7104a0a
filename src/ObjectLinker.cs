using UnityEngine;

[ExecuteInEditMode]
public class ObjectLinker : MonoBehaviour 
{
	[SerializeField]
	private Transform m_LinkerObj;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void LateUpdate ()
	{
		if (m_LinkerObj != null) {
			transform.position = m_LinkerObj.position;
		}
	}
}
