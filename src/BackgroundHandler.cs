using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

/// <summary>
/// Shows the chapter's backdrop and covers the screen for scene changes. Once a background effect
/// has played, a ChangeBg action is released, while a Background story item goes on to the next item.
/// </summary>
public class BackgroundHandler : MonoBehaviour {

	private static BackgroundHandler instance;
	public string currentBgName = string.Empty;
	public bool bgActionAnimating;
	public ScriptableObjectChapter bgManager;
	public Image backdrop;
	public Animator backdropAnimator;
	public Animator transitionAnimator;
	private float transitionTime = 0.5f;

	public static BackgroundHandler Instance {
		get {
			if(instance == null)
				instance = FindObjectOfType(typeof (BackgroundHandler)) as BackgroundHandler;
			return instance;
		}
	}

	public void SetBackground()
	{
		backdrop.sprite = Resources.Load("Backgrounds/" + currentBgName) as Sprite;
	}

	public void FindAndSetBackground(float delay = 0)
	{
		StartCoroutine(FindAndSetBackgroundCoroutine(delay));
	}

	IEnumerator FindAndSetBackgroundCoroutine(float delay)
	{
		if(delay > 0)
			yield return new WaitForSeconds(delay);

		SetBackground();
		backdropAnimator.Play(bgManager.scriptableObj.backgroundEffects.ToString(), 0, 0);
		// The effect has played by the next frame.
		yield return null;

		if(bgActionAnimating)
		{
			bgActionAnimating = false;
			StoryManager.Instance.animationForActionIsActive = false;
			StoryManager.Instance.CheckAndExecuteAction();
		}
		else
		{
			StoryManager.Instance.SkipStoryItem();
		}
	}

	public void TransitionON()
	{
		transitionAnimator.Play("TransitionON", 0, 0);
		StartCoroutine(TransitionONCoroutine());
	}

	IEnumerator TransitionONCoroutine()
	{
		// Waits until the screen is covered.
		yield return new WaitForSeconds(transitionTime);

		if(!string.IsNullOrEmpty(GlobalVariables.sceneToLoad))
		{
			SceneManager.LoadScene(GlobalVariables.sceneToLoad);
		}
		else
		{
			FindAndSetBackground();
			transitionAnimator.Play("TransitionOFF", 0, 0);
		}
	}

	public void TransitionOFFWithoutEffects()
	{
		transitionAnimator.Play("TransitionOFFWithoutEffects", 0, 0);
	}
}
