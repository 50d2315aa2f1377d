/*
 * Plays chapters through Play, which splits a script on '|' and returns one screen per step, so
 * index k holds the screen after step k and index 0 the screen before any step. Preferences are
 * seeded as tab-separated key/value pairs and read back with Pref, which gives null for a missing
 * key. WriteChapter supplies a custom chapter script where the built-in one does not fit the case.
 */
using System.IO;
using System.Linq;
using Xunit;

public class ChapterTests
{
	/// <summary>
	/// Starts chapter 1, advances two lines, types and confirms the name, then advances to the
	/// tea/coffee question. Counted through the steps, the question is at index 10 and the first
	/// line of the chosen answer at index 11.
	/// </summary>
	const string ToChoice = "chapter 1|||type InputField Sam|click ButtonOK||||||";

	[Fact]
	public void AReplayedChapterUnlocksNothing()
	{
		// Chapter 2 is already completed and chapter 3 unlocked, so replaying chapter 1 must
		// neither animate an unlock nor raise LastUnlockedChapter.
		using (Play play = Play.OneLineChapter(1, "LastUnlockedChapter\t3", "LastCompletedChapter\t2"))
		{
			Assert.Contains("[Chapter3] Chapter 3\n[Chapter4] Chapter 4 (locked)", play.Run("chapter 1|")[2]);
			Assert.Equal("3", play.Pref("LastUnlockedChapter"));
		}
	}

	[Fact]
	public void ResumingOnAnItemThatItsConditionNowSkipsStartsTheNextOneAtItsFirstLine()
	{
		// Left on the second line of an item whose first line cleared its condition.
		using (Play play = new Play("CurrentStoryItemIndex\t0", "CurrentStoryLineIndex\t1", "ClearedConditions\tkey"))
		{
			play.WriteChapter(1, "<storyItem type='StoryLine' condition='key'><line actor='Anna' emotion='happy' action='ClearCondition_key'>K1 Mine.</line><line actor='Anna' emotion='happy'>K2 Gone.</line></storyItem>"
				+ "<storyItem type='StoryLine'><line actor='Ben' emotion='happy'>N1 Next.</line><line actor='Ben' emotion='happy'>N2 Then.</line></storyItem>");
			// The first item is skipped because its condition is already cleared, and the saved
			// line index 1 does not carry over: N1 shows, not N2.
			Assert.Contains("Bubble.Text: N1 Next.", play.Run("chapter 1")[1]);
		}
	}

	[Fact]
	public void AQuestionShowsItsRichTextAsStoryLinesDo()
	{
		// The XML-escaped tags parse to literal <b> markup, which must reach both the bubble at
		// index 1 and the cloned question at index 2.
		string[] s = Play.Chapter1("<storyItem type='Choices'><line actor='Anna' emotion='happy'>&lt;b&gt;Really&lt;/b&gt;?</line><answer idResponse='0'>Yes.</answer><answer idResponse='1'>No.</answer><storyItem /><storyItem /></storyItem>", "chapter 1|");
		Assert.Contains("Bubble.Text: <b>Really</b>?", s[1]);
		Assert.Contains("Question(Clone).Text: <b>Really</b>?", s[2]);
	}

	[Fact]
	public void PlaysChapterOneFromItsFirstLineToItsEnd()
	{
		using (Play play = new Play())
		{
			// Answer 2 is coffee. Index 15 is the main scene, where chapter 2 plays its unlock
			// animation and the saved story position is gone.
			string[] s = play.Run(ToChoice + "choose 2|||||");
			Assert.Contains("MiddleBubble.Name: Narrator\nMiddleBubble.Text: A sunny morning in the park.", s[1]);
			Assert.Contains("LeftBubble.Name: Anna\nLeftBubble.Text: Hi! I don't think we've met.", s[2]);
			Assert.Contains("Name: Sam\nRightBubble.Text: I'm Sam. Nice to meet you.", s[6]);
			Assert.Contains("RightBubble.Text: This is Sam!", s[8]);
			Assert.Contains("1) Tea for me.\n2) Coffee, please.", s[10]);
			Assert.Contains("Text: The end of the first day.", s[14]);
			Assert.StartsWith("MainScene", s[15]);
			Assert.Contains("[Chapter2] Chapter 2 (Unlock)", s[15]);
			Assert.Equal("1", play.Pref("LastCompletedChapter"));
			Assert.Equal("2", play.Pref("LastUnlockedChapter"));
			Assert.Null(play.Pref("CurrentStoryItemIndex"));
		}
	}

	[Fact]
	public void ATapWhileTypingShowsTheWholeLine()
	{
		using (Play play = new Play())
		{
			// The first tap lands while the second line is still typing, so index 2 holds only a
			// prefix; the next tap completes it at index 3.
			string[] s = play.Run("chapter 1|tap 0.9|tap 0.1");
			string typed = s[2].Split('\n').First(l => l.StartsWith("LeftBubble.Text: "));
			Assert.True(typed.Length < "LeftBubble.Text: Hi! I don't think we've met.".Length, typed);
			Assert.StartsWith("LeftBubble.Text: Hi! I", typed);
			Assert.Contains("LeftBubble.Text: Hi! I don't think we've met.", s[3]);
		}
	}

	[Fact]
	public void AnAnswerPlaysItsBranchAndSetsItsCondition()
	{
		// Each branch gets its own Play, so each one starts from fresh preferences.
		using (Play coffee = new Play(), tea = new Play())
		{
			string[] s = coffee.Run(ToChoice + "choose 2||");
			Assert.Contains("Text: Coffee it is. I know a great place.", s[11]);
			Assert.Contains("Text: Coffee again?", s[12]);
			Assert.Contains("Text: Then the coffee is on me.", s[13]);
			Assert.Equal("coffee", coffee.Pref("Conditions_Chapter1"));

			// The tea branch is one screen shorter: its end line is at index 13, and the
			// coffee-only line never appears.
			s = tea.Run(ToChoice + "choose 1|||");
			Assert.Contains("Text: Oh, I never drink tea.", s[11]);
			Assert.Contains("Text: Sorry, Anna.", s[12]);
			Assert.Contains("Text: The end of the first day.", s[13]);
			Assert.DoesNotContain(s, screen => screen.Contains("coffee is on me"));
			Assert.Equal("tea", tea.Pref("Conditions_Chapter1"));
		}
	}

	[Fact]
	public void QuittingInABranchResumesOnTheSameLineWithTheSavedName()
	{
		using (Play play = new Play())
		{
			// The quit comes on the first tea line, so the next Run repeats that line at index 1,
			// and the following line uses the stored name.
			play.Run(ToChoice + "choose 1|quit");
			string[] s = play.Run("chapter 1||");
			Assert.Contains("Text: Oh, I never drink tea.", s[1]);
			Assert.Contains("Name: Sam\nLeftBubble.Text: Sorry, Anna.", s[2]);
		}
	}

	[Fact]
	public void TheNamePopupRefusesAnEmptyName()
	{
		using (Play play = new Play())
		{
			// Confirming the empty field at step 4 shows the error. Typing and confirming at steps
			// 5 and 6 then closes the popup.
			string[] s = play.Run("chapter 1|||click ButtonOK|type InputField Sam|click ButtonOK|");
			Assert.Contains("PopUpEnterCharacterName.Title: What is your name?", s[3]);
			Assert.DoesNotContain("TextError", s[3]);
			Assert.Contains("TextError: Please enter a name", s[4]);
			Assert.DoesNotContain("PopUpEnterCharacterName", s[6]);
			Assert.Contains("Name: Sam\nRightBubble.Text: I'm Sam. Nice to meet you.", s[7]);
			Assert.Equal("Sam", play.Pref("CustomPlayerName"));
		}
	}

	[Fact]
	public void TheExitPopupLeavesTheChapterWithItsProgressKept()
	{
		using (Play play = new Play())
		{
			// NO closes the popup and stays in the chapter. YES leaves for the main scene with
			// CurrentStoryItemIndex kept and the chapter not counted as completed, so the next run
			// resumes on Anna's line.
			string[] s = play.Run("chapter 1||click ExitButton|click ButtonNO|click ExitButton|click ButtonYES");
			Assert.Contains("Header.Title: Exit chapter", s[3]);
			Assert.DoesNotContain("ButtonYES", s[4]);
			Assert.StartsWith("MainScene", s[6]);
			Assert.Equal("2", play.Pref("CurrentStoryItemIndex"));
			Assert.Equal("0", play.Pref("LastCompletedChapter") ?? "0");
			Assert.Contains("Text: Hi! I don't think we've met.", play.Run("chapter 1")[1]);
		}
	}

	[Fact]
	public void TheChapterFollowsTheLanguageAndTestModePlaysTheShortenedScript()
	{
		using (Play de = new Play(), fr = new Play(), test = new Play())
		{
			// CopyResources returns the path of a resources copy. fr reuses that copy through
			// ResourcesPath, finds no French file there and falls back to English.
			string resources = de.CopyResources();
			File.WriteAllText(Path.Combine(resources, "Chapter01_de.xml"), File.ReadAllText(Path.Combine(resources, "Chapter01_en.xml")).Replace("A sunny morning in the park.", "Ein sonniger Morgen im Park."));
			Assert.Contains("Text: Ein sonniger Morgen im Park.", de.Run("chapter 1", "--language", "de")[1]);
			fr.ResourcesPath = resources;
			Assert.Contains("Text: A sunny morning in the park.", fr.Run("chapter 1", "--language", "fr")[1]);

			resources = test.CopyResources();
			string settings = Path.Combine(resources, "GlobalSettings.xml");
			// With testMode on, the chapter loads from the shortened folder, whose file name ends
			// in " shortened".
			File.WriteAllText(settings, File.ReadAllText(settings).Replace("<testMode>false", "<testMode>true"));
			Directory.CreateDirectory(Path.Combine(resources, "shortened"));
			File.WriteAllText(Path.Combine(resources, "shortened", "Chapter01_en shortened.xml"), "<xml><characters_en>Narator</characters_en><characters_Translation>Narrator</characters_Translation><storyItem type=\"Narator\"><line actor=\"Narator\" emotion=\"neutral\">Short version.</line></storyItem></xml>");
			Assert.Contains("Text: Short version.", test.Run("chapter 1")[1]);
		}
	}
}
