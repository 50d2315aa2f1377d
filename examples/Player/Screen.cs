/*
 * Turns the current scene into text. Render walks every root except Host depth-first and prints
 * what would be visible, then appends the messages gathered in Played and clears them. Install
 * fills Played from EngineLoop's sound, particle, URL and state events. Each Render also rebuilds
 * Answers, the interactable choice buttons in print order, which the choose command indexes from
 * 1.
 */
using System.Collections.Generic;
using System.Linq;
using Anima2D;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

/// <summary>Prints what is on screen: visible texts, buttons, pictures, and what played since the last screen.</summary>
public static class Screen
{
	/// <summary>The order of the character animators' Emotion values.</summary>
	public static readonly string[] Emotions = { "neutral", "confused", "angry", "annoyed", "sad", "smirking", "worried", "surprised", "happy" };
	/// <summary>
	/// Generic names that get a prefix from their nearest ancestor not named Body or Button and not
	/// ending in Holder.
	/// </summary>
	static readonly string[] plainNames = { "Text", "Name", "Label", "Title", "Button", "Day", "Month" };
	public static List<string> Played = new List<string>();
	public static List<Button> Answers = new List<Button>();

	public static void Install()
	{
		EngineLoop.SoundPlayed += s => Played.Add("played sound " + s.name);
		EngineLoop.ParticlePlayed += p => Played.Add("played particles " + p.transform.parent.name + "/" + p.name);
		EngineLoop.UrlOpened += u => Played.Add("opened " + u);
		// A screen shake is reported only as a message.
		EngineLoop.StatePlayed += (a, state, layer) => { if (state == "ShakeScreen") Played.Add("shook the screen"); };
	}

	static string Label(GameObject go)
	{
		if (!plainNames.Contains(go.name))
			return go.name;
		Transform t = go.transform.parent;
		// Text under LeftBubble/TextHolder skips TextHolder and prints as LeftBubble.Text. If
		// every ancestor is skipped, the bare name is used.
		while (t != null && (t.name.EndsWith("Holder") || t.name == "Body" || t.name == "Button"))
			t = t.parent;
		return (t == null ? "" : t.name + ".") + go.name;
	}

	public static string Render()
	{
		List<string> lines = new List<string>();
		Answers.Clear();
		Camera camera = Camera.main;
		if (camera != null && camera.GetComponent<Grayscale>() != null && camera.GetComponent<Grayscale>().enabled)
			lines.Add("(greyscale)");
		// Host holds ClipEvents and has nothing to show.
		foreach (GameObject root in EngineLoop.Roots)
			if (root.name != "Host")
				Walk(root, lines, null);
		// Messages come after the screen and are then emptied, so each one is shown once.
		lines.AddRange(Played);
		Played.Clear();
		return string.Join("\n", lines);
	}

	static void Walk(GameObject go, List<string> lines, List<string> character)
	{
		// An inactive object hides its whole subtree.
		if (!go.activeSelf)
			return;
		Animator animator = go.GetComponent<Animator>();
		// Only layer 0's state decides hiding and is printed beside buttons and moments. A
		// disabled Animator counts as no state.
		string state = animator == null || !animator.enabled ? null : animator.GetState(0);
		// An empty line shows only the tap button of its bubble.
		if (state != null && (state.StartsWith("Hide") || state == "BGHide" || state == "ShowOnlyTapButton"))
			return;
		// A popup's Animator shows it only while its IsOpen parameter is set.
		if (go.GetComponent<Menu>() != null && !go.GetComponent<Menu>().IsOpen)
			return;
		RectTransform rect = go.GetComponent<RectTransform>();
		// Any offset from the anchors gets a line of its own.
		if (rect.offsetMin.x != 0 || rect.offsetMin.y != 0 || rect.offsetMax.x != 0 || rect.offsetMax.y != 0)
			lines.Add(go.name + " off its anchors by " + rect.offsetMin + " " + rect.offsetMax);
		// Depth is shown where it is not the canvas plane (z 0).
		float z = go.transform.position.z;
		string depth = z == 0 ? "" : " (z " + z.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")";
		StoryCharacter storyCharacter = go.GetComponent<StoryCharacter>();
		if (storyCharacter != null)
		{
			// The Emotion value is read from the first child, the AnimationHolder. Special types
			// print no emotion.
			Animator emotion = go.transform.GetChild(0).GetComponent<Animator>();
			int at = lines.Count;
			lines.Add(go.name + (storyCharacter.actorIsSpecialType ? "" : " (" + Emotions[emotion.GetInteger("Emotion")] + ")"));
			// Pictures below a character are joined onto its line, as in ": Glasses=Me_Glasses";
			// texts below it still get their own lines.
			character = new List<string>();
			WalkChildren(go, lines, character);
			if (character.Count > 0)
				lines[at] += ": " + string.Join(", ", character);
			return;
		}
		if (go.transform.parent != null && go.transform.parent.name == "AnimatedMoments")
			lines.Add("moment " + go.name + (state == null ? "" : " (" + state + ")"));
		Button button = go.GetComponent<Button>();
		if (button != null && go.GetComponent<ChoiceButton>() != null)
		{
			// A non-interactable answer prints nothing, and its children are not walked.
			if (button.interactable)
			{
				Answers.Add(button);
				Transform price = go.transform.Find("Price");
				Transform thumb = go.transform.Find("ThumbMask/Thumb");
				lines.Add(Answers.Count + ") " + go.transform.Find("Text").GetComponent<TextMeshProUGUI>().text
					+ (price.gameObject.activeSelf ? " (" + price.GetComponent<TextMeshProUGUI>().text + ")" : "")
					+ (thumb != null && thumb.GetComponent<Image>().sprite != null ? " <" + thumb.GetComponent<Image>().sprite.name + ">" : ""));
			}
			return;
		}
		Transform label = go.transform.Find("Label");
		// TapArea is left out. Other interactable buttons print as [Name], followed by their Label
		// text and layer-0 state.
		if (button != null && go.name != "TapArea" && button.interactable)
			lines.Add("[" + go.name + "]" + (label != null ? " " + label.GetComponent<Text>().text : "") + (state == null ? "" : " (" + state + ")"));
		TextMeshProUGUI tmp = go.GetComponent<TextMeshProUGUI>();
		Text plain = go.GetComponent<Text>();
		// TextMeshPro wins when both are enabled. A button's Label is skipped below because the
		// button line already shows it.
		string text = tmp != null && tmp.enabled ? tmp.text : plain != null && plain.enabled ? plain.text : "";
		text = text ?? "";
		if (text.Length > 0 && !(go.name == "Label" && go.transform.parent.GetComponent<Button>() != null))
			lines.Add(Label(go) + ": " + text + depth);
		Image image = go.GetComponent<Image>();
		SpriteMeshInstance mesh = go.GetComponent<SpriteMeshInstance>();
		SpriteRenderer spriteRenderer = go.GetComponent<SpriteRenderer>();
		// One picture per object, checked in this order: an enabled Image with a sprite, then an
		// Anima2D mesh, then a SpriteRenderer.
		string picture = image != null && image.enabled && image.sprite != null ? image.sprite.name
			: mesh != null && mesh.spriteMesh != null ? mesh.spriteMesh.name
			: spriteRenderer != null && spriteRenderer.sprite != null ? spriteRenderer.sprite.name : null;
		if (picture != null)
		{
			if (character != null)
				character.Add(go.name + "=" + picture);
			else
				lines.Add(Label(go) + " <" + picture + ">" + depth);
		}
		// A source still playing at render time is listed here, while plays reported by
		// SoundPlayed appear among the Played lines.
		if (go.GetComponent<AudioSource>() != null && go.GetComponent<AudioSource>().isPlaying)
			lines.Add("sound " + go.name + " (loop)");
		if (go.GetComponent<ParticleSystem>() != null && go.GetComponent<ParticleSystem>().isPlaying)
			lines.Add("particles " + go.transform.parent.name + "/" + go.name + " (loop)");
		WalkChildren(go, lines, character);
	}

	static void WalkChildren(GameObject go, List<string> lines, List<string> character)
	{
		// Children are walked in index order, so the print order follows the creation order in
		// Scenes.
		for (int i = 0; i < go.transform.childCount; i++)
			Walk(go.transform.GetChild(i).gameObject, lines, character);
	}
}
