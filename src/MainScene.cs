using UnityEngine;

/// <summary>
/// The chapter selection scene: places the ad tiles into the chapter list and plays the transition
/// back from a chapter, with the unlock animation of a newly unlocked chapter.
/// </summary>
public class MainScene : MonoBehaviour {

	private static MainScene instance;
	public static bool animateChapterUnlock;
	public Transform chapterList;
	public FacebookNativeAdChapterController nativeAdController;
	public Animator transitionAnimator;

	public static MainScene Instance {
		get {
			if(instance == null)
				instance = FindObjectOfType(typeof (MainScene)) as MainScene;
			return instance;
		}
	}

	void Start()
	{
		nativeAdController.PlaceNativeAdInChapter(chapterList);
	}

	public void TransitionDepartingAfterChapter()
	{
		transitionAnimator.Play("Departing", 0, 0);

		if(animateChapterUnlock || PlayerPrefs.GetInt("MustAnimateChapterUnlock", 0) == 1)
		{
			Transform chapter = chapterList.Find("Chapter" + GlobalVariables.lastUnlockedChapter);
			if(chapter != null && chapter.GetComponent<Animator>() != null)
				chapter.GetComponent<Animator>().Play("Unlock", 0, 0);

			animateChapterUnlock = false;
			PlayerPrefs.DeleteKey("MustAnimateChapterUnlock");
			PlayerPrefs.Save();
		}
	}
}
