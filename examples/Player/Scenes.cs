/*
 * Builds each scene's object tree in code when EngineLoop asks for a scene by name through Build.
 * Small helpers create named nodes and UI parts. Each scene method then wires the created
 * components into the game scripts' fields, so Find, the scripts' lookups and Screen's printing
 * all depend on these names and this nesting. Objects created inactive, such as popups, prefabs
 * and characters, stay out of Find and the printed screen until something turns them on. Sprites
 * and meshes are empty assets that carry only a name, which Screen prints as the picture.
 */
using System.Collections.Generic;
using System.Linq;
using Anima2D;
using AudienceNetwork;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Builds each scene's objects in code, as the scene files would, with the names and paths that the
/// scripts look up.
/// </summary>
public static class Scenes
{
	/// <summary>
	/// Every chapter creates one dressable character per actor here, with art names built from the
	/// actor's name, such as "Anna_Dress".
	/// </summary>
	public static readonly string[] Actors = { "Me", "Anna", "Ben" };
	/// <summary>
	/// The main menu gets one button per chapter, from Chapter1 up to this count.
	/// </summary>
	public static int ChapterCount = 4;
	/// <summary>The ad controller's positions (its inspector list).</summary>
	public static List<int> AdPositions = new List<int> { 2 };

	/// <summary>
	/// Returns false for any name without a builder. "Chapter" builds the chapter held in
	/// GlobalVariables.currentChapterSelected.
	/// </summary>
	public static bool Build(string scene)
	{
		switch (scene)
		{
			case "Intro": Intro(); return true;
			case "Splash": Splash(); return true;
			case "MainScene": MainMenu(); return true;
			case "Chapter": Chapter(GlobalVariables.currentChapterSelected); return true;
		}
		return false;
	}

	/// <summary>
	/// Every scene object comes from here. A null parent makes a root, and an inactive node hides
	/// its whole subtree from Find and Screen.
	/// </summary>
	static GameObject Node(string name, Transform parent = null, bool active = true)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.SetParent(parent);
		go.SetActive(active);
		return go;
	}

	static TextMeshProUGUI Tmp(string name, Transform parent, string text = "")
	{
		TextMeshProUGUI t = Node(name, parent).AddComponent<TextMeshProUGUI>();
		t.text = text;
		return t;
	}

	static Text Txt(string name, Transform parent, string text = "")
	{
		Text t = Node(name, parent).AddComponent<Text>();
		t.text = text;
		return t;
	}

	static Image Img(string name, Transform parent)
	{
		return Node(name, parent).AddComponent<Image>();
	}

	/// <summary>
	/// A null click leaves the button without a listener. The label goes on a child named Label,
	/// which Screen prints beside the button's name rather than as a text of its own.
	/// </summary>
	static Button Btn(string name, Transform parent, UnityAction click, string label = null)
	{
		Button b = Node(name, parent).AddComponent<Button>();
		if (click != null)
			b.onClick.AddListener(click);
		if (label != null)
			Txt("Label", b.transform, label);
		return b;
	}

	static Animator Anim(GameObject go) { return go.AddComponent<Animator>(); }

	/// <summary>
	/// Screen prints this name as the picture.
	/// </summary>
	static Sprite Art(string name) { return new Sprite { name = name }; }

	static SpriteMesh Mesh(string name)
	{
		SpriteMesh mesh = ScriptableObject.CreateInstance<SpriteMesh>();
		mesh.name = name;
		return mesh;
	}

	static void MainCamera()
	{
		GameObject cam = Node("Main Camera");
		cam.AddComponent<Camera>();
		cam.transform.position = new Vector3(0, 0, -10);
		// Grayscale starts off. Screen prints "(greyscale)" while the main camera's Grayscale is
		// enabled.
		cam.AddComponent<Grayscale>().enabled = false;
	}

	static Menu Popup(string name, Transform popUps, out Transform body)
	{
		// Popups start inactive and carry an Animator, and Screen also hides one while its Menu is
		// not open. Their contents go under AnimationHolder/Body, which is handed back through
		// body.
		GameObject popup = Node(name, popUps, false);
		Anim(popup);
		// The panel is saved off its anchors, as a scene file may leave it; Menu stretches it on Awake.
		popup.GetComponent<RectTransform>().offsetMin = new Vector2(40, 80);
		popup.GetComponent<RectTransform>().offsetMax = new Vector2(-40, -80);
		body = Node("Body", Node("AnimationHolder", popup.transform).transform).transform;
		return popup.AddComponent<Menu>();
	}

	static void Intro()
	{
		MainCamera();
		IntroLoading intro = Node("IntroLoading").AddComponent<IntroLoading>();
		// The intro clip ends with an event that loads the splash screen.
		ClipEvents.After(1f, intro.LoadSpashScreen);
	}

	static void Splash()
	{
		MainCamera();
		GameObject managers = Node("Managers");
		SoundManager sound = managers.AddComponent<SoundManager>();
		// Each sound gets its own child of Managers, so every SoundManager field points to a
		// separate source. Clock ticking, ringing and dialing loop; the others play once.
		AudioSource Source(string name, bool loop)
		{
			AudioSource s = Node(name, managers.transform).AddComponent<AudioSource>();
			s.loop = loop;
			return s;
		}
		sound.buttonClick = Source("ButtonClick", false);
		sound.failSound = Source("FailSound", false);
		sound.clockTicking = Source("ClockTicking", true);
		sound.smsSound = Source("SmsSound", false);
		sound.phoneRinging = Source("PhoneRinging", true);
		sound.phoneDialing = Source("PhoneDialing", true);
		sound.successSound = Source("SuccessSound", false);
		managers.AddComponent<TimerTickChapters>();
		managers.AddComponent<AssetBundleManager>();
		managers.AddComponent<AdsManager>();

		GameObject fake = Node("FakeLoading");
		// The overlay with its loading text starts inactive.
		Transform overlay = Node("Overlay", fake.transform, false).transform;
		Img("Background", overlay);
		Txt("Spinner", overlay, "Loading...");
		fake.AddComponent<FakeLoading>();
		// The splash clip ends with an event that opens the main scene.
		ClipEvents.After(1f, () => UnityEngine.SceneManagement.SceneManager.LoadScene("MainScene"));
	}

	static void MainMenu()
	{
		MainCamera();
		GameObject canvas = Node("Canvas");
		MenuManager menus = canvas.AddComponent<MenuManager>();
		Btn("SettingsButton", Node("TopBar", canvas.transform).transform, () => menus.ShowPopUpMenu("SettingsPopup"), "Settings");

		Transform list = Node("ChapterList", canvas.transform).transform;
		// Copying i into chapter gives each listener its own number. A lambda over i itself would
		// see the value left after the loop, ChapterCount + 1.
		for (int i = 1; i <= ChapterCount; i++)
		{
			int chapter = i;
			// The "(locked)" mark uses lastUnlockedChapter as it is when the menu is built;
			// OpenChapter checks the value again on each click.
			Button b = Btn("Chapter" + i, list, () => Player.OpenChapter(chapter), "Chapter " + i + (i > GlobalVariables.lastUnlockedChapter ? " (locked)" : ""));
			Anim(b.gameObject);
		}
		if (GlobalVariables.enableComingSoonChapter)
			Txt("ComingSoon", list, "Coming soon");
		Txt("Footer", list, "More stories every week");

		Transform popUps = Node("PopUps", canvas.transform).transform;
		Transform body;
		Popup("SettingsPopup", popUps, out body);
		Txt("Title", body, "Settings");
		Btn("CloseButton", body, () => menus.ClosePopUpMenu("SettingsPopup"), "Close");

		// An inactive root, so the ad tile template is neither printed nor found.
		GameObject prefabs = Node("Prefabs", null, false);
		FacebookNativeAdChapterController ads = Node("NativeAdController").AddComponent<FacebookNativeAdChapterController>();
		ads.nativeAdPrefab = AdTile(prefabs.transform);
		// A copy, so changing AdPositions later does not reach a menu already built.
		ads.positionsForNativeAd = new List<int>(AdPositions);

		// MainScene is wired to the chapter list, the ad controller and a Transition animator
		// placed last on the canvas.
		MainScene main = canvas.AddComponent<MainScene>();
		main.chapterList = list;
		main.nativeAdController = ads;
		main.transitionAnimator = Anim(Node("Transition", canvas.transform));
	}

	static GameObject AdTile(Transform prefabs)
	{
		// The tile holds the ad content (inactive until shown), a Sponsored placeholder, an
		// inactive house ad and a visibility probe. The ad and the house ad each have a child
		// named Button.
		GameObject tile = Node("NativeAdTile", prefabs);
		FacebookNativeAdChapterInstance instance = tile.AddComponent<FacebookNativeAdChapterInstance>();
		Transform content = Node("AdContent", tile.transform, false).transform;
		Transform button = Btn("Button", content, null).transform;
		Txt("Title", button);
		Txt("InstallText", button);
		instance.iconImage = Img("Icon", button);
		instance.coverImage = Img("Cover", button);
		instance.hasCoverImage = true;
		Image choicesImage = Img("AdChoices", content);
		// AdChoices sits on the same object as the image it is given.
		instance.adChoices = choicesImage.gameObject.AddComponent<AdChoices>();
		instance.adChoices.image = choicesImage;
		Txt("Label", Node("Placeholder", tile.transform).transform, "Sponsored");
		Transform house = Btn("Button", Node("HouseAd", tile.transform, false).transform, null).transform;
		Img("Icon", house);
		Txt("Title", house);
		Img("Cover", house);
		Node("VisibilityProbe", tile.transform).AddComponent<FacebookNativeAdChapterVisibility>();
		return tile;
	}

	static ChapterManager ChapterAsset(int chapter)
	{
		ChapterManager asset = ScriptableObject.CreateInstance<ChapterManager>();
		// Chapter 3 uses the Anima2D rig, and chapter 4 shows thumbnails for clothes and hair.
		asset.pingPongCharacterPositions = true;
		asset.characterTypeIsAnima2D = chapter == 3;
		asset.thumbsForClothesAndHair = chapter == 4;
		// Chapters below 10 get a leading zero: chapter 3 loads "Chapter03_en", and chapter 12
		// loads "Chapter12_en". The field is null if no such TextAsset exists.
		asset.chapter_en = Resources.Load((chapter >= 10 ? "Chapter" : "Chapter0") + chapter + "_en") as TextAsset;
		// Each actor gets two outfits, Default and Dress, and two hairstyles, Default and Bun, as
		// sprites. The outfits also come as Anima2D meshes. Bun has no back hair sprite.
		asset.characterThumbnails = Actors.Select(actor => new ChapterManager.CharacterThumbnails
		{
			actorName = actor,
			thumbnail = Art(actor + "_Thumb"),
			clothesSimple = new[] { "Default", "Dress" }.Select(outfit => new ChapterManager.ClothesSimple
			{
				outfitName = outfit,
				outfit = Art(actor + "_" + outfit),
				sleeve_Left = Art(actor + "_" + outfit + "_SleeveLeft"),
				sleeve_Right = Art(actor + "_" + outfit + "_SleeveRight"),
				thumbnail = Art(actor + "_" + outfit + "_Thumb")
			}).ToArray(),
			hairstylesSimple = new[] { "Default", "Bun" }.Select(hair => new ChapterManager.HairstylesSimple
			{
				hairstyleName = hair,
				hairBack = hair == "Bun" ? null : Art(actor + "_" + hair + "_HairBack"),
				hairFront = Art(actor + "_" + hair + "_HairFront"),
				thumbnail = Art(actor + "_" + hair + "_Thumb")
			}).ToArray(),
			clothesAnima2D = new[] { "Default", "Dress" }.Select(outfit => new ChapterManager.ClothesAnima2D
			{
				outfitName = outfit,
				outfit = Mesh(actor + "_" + outfit + "_Mesh"),
				sleeve_Left = Mesh(actor + "_" + outfit + "_SleeveLeft_Mesh"),
				sleeve_Right = Mesh(actor + "_" + outfit + "_SleeveRight_Mesh")
			}).ToArray()
		}).ToArray();
		return asset;
	}

	static Transform Character(Transform all, string actor, bool special, ChapterManager asset)
	{
		// Characters start inactive under the holder, each on a node named Character_ plus the
		// actor.
		GameObject go = Node("Character_" + actor, all, false);
		StoryCharacter character = go.AddComponent<StoryCharacter>();
		character.name = actor;
		character.scaleOnScene = Vector3.one;
		character.actorIsSpecialType = special;
		GameObject holder = Node("AnimationHolder", go.transform);
		// Screen reads the Emotion value from this first-child Animator when it prints the
		// character.
		Anim(holder);
		// Special characters, the narrator variants and the phones, get only the AnimationHolder.
		// The asset is not read on this path, which is why Phone can pass null.
		if (special)
			return go.transform;
		Transform body = Node("Body", holder.transform).transform;
		character.actorCanDressUp = true;
		// The simple-2D rig; StoryManager dresses every listed actor in it at a chapter start. Its parts
		// are also set on the character, as in the inspector, so an actor not shown yet can be dressed.
		Transform outfit = Node("CharacterOutfit", body).transform;
		character.outfit_simple2D = Img("OutfitBody", outfit);
		character.leftSleeve_simple2D = Img("OutfitSleeveLeft", outfit);
		character.rightSleeve_simple2D = Img("OutfitSleeveRight", outfit);
		Transform hair = Node("CharacterHair", body).transform;
		character.hairBack_simple2D = Img("CharacterHairBack", hair);
		character.hairFront_simple2D = Img("CharacterHairFront", hair);
		// On the Anima2D rig the character also gets mesh clothes and two hair holders, each with
		// a Default and a Bun node; only Default starts active.
		if (asset.characterTypeIsAnima2D)
		{
			character.outfit = Node("ClothesFront", body).AddComponent<SpriteMeshInstance>();
			character.leftSleeve = Node("ClothesSleeveLeft", body).AddComponent<SpriteMeshInstance>();
			character.rightSleeve = Node("ClothesSleeveRight", body).AddComponent<SpriteMeshInstance>();
			foreach (string layer in new[] { "HairBack", "HairFront" })
			{
				Transform styles = Node(layer + "Holder", body).transform;
				foreach (string style in new[] { "Default", "Bun" })
					Node(style, styles, style == "Default").AddComponent<SpriteMeshInstance>().spriteMesh = Mesh(actor + "_" + style + "_" + layer + "_Mesh");
			}
		}
		Transform lips = Node("Lips", body).transform;
		// Two lip parts, held by lipsTalkingHolder: SpriteRenderers on the Anima2D rig, Images
		// otherwise.
		for (int i = 0; i < 2; i++)
		{
			if (asset.characterTypeIsAnima2D)
				Node("Lip" + i, lips).AddComponent<SpriteRenderer>();
			else
				Img("Lip" + i, lips);
		}
		character.lipsTalkingHolder = lips;
		character.lipsForHappyEmotions = new[] { Art(actor + "_LipsHappy0"), Art(actor + "_LipsHappy1") };
		character.lipsForSadEmotions = new[] { Art(actor + "_LipsSad0"), Art(actor + "_LipsSad1") };
		if (actor == "Me")
		{
			// The art of Me's glasses, which GlassesOff and GlassesOn hide and show.
			character.glasses = Img("Glasses", body);
			character.glasses.sprite = Art("Me_Glasses");
		}
		return go.transform;
	}

	static Transform Phone(Transform all, string actor)
	{
		// A phone is a special character named Character_ plus the actor, with its PhoneHolder
		// under the AnimationHolder.
		Transform phone = Node("PhoneHolder", Character(all, actor, true, null).Find("AnimationHolder")).transform;
		Transform text = Node("TextHolder", phone).transform;
		Transform thumbAndName = Node("CharacterThumbAndNameHolder", text).transform;
		Tmp("Name", thumbAndName);
		Transform mask = Node("ThumbMask", thumbAndName).transform;
		Img("CharacterThumb", mask);
		// The unknown contact's picture, shown by HiddenSms over the caller's thumbnail.
		Image hidden = Img("CharacterThumbHidden", mask);
		hidden.sprite = Art("HiddenThumb");
		hidden.enabled = false;
		return phone;
	}

	static void Chapter(int chapter)
	{
		MainCamera();
		// The asset is built fresh for each chapter and reaches BackgroundHandler and StoryManager
		// through ScriptableObjectChapter.
		ChapterManager asset = ChapterAsset(chapter);
		GameObject managers = Node("ChapterManagers");
		ScriptableObjectChapter chapterObject = managers.AddComponent<ScriptableObjectChapter>();
		chapterObject.scriptableObj = asset;
		SoundManagerChapters sounds = managers.AddComponent<SoundManagerChapters>();
		// Four named sources sit under ChapterManagers, and a looping BgMusic source is assigned
		// to SoundManagerChapters.
		foreach (string sound in new[] { "door", "rain", "phone", "bell" })
			Node(sound, managers.transform).AddComponent<AudioSource>();
		sounds.bgMusic = Node("BgMusic", managers.transform).AddComponent<AudioSource>();
		sounds.bgMusic.loop = true;
		GameObject particlesObject = Node("Particles");
		// Both holders get the same three effects. Screen names a playing effect by its holder, as
		// in "ParticlesFront/rain".
		foreach (string holderName in new[] { "ParticlesFront", "ParticlesBack" })
		{
			Transform holder = Node(holderName, particlesObject.transform).transform;
			foreach (string effect in new[] { "sparks", "rain", "hearts" })
				Node(effect, holder).AddComponent<ParticleSystem>();
		}
		particlesObject.AddComponent<ChapterParticles>();

		GameObject canvas = Node("Canvas");
		Anim(canvas);
		MenuManager menus = canvas.AddComponent<MenuManager>();
		// Exit opens ReturnToHomePopup, whose YES and NO buttons are built near the end of this
		// method.
		Btn("ExitButton", Node("TopBar", canvas.transform).transform, () => menus.ShowPopUpMenu("ReturnToHomePopup"), "Exit");

		GameObject backdrop = Node("Backdrop", canvas.transform);
		BackgroundHandler background = backdrop.AddComponent<BackgroundHandler>();
		background.backdrop = backdrop.AddComponent<Image>();
		background.backdropAnimator = Anim(backdrop);
		background.bgManager = chapterObject;

		GameObject momentsObject = Node("Moments", canvas.transform);
		MomentsHandler moments = momentsObject.AddComponent<MomentsHandler>();
		moments.momentImage = Img("MomentImage", momentsObject.transform);
		// The moment image starts hidden. Dance and Kiss are inactive animated moments, and Screen
		// prints each as "moment Dance" with its state once it is active.
		moments.momentImage.gameObject.SetActive(false);
		moments.animatedMomentsHolder = Node("AnimatedMoments", momentsObject.transform).transform;
		foreach (string moment in new[] { "Dance", "Kiss" })
			Anim(Node(moment, moments.animatedMomentsHolder, false));

		// StoryManager exists before TapArea because the tap listener is its ShowFullText; it
		// moves under the canvas further down.
		GameObject storyObject = new GameObject("StoryManager");
		StoryManager story = storyObject.AddComponent<StoryManager>();
		Btn("TapArea", canvas.transform, story.ShowFullText);

		Transform stage = Node("Stage", canvas.transform).transform;
		// Each panel gets its own Animator and holds the object that the story places left, right
		// or middle characters in.
		story.leftCharacterHolder = Node("LeftCharacterHolder", Anim(Node("LeftPanel", stage)).transform);
		story.rightCharacterHolder = Node("RightCharacterHolder", Anim(Node("RightPanel", stage)).transform);
		story.middleCharacterHolder = Node("MiddleCharacterHolder", Anim(Node("MiddlePanel", stage)).transform);
		// Active: each character in it is hidden by itself, and a selfie shows its character here.
		story.allCharactersHolder = Node("AllCharacters", stage).transform;
		// The three actors come first, then the narrator, clock, calendar, SMS and call
		// characters; Screen prints them in this order.
		foreach (string actor in Actors)
			Character(story.allCharactersHolder, actor, false, asset);
		Character(story.allCharactersHolder, "Narator", true, asset);
		Txt("ClockFace", Character(story.allCharactersHolder, "Narator_Clock", true, asset).Find("AnimationHolder"), "[clock]");
		Transform calendarHolder = Node("CalendarPage", Character(story.allCharactersHolder, "Narator_Calendar", true, asset).Find("AnimationHolder")).transform;
		// The calendar page has its own Animator and TMP texts, which Screen prints as
		// CalendarPage.Day and CalendarPage.Month.
		Calendar calendar = calendarHolder.gameObject.AddComponent<Calendar>();
		Anim(calendarHolder.gameObject);
		calendar.dayText = Tmp("Day", calendarHolder);
		calendar.monthText = Tmp("Month", calendarHolder);
		Transform sms = Phone(story.allCharactersHolder, "SMS");
		// An Animator where the bubbles have theirs, which the story plays after an empty line. It is off:
		// the phone shows its messages through the states of its AnimationHolder.
		Animator messages = Anim(Node("IncomingMessageHolder", sms));
		messages.enabled = false;
		Tmp("Text", Node("SMSBackground", messages.transform).transform);
		// Call states: one inactive holder each for incoming, calling and talking, under the call
		// phone's TextHolder.
		Transform call = Phone(story.allCharactersHolder, "Call").Find("TextHolder");
		Txt("Label", Node("IncomingCallHolder", call, false).transform, "Incoming call");
		Txt("Label", Node("CallingHolder", call, false).transform, "Calling...");
		Txt("Label", Node("TalkingHolder", call, false).transform, "On the phone");

		// A bubble is a canvas child with an Animator, a name under NameHolder and the text under
		// TextHolder; Screen prints that text as, for example, LeftBubble.Text.
		TextMeshProUGUI Bubble(string name, out TextMeshProUGUI nameText)
		{
			GameObject bubble = Node(name, canvas.transform);
			Anim(bubble);
			nameText = Tmp("Name", Node("NameHolder", bubble.transform).transform);
			return Tmp("Text", Node("TextHolder", bubble.transform).transform);
		}
		// Clouds get a name text too, but no field keeps it.
		TextMeshProUGUI unused;
		story.leftCharacterText = Bubble("LeftBubble", out story.leftCharacterNameHolder);
		story.rightCharacterText = Bubble("RightBubble", out story.rightCharacterNameHolder);
		story.middleCharacterText = Bubble("MiddleBubble", out story.middleCharacterNameHolder);
		story.leftCharacterCloudText = Bubble("LeftCloud", out unused);
		story.rightCharacterCloudText = Bubble("RightCloud", out unused);

		Transform choices = Node("Choices", canvas.transform).transform;
		Anim(Node("ChoicesTransparentBG", choices));
		// Each side's panel has an Animator, and that side's answers go in its Holder child.
		Transform ChoiceHolder(string side)
		{
			GameObject panel = Node(side + "Choices", choices);
			Anim(panel);
			return Node("Holder", panel.transform).transform;
		}
		story.leftCharacterChoicesHolder = ChoiceHolder("Left");
		story.rightCharacterChoicesHolder = ChoiceHolder("Right");
		story.middleCharacterChoicesHolder = ChoiceHolder("Middle");

		GameObject prefabs = Node("Prefabs", null, false);
		// Screen reads each answer's Text and Price children and, when present, ThumbMask/Thumb,
		// so an answer prefab has to keep those names.
		GameObject Answer(string name, bool thumb)
		{
			GameObject answer = Node(name, prefabs.transform);
			answer.AddComponent<Button>();
			Tmp("Text", answer.transform);
			Tmp("Price", answer.transform);
			if (thumb)
				Img("Thumb", Node("ThumbMask", answer.transform).transform);
			answer.AddComponent<ChoiceButton>();
			return answer;
		}
		story.choiceAnswerPrefab = Answer("Answer", false);
		story.choiceAnswerWithThumbPrefab = Answer("AnswerWithThumb", true);
		story.choiceQuestionPrefab = Node("Question", prefabs.transform);
		Tmp("Text", story.choiceQuestionPrefab.transform);
		story.choiceQuestionForThumbsPrefab = Node("QuestionForThumbs", prefabs.transform);
		Tmp("Text", story.choiceQuestionForThumbsPrefab.transform);

		// SetParent appends StoryManager as the canvas child after Choices, so its tutorial holder
		// prints after the choices.
		storyObject.transform.SetParent(canvas.transform);
		story.tutorialHolder = Node("TutorialHolder", storyObject.transform, false);
		Txt("TapToContinueText", Node("AnimationHolder", story.tutorialHolder.transform).transform);
		story.scriptableObjectChapter = chapterObject;
		story.listOfClearedConditions = new List<string>();
		// Found by path, this is the Animator added to ChoicesTransparentBG above.
		story.transparentBackgroundAnimator = choices.Find("ChoicesTransparentBG").GetComponent<Animator>();

		Transform popUps = Node("PopUps", canvas.transform).transform;
		Transform body;
		Popup("ReturnToHomePopup", popUps, out body);
		Tmp("Title", Node("Header", Node("HeaderHolder", body).transform).transform);
		Tmp("TextBody", Node("TextHolder", body).transform);
		// YES calls ReturnToMainScene; NO only closes the popup.
		Tmp("TextYES", Btn("ButtonYES", body, story.ReturnToMainScene).transform);
		Tmp("TextNO", Btn("ButtonNO", body, () => menus.ClosePopUpMenu("ReturnToHomePopup")).transform);
		Popup("PopUpEnterCharacterName", popUps, out body);
		Tmp("Title", body, "What is your name?");
		// The error text is disabled, so Screen prints nothing for it until it is enabled.
		Tmp("TextError", Node("TextHolder", body).transform, "Please enter a name").enabled = false;
		GameObject input = Node("InputField", body);
		input.AddComponent<TMP_InputField>();
		// OK hands the InputField object itself to PlayerNameChanged; the "type InputField NAME"
		// command fills in its text beforehand.
		Btn("ButtonOK", body, () => story.PlayerNameChanged(input), "OK");

		GameObject selfie = Node("Selfie", canvas.transform);
		SelfieHandler selfieHandler = selfie.AddComponent<SelfieHandler>();
		// The frame starts inactive, and the shutter button gets no listener here.
		selfieHandler.selfieFrame = Node("SelfieFrame", selfie.transform, false);
		selfieHandler.shutterButton = Btn("ShutterButton", selfieHandler.selfieFrame.transform, null, "Take selfie");
		// Transition is the canvas's last child, so it is printed last.
		background.transitionAnimator = Anim(Node("Transition", canvas.transform));
	}
}
