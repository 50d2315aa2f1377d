using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fires the animation events that the clips would: the end of an emotion change (the lips and
/// FinishWaitForEmotion), the end of the SMS writing clip (SetupSMSparams), and the scene clips of the
/// intro and splash screens.
/// </summary>
public class ClipEvents : MonoBehaviour
{
	static ClipEvents instance;
	static readonly string[] sadEmotions = { "angry", "annoyed", "sad", "worried" };
	HashSet<Animator> emotionChanging = new HashSet<Animator>();

	public static void Install()
	{
		GameObject host = new GameObject("Host");
		instance = host.AddComponent<ClipEvents>();
		DontDestroyOnLoad(host);
		EngineLoop.StatePlayed += instance.StatePlayed;
		EngineLoop.ParameterSet += instance.ParameterSet;
	}

	public static void After(float seconds, Action action)
	{
		instance.StartCoroutine(Run(seconds, action));
	}

	static IEnumerator Run(float seconds, Action action)
	{
		yield return new WaitForSeconds(seconds);
		action();
	}

	static void ToStory(string method)
	{
		if (StoryManager.Instance != null)
			StoryManager.Instance.gameObject.SendMessage(method);
	}

	void StatePlayed(Animator animator, string state, int layer)
	{
		if (state == "neutral" && layer == 1)
			emotionChanging.Add(animator);
		else if (state == "WriteSMS")
			After(0.5f, () => ToStory("SetupSMSparams"));
	}

	void ParameterSet(Animator animator, string parameter)
	{
		if (parameter != "Emotion" || !emotionChanging.Remove(animator))
			return;
		string emotion = Screen.Emotions[animator.GetInteger("Emotion")];
		After(0.3f, () =>
		{
			if (animator == null)
				return;
			animator.transform.parent.gameObject.SendMessage(Array.IndexOf(sadEmotions, emotion) >= 0 ? "SetupTextureForLips_SadEmotions" : "SetupTextureForLips_HappyEmotions");
			ToStory("FinishWaitForEmotion");
		});
	}
}
