using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Moments: full-screen pictures (static, from Resources "Moments/") and animated scenes (children of
/// animatedMomentsHolder named after the moment). Each start, end and play releases the story once
/// shown. The animated moment on screen is saved when leaving the chapter and shown again on return.
/// </summary>
public class MomentsHandler : MonoBehaviour {

	private static MomentsHandler instance;
	public Image momentImage;
	public Transform animatedMomentsHolder;
	// The last state played on each animated moment.
	private Dictionary<string, string> lastStatePlayed = new Dictionary<string, string>();

	public static MomentsHandler Instance {
		get {
			if(instance == null)
				instance = FindObjectOfType(typeof (MomentsHandler)) as MomentsHandler;
			return instance;
		}
	}

	void Start()
	{
		if(PlayerPrefs.HasKey("AnimatedMomentActive"))
		{
			Transform moment = animatedMomentsHolder.Find(PlayerPrefs.GetString("AnimatedMomentActive"));
			if(moment != null)
			{
				moment.gameObject.SetActive(true);
				if(PlayerPrefs.HasKey("AnimatedMomentState"))
				{
					lastStatePlayed[moment.name] = PlayerPrefs.GetString("AnimatedMomentState");
					moment.GetComponent<Animator>().Play(lastStatePlayed[moment.name], 0, 0);
				}
				// While the moment is up the narrator speaks, as after a started moment.
				StoryManager.Instance.momentActive = true;
			}
		}
	}

	public void StartMomentStatic(string momentName)
	{
		StoryManager.Instance.OverrideActiveCharacterForMoment();
		momentImage.sprite = Resources.Load("Moments/" + momentName) as Sprite;
		momentImage.gameObject.SetActive(true);
		StartCoroutine(ReleaseStory());
	}

	public void EndMomentStatic(string momentName)
	{
		momentImage.gameObject.SetActive(false);
		StartCoroutine(ReleaseStory());
	}

	public void StartMomentAnimated(string momentName)
	{
		StoryManager.Instance.OverrideActiveCharacterForMoment();
		animatedMomentsHolder.Find(momentName).gameObject.SetActive(true);
		StartCoroutine(ReleaseStory());
	}

	public void EndMomentAnimated(string momentName)
	{
		animatedMomentsHolder.Find(momentName).gameObject.SetActive(false);
		// A moment saved as shown is over, so it is not shown again on the next visit.
		if(PlayerPrefs.HasKey("AnimatedMomentActive") && PlayerPrefs.GetString("AnimatedMomentActive").Equals(momentName))
		{
			PlayerPrefs.DeleteKey("AnimatedMomentActive");
			PlayerPrefs.DeleteKey("AnimatedMomentState");
			PlayerPrefs.Save();
		}
		StartCoroutine(ReleaseStory());
	}

	public void AnimatedMomentPlayAnimation(string momentName, string stateName)
	{
		animatedMomentsHolder.Find(momentName).GetComponent<Animator>().Play(stateName, 0, 0);
		lastStatePlayed[momentName] = stateName;
		StartCoroutine(ReleaseStory());
	}

	public void SaveState_AnimatedMoments()
	{
		for(int i=0; i<animatedMomentsHolder.childCount; i++)
		{
			Transform moment = animatedMomentsHolder.GetChild(i);
			if(moment.gameObject.activeSelf)
			{
				PlayerPrefs.SetString("AnimatedMomentActive", moment.name);
				if(lastStatePlayed.ContainsKey(moment.name))
					PlayerPrefs.SetString("AnimatedMomentState", lastStatePlayed[moment.name]);
				else
					PlayerPrefs.DeleteKey("AnimatedMomentState");
				PlayerPrefs.Save();
				return;
			}
		}
		PlayerPrefs.DeleteKey("AnimatedMomentActive");
		PlayerPrefs.DeleteKey("AnimatedMomentState");
		PlayerPrefs.Save();
	}

	// The caller queues the rest of its line after calling here, so the story is released on the
	// next frame, once the moment shows.
	IEnumerator ReleaseStory()
	{
		yield return null;
		StoryManager.Instance.animationForActionIsActive = false;
		StoryManager.Instance.CheckAndExecuteAction();
	}
}
