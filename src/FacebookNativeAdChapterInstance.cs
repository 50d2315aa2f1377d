/*
 * Drives one ad tile whose child 0 shows network ad content, child 1 a placeholder and child 2 an
 * optional dual ad. When the tile comes into a camera's view, CheckAndLoadAd requests a new
 * NativeAd for the chapter placement. A successful load fills child 0 and shows it; a failure
 * shows the dual ad or the placeholder instead. Leaving view puts the placeholder back, and OnGUI
 * keeps copying the downloaded images into the Image components.
 */
using UnityEngine;
using UnityEngine.UI;
using AudienceNetwork;

public class FacebookNativeAdChapterInstance : MonoBehaviour {

	private NativeAd nativeAd;

	public bool hasCoverImage;
	public Image coverImage;
	public Image iconImage;
	
	private bool nativeAdAlreadyLoaded;
	public AdChoices adChoices;
	
	private bool adLoaded_canShow;

	private string URL;

	void Awake()
	{

	}	
	
	void Start()
	{
		// When dual ads are allowed, child 2 is filled from GlobalVariables.dualNativeAd as the
		// fallback shown if the network ad fails; its button opens that ad's URL.
		if(GlobalVariables.allowDualAd)
		{
			transform.GetChild(2).Find("Button/Icon").GetComponent<Image>().sprite = GlobalVariables.dualNativeAd.icon;
			transform.GetChild(2).Find("Button/Title").GetComponent<Text>().text = GlobalVariables.dualNativeAd.appName;
			URL = GlobalVariables.dualNativeAd.URL;
			transform.GetChild(2).Find("Button").GetComponent<Button>().onClick.AddListener(()=>{GoToMarket();});
			if(hasCoverImage)
				transform.GetChild(2).Find("Button/Cover").GetComponent<Image>().sprite = GlobalVariables.dualNativeAd.cover;
		}
	}

	public void InitializeNativeAd(NativeAd newNativeAd)
	{
		nativeAd = newNativeAd;
	}
	
	void OnGUI () {
		// Runs on every GUI event and copies sprites once their downloads finish; the null checks
		// cover the time before loading completes.
		if (hasCoverImage && nativeAd != null && nativeAd.CoverImage != null) {
			coverImage.sprite = nativeAd.CoverImage;
		}
		
		if (nativeAd != null && nativeAd.IconImage != null) {
			iconImage.sprite = nativeAd.IconImage;
		}
		

		if (nativeAd != null && nativeAd.AdChoicesImage != null)
			adChoices.SetNativeAd (nativeAd);
		
		
	}
	
	/// <summary>
	/// Each call clears earlier content, disposes the previous NativeAd and builds a new one for the
	/// placement. Every time the tile shows, it requests a fresh ad.
	/// </summary>
	public void CheckAndLoadAd()
	{
		if(!adLoaded_canShow)
		{
			nativeAdAlreadyLoaded = true;
			
			if(GetComponent<NativeAdHandler>() != null)
				Destroy(GetComponent<NativeAdHandler>());
			
			if(coverImage != null)
				coverImage.sprite = null;
			if(iconImage != null)
				iconImage.sprite = null;
			
			transform.GetChild(0).Find("Button/Title").GetComponent<Text>().text = string.Empty;
			transform.GetChild(0).Find("Button/InstallText").GetComponent<Text>().text = string.Empty;
			
			adChoices.ResetNativeAd();
			
			if(nativeAd != null)
				nativeAd.Dispose();
			nativeAd = new NativeAd(GlobalVariables.nativeAdPlacementChapter);
			
			// Impressions and clicks are tracked on this tile, with a single clickable button, the
			// one under child 0.
			nativeAd.RegisterGameObjectForImpression (this.gameObject, new Button[] { transform.GetChild(0).Find("Button").GetComponent<Button>() });
			
			nativeAd.NativeAdDidLoad = delegate() {

				// The callback can arrive after the tile was hidden; coroutines cannot start on an
				// inactive object, so the update is skipped then.
				if(gameObject.activeInHierarchy)
				{
					StartCoroutine(nativeAd.LoadIconImage(nativeAd.IconImageURL));
					StartCoroutine(nativeAd.LoadCoverImage(nativeAd.CoverImageURL));				
					StartCoroutine(nativeAd.LoadAdChoicesImage(nativeAd.AdChoicesImageURL));
					transform.GetChild(0).Find("Button/Title").GetComponent<Text>().text = nativeAd.Title;
					transform.GetChild(0).Find("Button/InstallText").GetComponent<Text>().text = nativeAd.CallToAction;	

					AdLoaded();
				}
			};
			
			nativeAd.NativeAdDidFailWithError = delegate(string error) {
				Debug.Log("Native ad failed to load with error: " + error);

				// On failure child 0 is hidden and either the dual ad (child 2) or the placeholder
				// (child 1) takes its place.
				if(GlobalVariables.allowDualAd)
				{
					transform.GetChild(1).gameObject.SetActive(false);
					transform.GetChild(2).gameObject.SetActive(true);
				}
				else
				{
					transform.GetChild(1).gameObject.SetActive(true);
				}

				transform.GetChild(0).gameObject.SetActive(false);
			};
			
			nativeAd.NativeAdWillLogImpression = delegate() {
				Debug.Log("Native ad logged impression.");
			};
			
			nativeAd.NativeAdDidClick = delegate() {
				Debug.Log("Native ad clicked.");
			};
			
			nativeAd.LoadAd();
		}
	}

	public void AdLoaded()
	{
		if(GlobalVariables.allowDualAd)
			transform.GetChild(2).gameObject.SetActive(false);

		transform.GetChild(1).gameObject.SetActive(false);
		transform.GetChild(0).gameObject.SetActive(true);		
	}

	private void OnBecameVisible() {
		CheckAndLoadAd();
	}

	/// <summary>
	/// Leaving view restores the placeholder state, so the next OnBecameVisible starts a fresh
	/// request.
	/// </summary>
	private void OnBecameInvisible() {
		adLoaded_canShow = false;

		if(GlobalVariables.allowDualAd)
			transform.GetChild(2).gameObject.SetActive(false);

		transform.GetChild(1).gameObject.SetActive(true);
		transform.GetChild(0).gameObject.SetActive(false);
	}

	void GoToMarket()
	{
		Application.OpenURL(URL);
	}
}
