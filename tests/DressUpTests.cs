/*
 * Checks how story actions change character outfits and hair, read from the per-character dump
 * line, which lists each part with the sprite or mesh it shows. It also checks how those looks
 * persist in the ClothesChanged_ and HairChanged_ preferences. A run that quits mid-chapter and
 * starts again must show the saved look, while a chapter started over resets every character to
 * Default.
 */
using Xunit;

/// <summary>Chapter 4 dresses simple 2D characters, with thumbs on its answers; chapter 3 dresses Anima2D ones.</summary>
public class DressUpTests
{
	/// <summary>
	/// With chapter 4 as the last unlocked chapter, both chapter 3 and chapter 4 can be played.
	/// </summary>
	const string Unlocked = "LastUnlockedChapter\t4";

	[Fact]
	public void LinesDressUpTheSpeakerAndAnotherActor()
	{
		using (Play play = new Play(Unlocked))
		{
			// Index 2 is the line whose action puts Me in the dress and plays the success sound;
			// the sound must not repeat on the next line. Index 4 shows Anna after the bun action,
			// with the change saved as HairChanged_Anna.
			string[] s = play.Run("chapter 4|||");
			Assert.Contains("Character_Me (happy): OutfitBody=Me_Default,", s[1]);
			Assert.Contains("Character_Me (smirking): OutfitBody=Me_Dress, OutfitSleeveLeft=Me_Dress_SleeveLeft, OutfitSleeveRight=Me_Dress_SleeveRight, CharacterHairBack=Me_Default_HairBack,", s[2]);
			Assert.Contains("played sound SuccessSound", s[2]);
			Assert.Contains("LeftBubble.Text: Anna, try a bun.", s[3]);
			Assert.DoesNotContain("SuccessSound", s[3]);
			Assert.Contains("Character_Anna (happy): OutfitBody=Anna_Default, OutfitSleeveLeft=Anna_Default_SleeveLeft, OutfitSleeveRight=Anna_Default_SleeveRight, CharacterHairFront=Anna_Bun_HairFront, Lip0=Anna_LipsHappy0", s[4]);
			Assert.Equal("Bun", play.Pref("HairChanged_Anna"));
		}
	}

	[Fact]
	public void AnswersShowTheirThumbsAndDressUpAllChangesOutfitAndHair()
	{
		using (Play play = new Play(Unlocked))
		{
			// Step 7 picks the first answer. Each answer's thumb appears in angle brackets on the
			// QuestionForThumbs clone. Later screens show Anna in the dress with her bun, then
			// both characters back in Default outfit and hair.
			string[] s = play.Run("chapter 4||||||choose 1||||");
			Assert.Contains("1) A dress for Anna. <Anna_Dress_Thumb>\n2) A bun for me too. <Me_Bun_Thumb>\nQuestionForThumbs(Clone).Text: What next?", s[6]);
			Assert.Contains("Character_Me (happy): OutfitBody=Me_Dress, OutfitSleeveLeft=Me_Dress_SleeveLeft, OutfitSleeveRight=Me_Dress_SleeveRight, CharacterHairBack=Me_Default_HairBack,", s[7]);
			Assert.Contains("Character_Anna (surprised): OutfitBody=Anna_Dress, OutfitSleeveLeft=Anna_Dress_SleeveLeft, OutfitSleeveRight=Anna_Dress_SleeveRight, CharacterHairFront=Anna_Bun_HairFront,", s[8]);
			Assert.Contains("Character_Anna (sad): OutfitBody=Anna_Default, OutfitSleeveLeft=Anna_Default_SleeveLeft, OutfitSleeveRight=Anna_Default_SleeveRight, CharacterHairBack=Anna_Default_HairBack, CharacterHairFront=Anna_Default_HairFront, Lip0=Anna_LipsSad0, Lip1=Anna_LipsSad1", s[9]);
			Assert.Contains("played sound SuccessSound", s[9]);
			Assert.Contains("Character_Me (sad): OutfitBody=Me_Default, OutfitSleeveLeft=Me_Default_SleeveLeft, OutfitSleeveRight=Me_Default_SleeveRight, CharacterHairBack=Me_Default_HairBack, CharacterHairFront=Me_Default_HairFront,", s[11]);
		}
	}

	[Fact]
	public void ALaterRunRestoresTheSavedOutfitWhenTheCharacterWakes()
	{
		using (Play play = new Play(Unlocked))
		{
			// Quitting after the dress action stores Me's clothes, so the next Run resumes on
			// Anna's line with Me already in the dress.
			play.Run("chapter 4|||quit");
			Assert.Equal("Dress", play.Pref("ClothesChanged_Me"));
			string[] s = play.Run("chapter 4");
			Assert.Contains("Character_Me (happy): OutfitBody=Me_Dress, OutfitSleeveLeft=Me_Dress_SleeveLeft, OutfitSleeveRight=Me_Dress_SleeveRight,", s[1]);
			Assert.Contains("LeftBubble.Text: Anna, try a bun.", s[1]);
		}
	}

	[Fact]
	public void ANewChapterStartDressesEveryoneInTheirDefaults()
	{
		// Changed looks are seeded but no story position is, so chapter 4 starts from its
		// beginning. That start draws Me in defaults and rewrites the stored looks to Default.
		using (Play play = new Play(Unlocked, "ClothesChanged_Me\tDress", "HairChanged_Me\tBun", "ClothesChanged_Anna\tDress"))
		{
			string[] s = play.Run("chapter 4");
			Assert.Contains("Character_Me (happy): OutfitBody=Me_Default, OutfitSleeveLeft=Me_Default_SleeveLeft, OutfitSleeveRight=Me_Default_SleeveRight, CharacterHairBack=Me_Default_HairBack, CharacterHairFront=Me_Default_HairFront,", s[1]);
			Assert.Equal("Default", play.Pref("HairChanged_Me"));
			Assert.Equal("Default", play.Pref("ClothesChanged_Anna"));
		}
	}

	[Fact]
	public void AnAnima2DCharacterNotShownYetTakesTheNewHairWhenItAppears()
	{
		using (Play play = new Play("LastUnlockedChapter\t3"))
		{
			// Anna speaks no line before the hair action, so the bun first shows when she appears
			// at index 3, as Bun meshes for her back and front hair.
			play.WriteChapter(3, "<storyItem type='StoryLine'><line actor='Me' emotion='happy'>M1 Hello.</line><line actor='Me' emotion='happy' action='DressUpHair_Bun_Anna'>M2 Try a bun, Anna.</line><line actor='Anna' emotion='happy'>A1 Like this?</line></storyItem>");
			string[] s = play.Run("chapter 3||");
			Assert.Contains("Bubble.Text: M2 Try a bun, Anna.", s[2]);
			Assert.Contains("Bun=Anna_Bun_HairBack_Mesh, Bun=Anna_Bun_HairFront_Mesh", s[3]);
			Assert.Equal("Bun", play.Pref("HairChanged_Anna"));
		}
	}

	[Fact]
	public void Anima2DCharactersSwitchMeshesAndHairAndKeepThemInALaterRun()
	{
		using (Play play = new Play(Unlocked))
		{
			// Index 4 shows Anna's dress meshes with her default hair. Step 6 picks answer 2 to
			// the hair question, and index 6 shows the bun meshes. The quit at step 7 keeps the
			// position, so the second Run resumes on her next line with both dress and bun
			// restored.
			string[] s = play.Run("chapter 3|||||choose 2|quit");
			Assert.Contains("ClothesFront=Anna_Default_Mesh, ClothesSleeveLeft=Anna_Default_SleeveLeft_Mesh, ClothesSleeveRight=Anna_Default_SleeveRight_Mesh, Default=Anna_Default_HairBack_Mesh, Default=Anna_Default_HairFront_Mesh,", s[1]);
			Assert.Contains("ClothesFront=Anna_Dress_Mesh, ClothesSleeveLeft=Anna_Dress_SleeveLeft_Mesh, ClothesSleeveRight=Anna_Dress_SleeveRight_Mesh, Default=Anna_Default_HairBack_Mesh,", s[4]);
			Assert.Contains("1) Keep your old look.\n2) Put it up.\nQuestion(Clone).Text: And my hair?", s[5]);
			Assert.Contains("ClothesFront=Anna_Dress_Mesh, ClothesSleeveLeft=Anna_Dress_SleeveLeft_Mesh, ClothesSleeveRight=Anna_Dress_SleeveRight_Mesh, Bun=Anna_Bun_HairBack_Mesh, Bun=Anna_Bun_HairFront_Mesh, Lip0=Anna_LipsSad0, Lip1=Anna_LipsSad1", s[6]);
			Assert.Equal("Dress", play.Pref("ClothesChanged_Anna"));

			s = play.Run("chapter 3");
			Assert.Contains("ClothesFront=Anna_Dress_Mesh, ClothesSleeveLeft=Anna_Dress_SleeveLeft_Mesh, ClothesSleeveRight=Anna_Dress_SleeveRight_Mesh, Bun=Anna_Bun_HairBack_Mesh, Bun=Anna_Bun_HairFront_Mesh,", s[1]);
			Assert.Contains("LeftBubble.Text: Like this?", s[1]);
		}
	}
}
