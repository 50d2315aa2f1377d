using UnityEngine;

/// <summary>
/// Game-wide state. Chapter progress starts from the keys EndChapter writes; the settings values are
/// filled from Resources/GlobalSettings.xml by AssetBundleManager.LoadGlobalSettingsAfterGameplay;
/// the chapter-asset flags are copied in by StoryManager.
/// </summary>
public static class GlobalVariables {

	public class DualNativeAd {
		public Sprite icon;
		public Sprite cover;
		public string appName;
		public string URL;
	}

	// A purchase: nothing in the project sets it.
	public static bool removeAdsBought = false;

	// Chapter progress
	public static int lastUnlockedChapter = PlayerPrefs.GetInt("LastUnlockedChapter", 1);
	public static int lastCompletedChapter = PlayerPrefs.GetInt("LastCompletedChapter", 0);
	public static int currentChapterSelected = 1;
	public static string sceneToLoad = string.Empty;

	// From GlobalSettings.xml
	public static string nativeAdPlacementChapter = string.Empty;
	public static bool allowDualAd;
	public static DualNativeAd dualNativeAd = new DualNativeAd();
	public static bool enableComingSoonChapter;
	public static bool showFullMessageOnClick;
	public static bool _TestMode;

	// From the chapter asset (StoryManager.RefreshGlobalVariables)
	public static bool characterTypeIsAnima2D;
	public static bool naratorHasNoCharacter;
	public static bool pingPongCharacterPositions;
	public static bool thumbsForClothesAndHair;
}
