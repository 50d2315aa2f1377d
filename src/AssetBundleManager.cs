/*
 * Awake keeps the object across scene loads and reads the settings at once, so GlobalVariables and
 * ChapterData are filled for later callers. Each read clears the timer and bundle tables before
 * filling them from the file, so calling LoadGlobalSettingsAfterGameplay again replaces the
 * earlier values. A download runs as a coroutine: it fetches the address stored for the chapter
 * key, writes the bytes under that key in persistentDataPath, and only then marks the chapter as
 * downloaded in PlayerPrefs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

/// <summary>
/// Reads Resources/GlobalSettings.xml into GlobalVariables, the chapter waits and the chapter bundle
/// addresses, and fetches a chapter's bundle into persistentDataPath. Lives across scenes.
/// </summary>
public class AssetBundleManager : MonoBehaviour {

	private static AssetBundleManager instance;
	// Chapter key (e.g. "chapter03") to its bundle's address (file:// URL).
	public Dictionary<string, string> ChapterData = new Dictionary<string, string>();

	public static AssetBundleManager Instance {
		get {
			if(instance == null)
				instance = FindObjectOfType(typeof (AssetBundleManager)) as AssetBundleManager;
			return instance;
		}
	}

	void Awake()
	{
		GameObject.DontDestroyOnLoad(gameObject);
		LoadGlobalSettingsAfterGameplay();
	}

	public void LoadGlobalSettingsAfterGameplay()
	{
		TextAsset settingsFile = Resources.Load("GlobalSettings") as TextAsset;
		// Without the file nothing changes: GlobalVariables keeps its values and both tables keep
		// their current entries.
		if(settingsFile == null)
		{
			Debug.Log("GlobalSettings not found");
			return;
		}
		XmlDocument settings = new XmlDocument();
		settings.LoadXml(settingsFile.text);

		// A flag is true only for the exact lowercase text, so "True" or a missing node reads as
		// false.
		GlobalVariables._TestMode = ReadSetting(settings, "settings/testMode").Equals("true");
		GlobalVariables.showFullMessageOnClick = ReadSetting(settings, "settings/showFullMessageOnClick").Equals("true");
		GlobalVariables.enableComingSoonChapter = ReadSetting(settings, "settings/enableComingSoonChapter").Equals("true");
		GlobalVariables.nativeAdPlacementChapter = ReadSetting(settings, "settings/nativeAdPlacementChapter");
		GlobalVariables.allowDualAd = ReadSetting(settings, "settings/allowDualAd").Equals("true");

		GlobalVariables.DualNativeAd dualNativeAd = new GlobalVariables.DualNativeAd();
		dualNativeAd.appName = ReadSetting(settings, "settings/dualNativeAd/appName");
		dualNativeAd.URL = ReadSetting(settings, "settings/dualNativeAd/URL");
		dualNativeAd.icon = LoadSprite(ReadSetting(settings, "settings/dualNativeAd/icon"));
		dualNativeAd.cover = LoadSprite(ReadSetting(settings, "settings/dualNativeAd/cover"));
		GlobalVariables.dualNativeAd = dualNativeAd;

		// Waits are filled only if a TimerTickChapters object can be found at this moment; a
		// repeated chapter number overwrites the earlier wait.
		if(TimerTickChapters.Instance != null)
		{
			TimerTickChapters.Instance.totalTimesInSeconds.Clear();
			foreach(XmlNode chapter in settings.SelectNodes("settings/chapterTimers/chapter"))
			{
				// A chapter element lacking either attribute, or with a non-numeric value, throws
				// here.
				TimerTickChapters.Instance.totalTimesInSeconds[int.Parse(chapter.Attributes["number"].Value)] = int.Parse(chapter.Attributes["seconds"].Value);
			}
		}

		string bundleFolder = ReadSetting(settings, "settings/bundleFolder");
		ChapterData.Clear();
		foreach(XmlNode chapter in settings.SelectNodes("settings/chapterBundles/chapter"))
		{
			// Keys are used as written; a repeated key keeps the last address.
			ChapterData[chapter.Attributes["key"].Value] = BundleAddress(bundleFolder, chapter.InnerText.Trim());
		}
	}

	private string ReadSetting(XmlDocument settings, string path)
	{
		XmlNode node = settings.SelectSingleNode(path);
		return node == null ? string.Empty : node.InnerText.Trim();
	}

	private Sprite LoadSprite(string spriteName)
	{
		if(spriteName.Equals(string.Empty))
			return null;
		return Resources.Load(spriteName) as Sprite;
	}

	// A bundle file lies in the bundle folder; a relative folder is taken from the program's folder.
	// Full URLs are kept as they are.
	private string BundleAddress(string bundleFolder, string bundleFile)
	{
		// Example: folder "Bundles" and file "chapter03" become the full path of Bundles/chapter03
		// under the program's base directory, returned as a file URI.
		if(bundleFile.Contains("://"))
			return bundleFile;
		string path = Path.Combine(bundleFolder, bundleFile);
		if(!Path.IsPathRooted(path))
			path = Path.Combine(System.AppContext.BaseDirectory, path);
		return new System.Uri(Path.GetFullPath(path)).AbsoluteUri;
	}

	public void ChapterDownlodOnlyFromGameplay(string chapterKey, int chapterNumber)
	{
		StartCoroutine(DownloadChapter(chapterKey, chapterNumber));
	}

	IEnumerator DownloadChapter(string chapterKey, int chapterNumber)
	{
		// A chapterKey missing from ChapterData throws KeyNotFoundException before any request
		// starts.
		WWW www = new WWW(ChapterData[chapterKey]);
		yield return www;

		if(www.error != null)
		{
			Debug.Log("Chapter download failed: " + chapterKey + ": " + www.error);
			yield break;
		}
		File.WriteAllBytes(Path.Combine(Application.persistentDataPath, chapterKey), www.bytes);
		// The flag is set only after the write succeeds, so a failed request leaves it unset.
		PlayerPrefs.SetInt("DownloadedChapter" + chapterNumber, 1);
		PlayerPrefs.Save();
		Debug.Log("Chapter downloaded: " + chapterKey);
	}
}
