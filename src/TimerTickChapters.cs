using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Counts down the wait before a chapter unlocks. The remaining seconds are kept in PlayerPrefs, so a
/// restarted game goes on counting; at zero the chapter unlocks as StoryManager.EndChapter unlocks it
/// directly. Lives across scenes.
/// </summary>
public class TimerTickChapters : MonoBehaviour {

	private static TimerTickChapters instance;
	// Chapter number to its wait in seconds (GlobalSettings.xml).
	public Dictionary<int, int> totalTimesInSeconds = new Dictionary<int, int>();

	// The chapter whose wait is counting, 0 when none.
	private int countingChapter;
	private float remainingTime;
	private int savedSeconds;
	private Text timerText;

	public static TimerTickChapters Instance {
		get {
			if(instance == null)
				instance = FindObjectOfType(typeof (TimerTickChapters)) as TimerTickChapters;
			return instance;
		}
	}

	void Awake()
	{
		GameObject.DontDestroyOnLoad(gameObject);

		if(PlayerPrefs.HasKey("ChapterTimerRunning"))
		{
			countingChapter = PlayerPrefs.GetInt("ChapterTimerRunning");
			savedSeconds = PlayerPrefs.GetInt("ChapterTimer" + countingChapter, 0);
			remainingTime = savedSeconds;
		}
	}

	public void AddTime(int time, int chapter, Text timerText)
	{
		this.timerText = timerText;
		// A wait already counting for this chapter goes on where it is.
		if(countingChapter != chapter)
		{
			countingChapter = chapter;
			remainingTime = time;
			savedSeconds = time;
			PlayerPrefs.SetInt("ChapterTimerRunning", chapter);
			PlayerPrefs.SetInt("ChapterTimer" + chapter, time);
			PlayerPrefs.Save();
		}
		ShowRemainingTime();
	}

	void Update()
	{
		if(countingChapter == 0)
			return;

		remainingTime -= Time.deltaTime;
		if(remainingTime <= 0)
		{
			UnlockChapter();
			return;
		}

		int seconds = (int)System.Math.Ceiling(remainingTime);
		if(seconds != savedSeconds)
		{
			savedSeconds = seconds;
			PlayerPrefs.SetInt("ChapterTimer" + countingChapter, seconds);
			PlayerPrefs.Save();
			ShowRemainingTime();
		}
	}

	private void UnlockChapter()
	{
		PlayerPrefs.DeleteKey("ChapterTimer" + countingChapter);
		PlayerPrefs.DeleteKey("ChapterTimerRunning");
		countingChapter = 0;
		remainingTime = 0;
		ShowRemainingTime();

		GlobalVariables.lastUnlockedChapter++;
		PlayerPrefs.SetInt("LastUnlockedChapter", GlobalVariables.lastUnlockedChapter);
		MainScene.animateChapterUnlock = true;
		PlayerPrefs.SetInt("MustAnimateChapterUnlock", 1);
		PlayerPrefs.Save();
	}

	private void ShowRemainingTime()
	{
		if(timerText == null)
			return;
		int seconds = (int)System.Math.Ceiling(remainingTime);
		timerText.text = (seconds / 3600).ToString("00") + ":" + (seconds % 3600 / 60).ToString("00") + ":" + (seconds % 60).ToString("00");
	}
}
