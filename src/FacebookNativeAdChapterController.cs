/*
 * Instantiates one native-ad tile per configured position and slots the tiles into a chapter list
 * at chosen sibling indexes. Awake sizes the per-position arrays, creates the tiles unless ads
 * were removed or no placement ID is set, then starts TimeoutCheck. If the shared static
 * singleAdLoaded is still false after about 2.5 seconds, cannotLoadNativeAd is set and the scene
 * is told to move on.
 */
using UnityEngine;
using System.Collections;
using AudienceNetwork;
using UnityEngine.UI;
using System.Collections.Generic;

public class FacebookNativeAdChapterController : MonoBehaviour {

	[HideInInspector] public List <GameObject> nativeAdObjects;
	private string [] adChoiceLink;
	private bool singleAdPlaced;

	public static bool cannotLoadNativeAd;
	private GameObject tempSingleNativeAd;
	private bool enteredDidLoadOnce;
	private float nativeAdTimeoutLimit = 2.5f;

	void Awake()
	{
		// Static flags outlive the scene, so they are reset here; with no positions configured,
		// the ad is marked unavailable at once.
		cannotLoadNativeAd = false;
		singleAdLoaded = false;
		if(positionsForNativeAd.Count == 0)
			cannotLoadNativeAd = true;

		nativeAdObjects = new List<GameObject>();
		nativeAd = new NativeAd[positionsForNativeAd.Count];
		adChoiceLink = new string[positionsForNativeAd.Count];
		TryToLoadAds();
		StartCoroutine("TimeoutCheck");
		Debug.Log("OVO U AWAKE JE OK");
	}

	void OnDestroy()
	{
		for (int i=0; i<nativeAd.Length; i++)
		{
			if (nativeAd[i])
			{
				nativeAd[i].Dispose();
			}
		}
		Debug.Log("NativeAdTest was destroyed!");
	}

	IEnumerator TimeoutCheck()
	{
		// Counts down by frame time, so the limit is in seconds; it stops early once
		// singleAdLoaded becomes true.
		while(nativeAdTimeoutLimit > 0 && !singleAdLoaded)
		{
			nativeAdTimeoutLimit -= Time.deltaTime;
			yield return null;
		}

		// The loop also ends when an ad loaded, so only the case where time ran out gives up on
		// the ad.
		if(nativeAdTimeoutLimit <= 0 && !singleAdLoaded)
		{
			Debug.Log("ULETEO OVDE NE MOZE NATIVE AD VISE NIKAKO!!!!!!");
			cannotLoadNativeAd = true;

			if(tempSingleNativeAd != null)
				tempSingleNativeAd.SetActive(false);

			MainScene.Instance.TransitionDepartingAfterChapter();
		}
	}

	private void TryToLoadAds()
	{
		if(GlobalVariables.removeAdsBought)
			return;

		Debug.Log("NATIVE PLACEMENT CHAPTER: " + GlobalVariables.nativeAdPlacementChapter);

		if(GlobalVariables.nativeAdPlacementChapter.Equals(string.Empty))
			return;
		else
		{
			for (int i=0; i<positionsForNativeAd.Count; i++)
			{
				GameObject FBAdInstance = Instantiate(nativeAdPrefab) as GameObject;
				nativeAdObjects.Add(FBAdInstance);
			}
		}
	}

	private void LoadAdWithDelay()
	{
		Debug.Log("POZVANA REKLAMA");
		nativeAd[0].LoadAd();
	}

	public static bool preloadAd = false;
	
	public GameObject nativeAdPrefab;
	public List<int> positionsForNativeAd;
	private NativeAd [] nativeAd;

	public static bool singleAdLoaded;

	#region SINGLE AD

	public void OpenLink(int index)
	{
		Application.OpenURL(adChoiceLink[index]);
	}

	public void PlaceNativeAdInChapter(Transform parentObject)
	{
		
		for (int i=0; i<nativeAdObjects.Count; i++)
		{
			nativeAdObjects[i].transform.SetParent(parentObject);
			nativeAdObjects[i].transform.localScale = Vector3.one;
			nativeAdObjects[i].transform.localPosition = Vector3.zero;

			// Upper bound for the sibling index, leaving the last two children after the ad, or
			// three with the coming-soon chapter; e.g. 10 children gives 8, or 7.
			int temp = parentObject.childCount-2;
			if(GlobalVariables.enableComingSoonChapter)
				temp = parentObject.childCount-3;

			Debug.Log("parent object child count: " + parentObject.childCount + ", last completed chapter: " + GlobalVariables.lastCompletedChapter + ", max value: " + temp);

			// With one position the ad follows the last completed chapter, clamped to 1..temp, so
			// chapter 12 with temp 8 gives index 8; otherwise positions are 1-based, so 3 becomes
			// index 2.
			if(positionsForNativeAd.Count == 1)
				nativeAdObjects[i].transform.SetSiblingIndex(Mathf.Clamp(GlobalVariables.lastCompletedChapter, 1, temp));	
			else
				nativeAdObjects[i].transform.SetSiblingIndex(positionsForNativeAd[i]-1);

			singleAdPlaced = true;
			Debug.Log("POSTAVLJEN NATIVE AD U CHAPTERU na index: " + nativeAdObjects[i].transform.GetSiblingIndex());
		}
	}

	#endregion
}
