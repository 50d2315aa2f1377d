using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Selfie mode: shows the selfie frame; its shutter button hides it and lets the story go on.
/// </summary>
public class SelfieHandler : MonoBehaviour {

	private static SelfieHandler instance;
	public GameObject selfieFrame;
	public Button shutterButton;

	public static SelfieHandler Instance {
		get {
			if(instance == null)
				instance = FindObjectOfType(typeof (SelfieHandler)) as SelfieHandler;
			return instance;
		}
	}

	void Awake()
	{
		shutterButton.onClick.AddListener(TakeSelfie);
	}

	public void PrepareForSelfieMode()
	{
		selfieFrame.SetActive(true);
	}

	public void TakeSelfie()
	{
		if(!selfieFrame.activeSelf)
			return;
		selfieFrame.SetActive(false);
		StoryManager.Instance.SelfieDone();
	}
}
