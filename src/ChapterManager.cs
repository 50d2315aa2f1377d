/*
 * The lookup methods scan an actor's arrays front to back with exact, case-sensitive comparison,
 * returning the first matching index or -1 when nothing matches. The actor lookup comes first: the
 * clothes and hair lookups index characterThumbnails with the actor index they are given, so a -1
 * or out-of-range index throws IndexOutOfRangeException. The chapter script is loaded by name from
 * Resources, using the file name StoryManager holds.
 */
using UnityEngine;

/// <summary>
/// A chapter's asset: its display flags, its script per language and the looks of its actors.
/// </summary>
public class ChapterManager : ScriptableObject {

	/// <summary>
	/// BackgroundHandler plays the chosen member's name as an Animator state, so each name needs a
	/// state of the same name on the backdrop animator.
	/// </summary>
	public enum BgEffects { LeftToRight, FadeOutFadeIn }

	[System.Serializable]
	public class ClothesSimple {
		public Sprite outfit;
		public Sprite sleeve_Left;
		public Sprite sleeve_Right;
		public Sprite thumbnail;
		public string outfitName;
	}

	[System.Serializable]
	public class HairstylesSimple {
		public Sprite hairBack;
		public Sprite hairFront;
		public Sprite thumbnail;
		public string hairstyleName;
	}

	// An outfit for Anima2D characters: the meshes for the StoryCharacter's three SpriteMeshInstances.
	[System.Serializable]
	public class ClothesAnima2D {
		public Anima2D.SpriteMesh outfit;
		public Anima2D.SpriteMesh sleeve_Left;
		public Anima2D.SpriteMesh sleeve_Right;
		public string outfitName;
	}

	[System.Serializable]
	public class CharacterThumbnails {
		public string actorName;
		public Sprite thumbnail;
		public ClothesSimple[] clothesSimple;
		public HairstylesSimple[] hairstylesSimple;
		public ClothesAnima2D[] clothesAnima2D;
	}

	public BgEffects backgroundEffects;

	public bool naratorHasNoCharacter;
	public bool pingPongCharacterPositions;
	public bool characterTypeIsAnima2D;
	public bool thumbsForClothesAndHair;

	public TextAsset chapter_en;
	public TextAsset chapter_br;
	public TextAsset chapter_de;
	public TextAsset chapter_es;
	public TextAsset chapter_fr;
	public TextAsset chapter_id;
	public TextAsset chapter_it;
	public TextAsset chapter_pt;
	public TextAsset chapter_ru;
	public TextAsset chapter_sr;
	public TextAsset chapter_tr;

	/// <summary>
	/// Each entry's arrays are indexed by the values the lookups below return.
	/// </summary>
	public CharacterThumbnails[] characterThumbnails;

	// StoryManager.LoadXML sets fileName (e.g. "Chapter03") just before asking, so this looks
	// for "Chapter03_en". Null when there is none.
	public TextAsset FindChapterXML(string language)
	{
		return Resources.Load(StoryManager.fileName + "_" + language) as TextAsset;
	}

	public int GetIndexOfActor(string actorName)
	{
		for(int i=0; i<characterThumbnails.Length; i++)
		{
			if(characterThumbnails[i].actorName.Equals(actorName))
				return i;
		}
		return -1;
	}

	public int GetIndexOfClothes2D(string clothesName, int actorIndex)
	{
		// Example: with outfits named "Casual" and "Formal", "Formal" gives 1 and "formal" gives
		// -1.
		for(int i=0; i<characterThumbnails[actorIndex].clothesSimple.Length; i++)
		{
			if(characterThumbnails[actorIndex].clothesSimple[i].outfitName.Equals(clothesName))
				return i;
		}
		return -1;
	}

	/// <summary>
	/// Searches clothesAnima2D, the outfit list for Anima2D characters, not clothesSimple.
	/// </summary>
	public int GetIndexOfClothesAnima2D(string clothesName, int actorIndex)
	{
		for(int i=0; i<characterThumbnails[actorIndex].clothesAnima2D.Length; i++)
		{
			if(characterThumbnails[actorIndex].clothesAnima2D[i].outfitName.Equals(clothesName))
				return i;
		}
		return -1;
	}

	public int GetIndexOfHair2D(string hairstyleName, int actorIndex)
	{
		for(int i=0; i<characterThumbnails[actorIndex].hairstylesSimple.Length; i++)
		{
			if(characterThumbnails[actorIndex].hairstylesSimple[i].hairstyleName.Equals(hairstyleName))
				return i;
		}
		return -1;
	}
}
