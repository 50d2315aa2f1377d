/*
 * Logs, with the parent's name, when this object enters or leaves a camera's view.
 */
using UnityEngine;

public class FacebookNativeAdChapterVisibility : MonoBehaviour {

	private void OnBecameVisible() {
		Debug.Log("NJANJA " + transform.parent.name);
	}
	
	private void OnBecameInvisible() {
		Debug.Log("NEMA NJANJA " + transform.parent.name);
	}

}
