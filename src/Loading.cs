/*
 * Shows one loading overlay at a time, made from a Resources prefab and tracked in the static
 * _currentInstance; showing another destroys the previous one. The full and no-background variants
 * set their text, survive scene loads and fade in over 0.5 s. hideLoading fades the current one
 * out and then destroys it. The partial variant is parented under the given RectTransform and gets
 * no text or fade.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class Loading : MonoBehaviour {

	const float ANIM_DURATION = 0.5f;

	[SerializeField]
	GameObject _loadingImage;
	[SerializeField]
	Text _editText;

	/// <summary>
	/// Static, so the instance methods fade this tracked object's CanvasGroup rather than their
	/// own.
	/// </summary>
	static GameObject _currentInstance = null;

	Coroutine m_AnimCoroutine;

	bool _isLoading = true;

	public static void showLoadingFull(string text = null) {
		if(_currentInstance != null){
			DestroyObject (_currentInstance);
		}

		_currentInstance = Instantiate(Resources.Load ("_Prefabs/LoadingFull") as GameObject);

		_currentInstance.SetActive (true);
		Loading loadingInfo = _currentInstance.GetComponent<Loading> ();
		if (text != null) {
			loadingInfo.setText (text);
		}else{
			loadingInfo.setText(string.Empty);
		}
		DontDestroyOnLoad(_currentInstance.gameObject);

		loadingInfo.beginAnimShow ();
	}
	
	public static void showLoadingWithoutBackground(string text = null) {
		if(_currentInstance != null){
			DestroyObject (_currentInstance);
		}

		_currentInstance = Instantiate(Resources.Load ("_Prefabs/LoadingWithoutBackground") as GameObject);
		_currentInstance.SetActive (true);
		Loading loadingInfo = _currentInstance.GetComponent<Loading> ();
		if (text != null) {
			loadingInfo.setText (text);
		}
		else
		{
			loadingInfo.setText(string.Empty);
		}
		DontDestroyOnLoad(_currentInstance.gameObject);
		
		loadingInfo.beginAnimShow ();
	}

	public static void showLoadingPartial(RectTransform parent) {
		if (_currentInstance != null) {
			DestroyObject (_currentInstance);
		}
		
		_currentInstance = Instantiate (Resources.Load ("_Prefabs/LoadingPartial") as GameObject);
		
		_currentInstance.SetActive (true);
		_currentInstance.transform.SetParent (parent, false);
	}


	/// <summary>
	/// _currentInstance is not reset here; once the fade destroys the object, Unity's null check
	/// treats the reference as null.
	/// </summary>
	public static void hideLoading() {
		if(_currentInstance != null) {
			Loading loadingInfo = _currentInstance.GetComponent<Loading> ();

			loadingInfo.beginAnimHide ();
		}
	}

	public void setText(string content) {
		_editText.text = content;
	}

	public void beginAnimShow() {
		// Stops a running fade so that two fades never fight over the alpha.
		if(m_AnimCoroutine != null) {
			StopCoroutine(m_AnimCoroutine);
			m_AnimCoroutine = null;
		}

		// Always starts from fully transparent, whatever the current alpha.
		_currentInstance.GetComponent<CanvasGroup>().alpha = 0.0f;
		m_AnimCoroutine = StartCoroutine(this.tweenAlpha(1.0f));
	}

	public void beginAnimHide() {
		if(m_AnimCoroutine != null) {
			StopCoroutine(m_AnimCoroutine);
			m_AnimCoroutine = null;
		}

		_currentInstance.GetComponent<CanvasGroup>().alpha = 1.0f;
		// Destroys this object only when the fade completes, so a newer fade that stops this one
		// also cancels the destroy.
		m_AnimCoroutine = StartCoroutine(this.tweenAlpha(0.0f, delegate() {
			DestroyObject (gameObject);
		}));
	}

	/// <summary>
	/// Lerps from the starting alpha to the target by elapsed frame time, e.g. 0.25 s into a
	/// fade-in gives alpha 0.5. The final assignment sets the exact target, because t overshoots
	/// 0.5 instead of landing on it.
	/// </summary>
	IEnumerator tweenAlpha(float targetAlpha, System.Action callback = null) {
		CanvasGroup canvasGroup = _currentInstance.GetComponent<CanvasGroup>();
		float currentAlpha = canvasGroup.alpha;

		float t = 0.0f;
		while(t < ANIM_DURATION) {
			canvasGroup.alpha = Mathf.Lerp(currentAlpha, targetAlpha, t / ANIM_DURATION);
			yield return null;
			t += Time.deltaTime;
		}
		canvasGroup.alpha = targetAlpha;

		if (callback != null) {
			callback(); // call embedded callback
		}
	}
}
