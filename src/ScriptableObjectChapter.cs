/*
 * Instance finds the scene's ScriptableObjectChapter on first use and keeps it, searching again
 * whenever the cached reference compares as null.
 */
using UnityEngine;

/// <summary>
/// Holds the chapter scene's ChapterManager asset.
/// </summary>
public class ScriptableObjectChapter : MonoBehaviour {

	private static ScriptableObjectChapter instance;
	public ChapterManager scriptableObj;

	public static ScriptableObjectChapter Instance {
		get {
			if(instance == null)
				instance = FindObjectOfType(typeof (ScriptableObjectChapter)) as ScriptableObjectChapter;
			return instance;
		}
	}
}
