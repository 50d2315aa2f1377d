/*
 * Drives the game from standard input. Main reads option pairs, and Start hooks ClipEvents and
 * Screen into EngineLoop and loads Intro. After that, each input line goes through Execute and the
 * screen is printed. Execute maps a command to a click, an engine message or a scene load, and
 * most commands end in Settle, which runs frames until the game is idle. A timed tap, wait, pause
 * and unknown commands skip Settle. Find and Everything locate objects by slash-separated paths
 * over active objects only.
 */
using System;
using System.Globalization;
using System.Linq;
using AudienceNetwork;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host: the part of the engine that runs the game. It builds the scenes, runs frames on simulated
/// time, turns typed commands into taps, clicks and engine messages, and prints the screen after each.
/// Options: --offer-ad "TITLE|CALL TO ACTION" fills the ad placement; --ad-positions 2,4 sets the ad
/// controller's positions (none: --ad-positions ""); --language de picks the chapter language.
/// </summary>
public static class Player
{
	/// <summary>
	/// One simulated second is 60 calls to Frame.
	/// </summary>
	const float FrameTime = 1f / 60f;
	static string sceneName = string.Empty;

	public static void Main(string[] args)
	{
		string offer = null;
		// Arguments are read in pairs. An unknown flag skips its value, and a trailing flag
		// without a value is ignored.
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--offer-ad")
				offer = args[i + 1];
			else if (args[i] == "--language")
				LanguageManager.selectedLanguage = args[i + 1];
			else if (args[i] == "--ad-positions")
				Scenes.AdPositions = args[i + 1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
		}
		Start();
		// The ad is offered after Start has loaded Intro. With no '|' in the text, the title and
		// the call to action are both the whole string.
		if (offer != null)
			NativeAd.OfferAd(GlobalVariables.nativeAdPlacementChapter, offer.Split('|')[0], offer.Split('|').Last());
		Print();
		string line;
		// Stops at end of input or when Execute returns false for quit; either way Quit runs.
		while ((line = Console.ReadLine()) != null && Execute(line))
			Print();
		Quit();
	}

	public static void Start()
	{
		// Set before the first LoadScene, so every scene, Intro included, is built by
		// Scenes.Build.
		EngineLoop.SceneBuilder = Scenes.Build;
		SceneManager.sceneLoaded += (scene, mode) => sceneName = scene.name;
		// Both hook EngineLoop events before the first scene loads, so what plays during Intro is
		// reported.
		ClipEvents.Install();
		Screen.Install();
		SceneManager.LoadScene("Intro");
		Settle();
	}

	static void Print()
	{
		// The header reads like "--- Intro (1.02 s)"; the invariant culture keeps the decimal
		// point on any locale.
		Console.WriteLine("--- " + sceneName + " (" + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + " s)");
		string screen = Screen.Render();
		if (screen.Length > 0)
			Console.WriteLine(screen);
		Console.Out.Flush();
	}

	public static void Quit()
	{
		// Quit handlers run before PlayerPrefs.Save, so the values they store are written too.
		EngineLoop.Broadcast("OnApplicationQuit");
		PlayerPrefs.Save();
	}

	static void Frame()
	{
		EngineLoop.Frame(FrameTime);
		EngineLoop.Broadcast("OnGUI");
	}

	public static void Run(float seconds)
	{
		// Runs whole frames until the time is reached: Run(0.5f) gives about 30 frames, and zero
		// or negative seconds give none.
		float end = Time.time + seconds;
		while (Time.time < end)
			Frame();
	}

	/// <summary>Runs frames until the game waits: no coroutine runs and nothing falls due within a second.</summary>
	public static void Settle()
	{
		// The do-while always runs at least one frame. The limit stops a game that never goes idle
		// after 120 simulated seconds, which is 7200 frames.
		float limit = Time.time + 120;
		do
			Frame();
		while (EngineLoop.Busy(1f) && Time.time < limit);
	}

	/// <summary>What a chapter button does.</summary>
	public static void OpenChapter(int chapter)
	{
		if (chapter > GlobalVariables.lastUnlockedChapter)
		{
			// The message shows in the next printed screen, and the current scene stays.
			Screen.Played.Add("Chapter " + chapter + " is locked");
			return;
		}
		GlobalVariables.currentChapterSelected = chapter;
		SceneManager.LoadScene("Chapter");
	}

	static GameObject Find(string path)
	{
		// "TapArea" matches "Canvas/TapArea" by suffix. The first match in depth-first order wins,
		// and inactive objects and their subtrees are never found.
		Tuple<string, GameObject> found = Everything(EngineLoop.Roots.ToArray(), "").FirstOrDefault(p => p.Item1 == path || p.Item1.EndsWith("/" + path));
		return found == null ? null : found.Item2;
	}

	static System.Collections.Generic.IEnumerable<Tuple<string, GameObject>> Everything(GameObject[] objects, string prefix)
	{
		foreach (GameObject go in objects)
		{
			if (!go.activeSelf)
				continue;
			yield return Tuple.Create(prefix + go.name, go);
			// Children are taken in index order, and each gets the path parent/child.
			GameObject[] children = Enumerable.Range(0, go.transform.childCount).Select(i => go.transform.GetChild(i).gameObject).ToArray();
			foreach (Tuple<string, GameObject> child in Everything(children, prefix + go.name + "/"))
				yield return child;
		}
	}

	static void Click(GameObject go, string what)
	{
		Button button = go == null ? null : go.GetComponent<Button>();
		// Reported when the object is missing, has no Button, or Button.Click returns false.
		if (button == null || !button.Click())
			Screen.Played.Add("nothing to click at " + what);
	}

	/// <summary>Runs one command; false on quit.</summary>
	public static bool Execute(string line)
	{
		// The line is split into at most three words, and the third keeps its spaces: "type
		// InputField Anna Lee" sets the field to "Anna Lee". An empty line counts as tap.
		string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		string command = words.Length == 0 ? "tap" : words[0];
		string arg = words.Length > 1 ? words[1] : null;
		switch (command)
		{
			case "tap":
				Click(Find("Canvas/TapArea"), "TapArea");
				if (arg != null)
				{
					// A timed tap runs exactly that long instead of settling.
					Run(float.Parse(arg, CultureInfo.InvariantCulture));
					return true;
				}
				break;
			case "choose":
				// Rendering rebuilds Screen.Answers, so n, counted from 1, matches the numbers in
				// the printed screen.
				Screen.Render();
				int n = int.Parse(arg);
				Click(n >= 1 && n <= Screen.Answers.Count ? Screen.Answers[n - 1].gameObject : null, "answer " + n);
				break;
			case "click":
				Click(Find(arg), arg);
				break;
			case "type":
				GameObject field = Find(arg);
				if (field != null && field.GetComponent<TMP_InputField>() != null)
					field.GetComponent<TMP_InputField>().text = words.Length > 2 ? words[2] : string.Empty;
				else
					Screen.Played.Add("no input field at " + arg);
				break;
			case "event":
				// The line is split into at most four words, so the message argument may hold
				// spaces. A literal "" is sent as the empty string, and a missing fourth word
				// sends null.
				string[] parts = line.Trim().Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
				GameObject target = Find(arg);
				if (target == null)
					Screen.Played.Add("nothing at " + arg);
				else
					target.SendMessage(parts[2], parts.Length > 3 ? (parts[3] == "\"\"" ? string.Empty : parts[3]) : null);
				break;
			case "visible":
			case "invisible":
				// The message goes to the found object and to each active object below it.
				GameObject seen = Find(arg);
				if (seen == null)
					Screen.Played.Add("nothing at " + arg);
				else
					foreach (Tuple<string, GameObject> part in Everything(new[] { seen }, ""))
						part.Item2.SendMessage(command == "visible" ? "OnBecameVisible" : "OnBecameInvisible");
				break;
			case "pause":
			case "resume":
				EngineLoop.Broadcast("OnApplicationPause", command == "pause");
				// A paused app runs no frames until it resumes.
				if (command == "pause")
					return true;
				break;
			case "wait":
				Run(float.Parse(arg, CultureInfo.InvariantCulture));
				return true;
			case "chapter":
				// Clicks the menu's chapter button, whose listener calls OpenChapter.
				Click(Find("ChapterList/Chapter" + arg), "chapter " + arg);
				break;
			case "scene":
				SceneManager.LoadScene(arg);
				break;
			case "quit":
				return false;
			// Unknown commands return without running frames.
			default:
				Screen.Played.Add("unknown command: " + command);
				return true;
		}
		// Every command that reaches here runs frames until the game waits.
		Settle();
		return true;
	}
}
