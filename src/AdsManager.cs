using UnityEngine;

/// <summary>
/// Stand-in for the game's door to the ad service, which is not rebuilt here: it only records and
/// logs when the loading overlay starts and ends. Lives across scenes.
/// </summary>
public class AdsManager : MonoBehaviour {

	private static AdsManager instance;
	public bool loadingShown;
	public int loadingStartedCount;

	public static AdsManager Instance {
		get {
			if(instance == null)
				instance = FindObjectOfType(typeof (AdsManager)) as AdsManager;
			return instance;
		}
	}

	void Awake()
	{
		GameObject.DontDestroyOnLoad(gameObject);
	}

	public void CMSLoadingStarted()
	{
		loadingShown = true;
		loadingStartedCount++;
		Debug.Log("AdsManager: loading shown");
	}

	public void CMSLoadingHidden()
	{
		loadingShown = false;
		Debug.Log("AdsManager: loading hidden");
	}
}
