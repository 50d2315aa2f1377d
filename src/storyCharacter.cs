/*
 * Restores and changes a story character's outfit, hair, glasses and talking-lip sprites, and
 * saves each choice in PlayerPrefs under keys built from the character's name field.
 * GlobalVariables.characterTypeIsAnima2D picks one of two paths: Anima2D SpriteMeshInstance parts
 * with hair as child objects switched on and off, or UI Image parts with hair shown by swapping
 * sprites. Awake first deletes saved clothes and hair keys while the static reset flag is set. For
 * dressable actors it then finds the parts in the hierarchy and reapplies any saved outfit, hair
 * and glasses. The setters look up the actor and item in ScriptableObjectChapter data, apply the
 * assets, save the choice and clear the shared reset flag.
 */
using UnityEngine;
using Anima2D;

public class StoryCharacter : MonoBehaviour {

	/// <summary>
	/// Suffix of every PlayerPrefs key and the actor key for chapter lookups; because this field is
	/// declared here, this.name reads it rather than the GameObject's name.
	/// </summary>
	public string name;
	public Vector3 scaleOnScene;
	public bool actorCanDressUp;
	public bool actorIsSpecialType = false;

	/// <summary>
	/// Static, so one flag covers all characters: while true, each Awake deletes that character's
	/// clothes and hair keys, and the first successful outfit or hair change by any character sets
	/// it false again; glasses keys are never deleted.
	/// </summary>
	public static bool deleteDressUpDueToResetProgress = false;
	/// <summary>
	/// Overwritten by InitializeDressupAnima2D from the hierarchy, so values set in the Inspector
	/// do not survive the Anima2D path.
	/// </summary>
	public SpriteMeshInstance outfit;
	public SpriteMeshInstance leftSleeve;
	public SpriteMeshInstance rightSleeve;


	[Space(5)]
	public UnityEngine.UI.Image outfit_simple2D;
	public UnityEngine.UI.Image leftSleeve_simple2D;
	public UnityEngine.UI.Image rightSleeve_simple2D;
	public UnityEngine.UI.Image hairBack_simple2D;
	public UnityEngine.UI.Image hairFront_simple2D;

	[Space(5)]
	Transform clothesHolder;
	[HideInInspector]
	public GameObject activeHairBack;
	[HideInInspector]
	public GameObject activeHairFront;

	public Texture2D characterTexture;

	[Space(10)]
	public Transform lipsTalkingHolder;
	[Space(10)]
	public Sprite[] lipsForHappyEmotions;
	[Space(5)]
	public Sprite[] lipsForSadEmotions;



	/// <summary>
	/// Each path has its own flag, so each initializer does its lookups only once.
	/// </summary>
	private bool dressupObjectsInitialized = false;
	private bool dressupAnima2DObjectsInitialized = false;

	// Use this for initialization
	void Awake () {
		// Deletion runs before the restore below, so a reset character keeps its scene defaults.
		if (deleteDressUpDueToResetProgress) {
			if (PlayerPrefs.HasKey ("ClothesChanged_" + this.name)) {
				PlayerPrefs.DeleteKey ("ClothesChanged_" + this.name);
			}
			if (PlayerPrefs.HasKey ("HairChanged_" + this.name)) {
				PlayerPrefs.DeleteKey ("HairChanged_" + this.name);
			}
		}

		// RESTORE CHARACTER DRESSING
		if (actorCanDressUp) {
			// The initializer must run before the restore calls, because they write into the parts
			// it finds.
			if (GlobalVariables.characterTypeIsAnima2D) {
				InitializeDressupAnima2D ();

				if (PlayerPrefs.HasKey ("ClothesChanged_" + this.name)) {
					SetupOutfitForCharacter (PlayerPrefs.GetString ("ClothesChanged_" + this.name));
				}

				if (PlayerPrefs.HasKey ("HairChanged_" + this.name)) {
					SetupHairForCharacter (PlayerPrefs.GetString ("HairChanged_" + this.name));
				}
			} else {
				InitializeDressupSimple2D ();

				if (PlayerPrefs.HasKey ("ClothesChanged_" + this.name)) {
					SetupOutfitForCharacter_simple2D (PlayerPrefs.GetString ("ClothesChanged_" + this.name));
				}

				if (PlayerPrefs.HasKey ("HairChanged_" + this.name)) {
					SetupHairForCharacter_simple2D (PlayerPrefs.GetString ("HairChanged_" + this.name));
				}
			}

			// A stored 1 hides the glasses and any other value shows them; with no key the glasses
			// keep their scene state, and ToggleGlasses writes the same value back.
			if (PlayerPrefs.HasKey ("GlassesOff_" + this.name)) {
				if (PlayerPrefs.GetInt ("GlassesOff_" + this.name) == 1) {
					ToggleGlasses (false);
				} else {
					ToggleGlasses (true);
				}
			}
		}
	}

	void InitializeDressupAnima2D ()
	{
		if (!dressupAnima2DObjectsInitialized) {
			dressupAnima2DObjectsInitialized = true;

			// Expects child 0 of child 0 to hold ClothesFront, ClothesSleeveLeft,
			// ClothesSleeveRight, HairBackHolder and HairFrontHolder.
			clothesHolder = transform.GetChild (0).GetChild (0);

			outfit = clothesHolder.Find ("ClothesFront").GetComponent<SpriteMeshInstance> ();
			leftSleeve = clothesHolder.Find ("ClothesSleeveLeft").GetComponent<SpriteMeshInstance> ();
			rightSleeve = clothesHolder.Find ("ClothesSleeveRight").GetComponent<SpriteMeshInstance> ();

			Transform hairBackHolder = clothesHolder.Find ("HairBackHolder");
			// There is no break, so if several children are active the last one wins; if none is
			// active, activeHairBack keeps its earlier value.
			for (int i = 0; i < hairBackHolder.childCount; i++) {
				if (hairBackHolder.GetChild (i).gameObject.activeSelf) {
					activeHairBack = hairBackHolder.GetChild (i).gameObject;
				}
			}

			Transform hairFrontHolder = clothesHolder.Find ("HairFrontHolder");
			for (int i = 0; i < hairFrontHolder.childCount; i++) {
				if (hairFrontHolder.GetChild (i).gameObject.activeSelf) {
					activeHairFront = hairFrontHolder.GetChild (i).gameObject;
				}
			}
		}
	}

	void InitializeDressupSimple2D ()
	{
		if (!dressupObjectsInitialized) {
			dressupObjectsInitialized = true;

			clothesHolder = transform.GetChild (0).GetChild (0).Find ("CharacterOutfit");

			outfit_simple2D = clothesHolder.Find ("OutfitBody").GetComponent<UnityEngine.UI.Image> ();
			leftSleeve_simple2D = clothesHolder.Find ("OutfitSleeveLeft").GetComponent<UnityEngine.UI.Image> ();
			rightSleeve_simple2D = clothesHolder.Find ("OutfitSleeveRight").GetComponent<UnityEngine.UI.Image> ();

			// The hair images sit under CharacterHair, a sibling of CharacterOutfit, so they are
			// found from the grandchild and not from clothesHolder.
			hairBack_simple2D = transform.GetChild (0).GetChild (0).Find ("CharacterHair/CharacterHairBack").GetComponent<UnityEngine.UI.Image> ();
			hairFront_simple2D = transform.GetChild (0).GetChild (0).Find ("CharacterHair/CharacterHairFront").GetComponent<UnityEngine.UI.Image> ();
		}
	}


	public void SetupTextureForLips_HappyEmotions ()
	{
		if (GlobalVariables.characterTypeIsAnima2D) {
			// The Anima2D path draws the lips with SpriteRenderer components, the simple-2D path
			// with UI Images.
			for (int i = 0; i < lipsTalkingHolder.childCount; i++) {
				lipsTalkingHolder.GetChild (i).GetComponent<SpriteRenderer> ().sprite = lipsForHappyEmotions [i];
			}
		} else {
			for (int i = 0; i < lipsTalkingHolder.childCount; i++) {
				lipsTalkingHolder.GetChild (i).GetComponent<UnityEngine.UI.Image> ().sprite = lipsForHappyEmotions [i];
			}
		}
	}


	public void SetupTextureForLips_SadEmotions ()
	{
		if (GlobalVariables.characterTypeIsAnima2D) {
			for (int i = 0; i < lipsTalkingHolder.childCount; i++) {
				lipsTalkingHolder.GetChild (i).GetComponent<SpriteRenderer> ().sprite = lipsForSadEmotions [i];
			}
		} else {
			for (int i = 0; i < lipsTalkingHolder.childCount; i++) {
				lipsTalkingHolder.GetChild (i).GetComponent<UnityEngine.UI.Image> ().sprite = lipsForSadEmotions [i];
			}
		}
	}


	public void SetupOutfitForCharacter (string outfitName)
	{
		// A negative index means the actor is not in the chapter data, and nothing is changed or
		// saved.
		int indexOfActor = ScriptableObjectChapter.Instance.scriptableObj.GetIndexOfActor (this.name);

		if (indexOfActor >= 0) {
			int indexOfClothes;

			// As with the simple-2D outfits, index 0 of clothesAnima2D must be the default outfit.
			if (outfitName.Contains ("Default")) {
				// Any name containing "Default", such as "DefaultDress", goes to index 0 without a
				// lookup.
				indexOfClothes = 0;
			} else {
				indexOfClothes = ScriptableObjectChapter.Instance.scriptableObj.GetIndexOfClothesAnima2D (outfitName, indexOfActor);
			}

			// When the lookup fails with a negative index, the parts and the saved key stay as
			// they were.
			if (indexOfClothes >= 0) {
				outfit.spriteMesh = ScriptableObjectChapter.Instance.scriptableObj.characterThumbnails [indexOfActor].clothesAnima2D [indexOfClothes].outfit;
				leftSleeve.spriteMesh = ScriptableObjectChapter.Instance.scriptableObj.characterThumbnails [indexOfActor].clothesAnima2D [indexOfClothes].sleeve_Left;
				rightSleeve.spriteMesh = ScriptableObjectChapter.Instance.scriptableObj.characterThumbnails [indexOfActor].clothesAnima2D [indexOfClothes].sleeve_Right;

				// Saves the string passed in, so Awake later sends the same string through this
				// method again.
				PlayerPrefs.SetString ("ClothesChanged_" + this.name, outfitName);
				PlayerPrefs.Save ();

				// A successful change counts as the reset having been used up.
				if (StoryCharacter.deleteDressUpDueToResetProgress) {
					StoryCharacter.deleteDressUpDueToResetProgress = false;
				}
			}
		}
	}


	public void SetupOutfitForCharacter_simple2D (string outfitName)
	{
		int indexOfActor = ScriptableObjectChapter.Instance.scriptableObj.GetIndexOfActor (this.name);

		if (indexOfActor >= 0) {
			int indexOfClothes;

			if (outfitName.Contains ("Default")) {
				indexOfClothes = 0;
			} else {
				indexOfClothes = ScriptableObjectChapter.Instance.scriptableObj.GetIndexOfClothes2D (outfitName, indexOfActor);
			}

			if (indexOfClothes >= 0) {
				// This lazy init means the Image fields are set even when Awake skipped
				// initialization because actorCanDressUp is false.
				InitializeDressupSimple2D ();

				outfit_simple2D.sprite = ScriptableObjectChapter.Instance.scriptableObj.characterThumbnails [indexOfActor].clothesSimple [indexOfClothes].outfit;
				leftSleeve_simple2D.sprite = ScriptableObjectChapter.Instance.scriptableObj.characterThumbnails [indexOfActor].clothesSimple [indexOfClothes].sleeve_Left;
				rightSleeve_simple2D.sprite = ScriptableObjectChapter.Instance.scriptableObj.characterThumbnails [indexOfActor].clothesSimple [indexOfClothes].sleeve_Right;

				PlayerPrefs.SetString ("ClothesChanged_" + this.name, outfitName);
				PlayerPrefs.Save ();

				if (StoryCharacter.deleteDressUpDueToResetProgress) {
					StoryCharacter.deleteDressUpDueToResetProgress = false;
				}
			}
		}
	}


	public void SetupOutfitForCharacter_simple2D (int outfitIndex)
	{
		int indexOfActor = ScriptableObjectChapter.Instance.scriptableObj.GetIndexOfActor (this.name);

		if (indexOfActor >= 0) {
			// The caller gives a catalog index directly, so there is no "Default" shortcut and no
			// name lookup.
			int indexOfClothes = outfitIndex;
			Debug.Log ("ok sta je problem, actor index:  " + indexOfActor + ", clothes index: " + indexOfClothes);		

			if (indexOfClothes >= 0) {
				InitializeDressupSimple2D ();

				outfit_simple2D.sprite = ScriptableObjectChapter.Instance.scriptableObj.characterThumbnails [indexOfActor].clothesSimple [indexOfClothes].outfit;
				leftSleeve_simple2D.sprite = ScriptableObjectChapter.Instance.scriptableObj.characterThumbnails [indexOfActor].clothesSimple [indexOfClothes].sleeve_Left;
				rightSleeve_simple2D.sprite = ScriptableObjectChapter.Instance.scriptableObj.characterThumbnails [indexOfActor].clothesSimple [indexOfClothes].sleeve_Right;

				// Saves the catalog's outfitName and not the index, so Awake restores through the
				// string overload, where that name must again contain "Default" or resolve through
				// GetIndexOfClothes2D.
				PlayerPrefs.SetString ("ClothesChanged_" + this.name, ScriptableObjectChapter.Instance.scriptableObj.characterThumbnails [indexOfActor].clothesSimple [indexOfClothes].outfitName);
				PlayerPrefs.Save ();

				if (StoryCharacter.deleteDressUpDueToResetProgress) {
					StoryCharacter.deleteDressUpDueToResetProgress = false;
				}
			}
		}
	}




	public void SetupHairForCharacter (string hairstyle)
	{
		// Lazy init, as on the simple-2D path, lets a character not shown yet change its hair.
		InitializeDressupAnima2D ();
		// alokriraj sve prethodne
		activeHairBack.SetActive (false);
		// Both layers are hidden first, so the only layers visible afterwards are those whose
		// child names match hairstyle.
		activeHairFront.SetActive (false);

		// A hairstyle name that matches no child leaves both layers hidden, but the name is still
		// saved.
		Transform hairBackHolder = clothesHolder.Find ("HairBackHolder");
		// A child matches only when its GameObject name is exactly hairstyle, and break keeps the
		// first match; the same string picks both the back layer and the front layer.
		for (int i = 0; i < hairBackHolder.childCount; i++) {
			if (hairBackHolder.GetChild (i).name.Equals (hairstyle)) {
				activeHairBack = hairBackHolder.GetChild (i).gameObject;
				activeHairBack.SetActive (true);		
				break;
			}
		}

		Transform hairFrontHolder = clothesHolder.Find ("HairFrontHolder");
		for (int i = 0; i < hairFrontHolder.childCount; i++) {
			if (hairFrontHolder.GetChild (i).name.Equals (hairstyle)) {
				activeHairFront = hairFrontHolder.GetChild (i).gameObject;
				activeHairFront.SetActive (true);		
				break;
			}
		}		

		// Saved whether or not a child matched, so a name with no match hides the hair again on
		// every restore.
		PlayerPrefs.SetString ("HairChanged_" + this.name, hairstyle);
		PlayerPrefs.Save ();

		if (StoryCharacter.deleteDressUpDueToResetProgress) {
			StoryCharacter.deleteDressUpDueToResetProgress = false;
		}
	}


	public void SetupHairForCharacter_simple2D (string hairstyle)
	{
		int indexOfActor = ScriptableObjectChapter.Instance.scriptableObj.GetIndexOfActor (this.name);

		if (indexOfActor >= 0) {
			int indexOfHair;

			// Uses the same "Default" rule as the outfits: any name containing it selects index 0.
			if (hairstyle.Contains ("Default")) {
				indexOfHair = 0;
			} else {
				indexOfHair = ScriptableObjectChapter.Instance.scriptableObj.GetIndexOfHair2D (hairstyle, indexOfActor);
			}

			if (indexOfHair >= 0) {
				// A null back sprite hides the back Image instead of showing an empty sprite; a
				// non-null one switches the Image back on.
				if (ScriptableObjectChapter.Instance.scriptableObj.characterThumbnails [indexOfActor].hairstylesSimple [indexOfHair].hairBack != null) {
					// CHECK IF THE COMPONENT IS ENABLED, IF NO TURN IT ON
					if (!hairBack_simple2D.enabled) {
						hairBack_simple2D.enabled = true;
					}
					// CHANGE THE SPRITE
					hairBack_simple2D.sprite = ScriptableObjectChapter.Instance.scriptableObj.characterThumbnails [indexOfActor].hairstylesSimple [indexOfHair].hairBack;
				} else {
					// IF THE COMPONENT IS ENABLED, TURN IT OFF
					if (hairBack_simple2D.enabled) {
						hairBack_simple2D.enabled = false;
					}
				}

				// The front sprite is always replaced, even when the catalog entry holds null.
				hairFront_simple2D.sprite = ScriptableObjectChapter.Instance.scriptableObj.characterThumbnails [indexOfActor].hairstylesSimple [indexOfHair].hairFront;

				PlayerPrefs.SetString ("HairChanged_" + this.name, hairstyle);
				PlayerPrefs.Save ();

				if (StoryCharacter.deleteDressUpDueToResetProgress) {
					StoryCharacter.deleteDressUpDueToResetProgress = false;
				}
			}
		}
	}


	public void SetupHairForCharacter_simple2D (int hairIndex)
	{
		int indexOfActor = ScriptableObjectChapter.Instance.scriptableObj.GetIndexOfActor (this.name);

		if (indexOfActor >= 0) {
			int indexOfHair = hairIndex;

			if (indexOfHair >= 0) {
				if (ScriptableObjectChapter.Instance.scriptableObj.characterThumbnails [indexOfActor].hairstylesSimple [indexOfHair].hairBack != null) {
					// CHECK IF THE COMPONENT IS ENABLED, IF NO TURN IT ON
					if (!hairBack_simple2D.enabled) {
						hairBack_simple2D.enabled = true;
					}
					// CHANGE THE SPRITE
					hairBack_simple2D.sprite = ScriptableObjectChapter.Instance.scriptableObj.characterThumbnails [indexOfActor].hairstylesSimple [indexOfHair].hairBack;
				} else {
					// IF THE COMPONENT IS ENABLED, TURN IT OFF
					if (hairBack_simple2D.enabled) {
						hairBack_simple2D.enabled = false;
					}
				}

				hairFront_simple2D.sprite = ScriptableObjectChapter.Instance.scriptableObj.characterThumbnails [indexOfActor].hairstylesSimple [indexOfHair].hairFront;

				// Saves the catalog's hairstyleName, so Awake restores through the string overload
				// and its name lookup.
				PlayerPrefs.SetString ("HairChanged_" + this.name, ScriptableObjectChapter.Instance.scriptableObj.characterThumbnails [indexOfActor].hairstylesSimple [indexOfHair].hairstyleName);
				PlayerPrefs.Save ();

				if (StoryCharacter.deleteDressUpDueToResetProgress) {
					StoryCharacter.deleteDressUpDueToResetProgress = false;
				}
			}
		}
	}




	public UnityEngine.UI.Image glasses;
	/// <summary>
	/// status true shows the glasses and is saved inverted, as GlassesOff 0; false saves 1. The
	/// state is saved even when no glasses Image is assigned.
	/// </summary>
	public void ToggleGlasses (bool status)
	{
		Debug.Log ("GLASSES: " + glasses);
		if (glasses != null) {
			glasses.enabled = status;
		}

		if (status) {
			PlayerPrefs.SetInt ("GlassesOff_" + this.name, 0);
		} else {
			PlayerPrefs.SetInt ("GlassesOff_" + this.name, 1);
		}

		PlayerPrefs.Save ();
	}
	
}
