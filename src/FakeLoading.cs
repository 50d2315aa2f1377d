/*
 * Persistent overlay that covers the screen while the app returns from a pause, then hides itself
 * after a delay. Its first child holds the popup; after each scene load, that popup's two inner
 * children are moved one unit in front of the main camera. SetShowFakeLoading turns on the pause
 * behaviour and can reschedule the hide, and hiding tells AdsManager the loading ended.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class FakeLoading : MonoBehaviour {

	private static FakeLoading instance;
	public static int fakeLoadingRemovalTimer = 1;
	public static bool showFakeLoading;

	public static FakeLoading Instance {
		get {
			// Found lazily and cached; stays null if no FakeLoading exists in the loaded scenes.
			if(instance == null)
				instance = FindObjectOfType(typeof (FakeLoading)) as FakeLoading;
			return instance;

		}
	}
	void OnEnable(){
		SceneManager.sceneLoaded += OnLevelLoaded;
	}

	void OnDisable(){
		SceneManager.sceneLoaded -= OnLevelLoaded;
	}

	void OnLevelLoaded(Scene scene, LoadSceneMode mode)
	{
		if(transform.GetChild(0).GetChild(0).position.z != Camera.main.transform.position.z+1)
		{
			Transform temp = transform.GetChild(0).GetChild(0);
			transform.GetChild(0).GetChild(1).position = temp.position = new Vector3(0,0,Camera.main.transform.position.z+1);
		}
	}
	
	void Awake()
	{
		GameObject.DontDestroyOnLoad(gameObject);
	}

	private void DisableFakeLoadingPopup()
	{
		transform.GetChild(0).gameObject.SetActive(false);
		AdsManager.Instance.CMSLoadingHidden();
	}

	void OnApplicationPause(bool status)
	{
		if(status && showFakeLoading)
		{
			// Cancelling first leaves one pending hide, so the popup stays up for
			// fakeLoadingRemovalTimer seconds from this pause.
			CancelInvoke("DisableFakeLoadingPopup");
			transform.GetChild(0).gameObject.SetActive(true);
			Invoke("DisableFakeLoadingPopup", fakeLoadingRemovalTimer);
			AdsManager.Instance.CMSLoadingStarted();
		}
	}

	public void ActivateFakeLoading(bool status)
	{
		transform.GetChild(0).gameObject.SetActive(status);
	}

	public void SetShowFakeLoading(string message)
	{
		if(!showFakeLoading)
			showFakeLoading = true;

		if(transform.GetChild(0).gameObject.activeSelf)
		{
			CancelInvoke("DisableFakeLoadingPopup");

			// An empty message hides at once. Otherwise it is seconds, e.g. "0.5" on any locale. Non-numeric
			// text throws FormatException.
			if(message.Equals(string.Empty))
				DisableFakeLoadingPopup();
			else
				Invoke("DisableFakeLoadingPopup", float.Parse(message, System.Globalization.CultureInfo.InvariantCulture));
		}
	}
}
