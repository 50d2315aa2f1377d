/*
 * Checks the story actions of chapter 2 by resuming a saved game at chosen points and reading the
 * screens that a scripted run yields. Each case seeds preferences through At, or builds its own
 * Play with a written chapter, then calls Run with a script of bar-separated steps. The asserts
 * then read the returned screens in order, where s[k] is the screen after the k-th step. Some
 * cases then read saved preferences through Pref, which is what a later run resumes from, and some
 * run a second time to check that resume.
 */
using System.Linq;
using Xunit;

/// <summary>The story actions of chapter 2, each group from the line where the chapter was left.</summary>
public class ActionTests
{
	/// <summary>Sam, who finished chapter 1, left chapter 2 on this item and line, on this background.</summary>
	static Play At(int item, int line, string background, params string[] prefs)
	{
		// The preferences are key, tab, value strings, the form of the PlayerPrefs file: chapter 2
		// unlocked, player name Sam, the resume item and line and the background, with any extra
		// prefs added after these five.
		return new Play(new[] { "LastUnlockedChapter\t2", "CustomPlayerName\tSam", "CurrentStoryItemIndex\t" + item, "CurrentStoryLineIndex\t" + line, "CurrentBG\t" + background }.Concat(prefs).ToArray());
	}

	[Fact]
	public void SoundsMusicAndParticlesPlayOnceOrLoopUntilStopped()
	{
		using (Play play = At(1, 0, "street"))
		{
			// Looping sound and particles start on the first line; on the second the door plays
			// once beside the still-looping rain; the third line stops every loop.
			string[] s = play.Run("chapter 2||");
			Assert.Contains("sound rain (loop)\nsound BgMusic (loop)\nparticles ParticlesBack/rain (loop)", s[1]);
			Assert.Contains("MiddleBubble.Text: Rain over the city.", s[1]);
			Assert.Contains("played sound door\nplayed particles ParticlesFront/sparks", s[2]);
			// A one-shot shows only as played, never with (loop).
			Assert.DoesNotContain("door (loop)", s[2]);
			Assert.Contains("sound rain (loop)", s[2]);
			Assert.Contains("MiddleBubble.Text: The rain stops.", s[3]);
			Assert.DoesNotContain("(loop)", s[3]);
		}
	}

	[Fact]
	public void TheClockAndTheCalendarTakeTheSpeakersPlaceForOneLine()
	{
		using (Play play = At(2, 0, "street"))
		{
			// The clock narrator replaces the speaker for screen 2 while the name stays Anna;
			// screen 3 drops it, screen 4 shows the calendar with no bubble at all, and screen 5
			// is back to a plain bubble.
			string[] s = play.Run("chapter 2||||");
			Assert.Contains("sound ClockTicking (loop)", s[2]);
			Assert.Contains("Character_Narator_Clock\nClockFace: [clock]\nMiddleBubble.Name: Anna\nMiddleBubble.Text: Seven already!", s[2]);
			Assert.DoesNotContain("Clock", s[3]);
			// Day and month are matched by pattern rather than exact text.
			Assert.Matches("Character_Narator_Calendar\nCalendarPage.Day: [0-9]+\nCalendarPage.Month: [A-Z][a-z]+\n", s[4]);
			Assert.DoesNotContain("MiddleBubble", s[4]);
			Assert.DoesNotContain("Calendar", s[5]);
			Assert.Contains("LeftBubble.Text: On my birthday, too.", s[5]);
		}
		// On a choice's question too.
		string[] written = Play.Chapter1("<storyItem type='StoryLine'><line actor='Anna' emotion='happy'>Hi.</line></storyItem><storyItem type='Choices'><line actor='Anna' emotion='confused' action='ClockOnly'>Late already?</line><answer idResponse='0'>Yes.</answer></storyItem>", "chapter 1||");
		Assert.Contains("Character_Narator_Clock\nClockFace: [clock]\nMiddleBubble.Name: Anna\nMiddleBubble.Text: Late already?", written[2]);
		Assert.Contains("Question(Clone).Text: Late already?", written[3]);
	}

	[Fact]
	public void AnSmsOpensOnATapAndGoesOnUntilALineWithoutOne()
	{
		using (Play play = At(3, 0, "street"))
		{
			// Screen 1 shows only Anna's thumbnail and the SMS sound, with no message yet; each
			// later tap shows one message. The player's own message goes under the saved name Sam,
			// and an unknown sender gets a hidden thumbnail and ??????? as name. Screen 6 has a
			// line without the action, so the SMS view is gone.
			string[] s = play.Run("chapter 2|||||");
			Assert.Contains("Character_SMS: CharacterThumb=Anna_Thumb\nCharacter_SMS.Name: Anna\n", s[1]);
			Assert.Contains("played sound SmsSound", s[1]);
			Assert.DoesNotContain("SMSBackground", s[1]);
			Assert.Contains("Character_SMS.Name: Anna\nSMSBackground.Text: Where are you, Sam?", s[2]);
			Assert.Contains("Character_SMS.Name: Anna\nSMSBackground.Text: Answer me!", s[3]);
			Assert.Contains("Character_SMS: CharacterThumb=Me_Thumb\nCharacter_SMS.Name: Sam\nSMSBackground.Text: Almost there.", s[4]);
			Assert.Contains("Character_SMS: CharacterThumb=Ben_Thumb, CharacterThumbHidden=HiddenThumb\nCharacter_SMS.Name: ???????\nSMSBackground.Text: Guess who?", s[5]);
			Assert.DoesNotContain("SMS", s[6]);
			Assert.Contains("Character_Anna (confused)", s[6]);
			Assert.Contains("Bubble.Text: Who was that?", s[6]);
		}
		// An actor left out of the chapter's names shows under the name written in the script.
		string[] written = Play.Chapter1("<storyItem type='StoryLine'><line actor='Anna' emotion='annoyed' action='Sms'>Hi.</line><line actor='Zed' emotion='neutral' action='Sms'>Who am I?</line></storyItem>", "chapter 1|||");
		Assert.Contains("Character_SMS.Name: Zed\nSMSBackground.Text: Who am I?", written[3]);
	}

	[Fact]
	public void AnSmsAfterAnEmptyLineShowsItsText()
	{
		// The SMS opens without text on screen 4, as in the case above, so its text must still
		// come on screen 5 after the empty line, and the next plain line on screen 6.
		string[] s = Play.Chapter1("<storyItem type='StoryLine'><line actor='Anna' emotion='happy'>R1 Hello.</line><line actor='Anna' emotion='happy'></line><line actor='Ben' emotion='happy'>R2 Hi there.</line>"
			+ "<line actor='Anna' emotion='happy' action='Sms'>S1 Text me.</line><line actor='Ben' emotion='happy'>R3 Done.</line></storyItem>", "chapter 1|||||");
		Assert.Contains("SMSBackground.Text: S1 Text me.", s[5]);
		Assert.Contains("Bubble.Text: R3 Done.", s[6]);
	}

	[Fact]
	public void APhoneCallRingsOrDialsThenTalksUntilALineWithoutOne()
	{
		using (Play play = At(4, 0, "street"))
		{
			// Screen 1 rings with Ben's incoming call; screen 2 answers and the ringing loop
			// stops. By screen 4 a line without the action has ended the call. Screen 5 dials out
			// with a looping dial tone, and screen 6 has the player, Sam, on the phone.
			string[] s = play.Run("chapter 2|||||");
			Assert.Contains("sound PhoneRinging (loop)", s[1]);
			Assert.Contains("Character_Call: CharacterThumb=Ben_Thumb\nCharacter_Call.Name: Ben\nCharacter_Call.Label: Incoming call", s[1]);
			Assert.Contains("Bubble.Text: Anna, it's Ben.", s[1]);
			Assert.Contains("Character_Call.Name: Anna\nCharacter_Call.Label: On the phone", s[2]);
			Assert.DoesNotContain("(loop)", s[2]);
			Assert.DoesNotContain("Character_Call", s[4]);
			Assert.Contains("Character_Anna (annoyed)", s[4]);
			Assert.Contains("Bubble.Text: He hung up.", s[4]);
			Assert.Contains("sound PhoneDialing (loop)", s[5]);
			Assert.Contains("Character_Call.Name: Anna\nCharacter_Call.Label: Calling...", s[5]);
			Assert.Contains("Character_Call: CharacterThumb=Me_Thumb\nCharacter_Call.Name: Sam\nCharacter_Call.Label: On the phone", s[6]);
			Assert.Contains("Bubble.Text: I'm at the door!", s[6]);
		}
		// As with an SMS, an actor missing from the chapter's names shows under the name written
		// in the script.
		string[] written = Play.Chapter1("<storyItem type='StoryLine'><line actor='Zed' emotion='neutral' action='PhoneCall'>Guess who.</line></storyItem>", "chapter 1");
		Assert.Contains("Character_Call.Name: Zed", written[1]);
	}

	[Fact]
	public void ShakingThinkingGlassesAndAHiddenNameShowOnTheirLine()
	{
		using (Play play = At(5, 0, "street"))
		{
			// Screen 1 shakes and puts glasses on Me, and screen 2 is a thought in the cloud with
			// no bubble. Screen 3 takes the glasses off and screen 4 puts them back, so
			// GlassesOff_Me ends at 0. Screen 5 hides Ben's name as ???????.
			string[] s = play.Run("chapter 2||||");
			Assert.Contains("shook the screen", s[1]);
			Assert.Contains("Glasses=Me_Glasses", s[1]);
			Assert.Contains("Cloud.Text: She looks angry.", s[2]);
			Assert.DoesNotContain("Bubble", s[2]);
			Assert.DoesNotContain("Glasses", s[3]);
			Assert.Contains("Bubble.Text: My glasses are all wet.", s[3]);
			Assert.Contains("Glasses=Me_Glasses", s[4]);
			Assert.Equal("0", play.Pref("GlassesOff_Me"));
			Assert.Contains("Character_Ben (smirking)", s[5]);
			Assert.Contains("Bubble.Name: ???????\n", s[5]);
			Assert.Contains("Bubble.Text: Guess who is here too!", s[5]);
		}
	}

	[Fact]
	public void ASelfieHoldsTheStoryUntilTheShutterIsTakenThenRunsWhatIsQueuedBehindIt()
	{
		using (Play play = At(6, 0, "street"))
		{
			// The shutter button is the only control on screen 2: no bubble, no exit button and no
			// Ben; only the click lets the queued bell, the exit button and the next line appear.
			string[] s = play.Run("chapter 2||click ShutterButton");
			Assert.Contains("Character_Anna (happy)", s[2]);
			Assert.DoesNotContain("Character_Ben", s[2] + s[3]);
			Assert.Contains("played sound bell", s[3]);
			Assert.Contains("[ShutterButton] Take selfie", s[2]);
			Assert.DoesNotContain("Bubble", s[2]);
			Assert.DoesNotContain("ExitButton", s[2]);
			Assert.DoesNotContain("ShutterButton", s[3]);
			Assert.Contains("[ExitButton] Exit", s[3]);
			Assert.Contains("Bubble.Text: Nice one.", s[3]);
		}
	}

	[Fact]
	public void AMemoryIsGreyUntilItEndsAndStaysGreyAfterARestart()
	{
		using (Play play = At(7, 0, "street"))
		{
			// quit ends the first run just after the memory starts, leaving MemoryActive at 1; the
			// second run resumes still grey, and the line that ends the memory clears both the
			// grey and the pref.
			string[] s = play.Run("chapter 2||quit");
			Assert.StartsWith("Chapter", s[1]);
			Assert.Contains("(greyscale)", s[1]);
			Assert.Contains("MiddleBubble.Text: Anna remembers last summer.", s[1]);
			Assert.Equal("1", play.Pref("MemoryActive"));

			s = play.Run("chapter 2|");
			Assert.Contains("(greyscale)", s[1]);
			Assert.Contains("Bubble.Text: We were at the sea.", s[1]);
			Assert.DoesNotContain("(greyscale)", s[2]);
			Assert.Contains("MiddleBubble.Text: Back to tonight.", s[2]);
			Assert.Null(play.Pref("MemoryActive"));
		}
	}

	[Fact]
	public void AMomentShowsItsPictureWhileTheNarratorSpeaksForAll()
	{
		using (Play play = At(8, 0, "street"))
		{
			string[] s = play.Run("chapter 2||");
			Assert.Contains("MomentImage <sunset>\nCharacter_Narator\nMiddleBubble.Name: Narrator\nMiddleBubble.Text: The sun sets over the river.", s[1]);
			Assert.Contains("MomentImage <sunset>\nCharacter_Narator\nMiddleBubble.Name: Anna\nMiddleBubble.Text: So beautiful.", s[2]);
			Assert.DoesNotContain("Moment", s[3]);
			Assert.Contains("Character_Ben (neutral)", s[3]);
			Assert.Contains("Bubble.Text: Time to dance.", s[3]);
		}
	}

	[Fact]
	public void AnAnimatedMomentPlaysItsStatesAndComesBackAfterTheExitPopup()
	{
		using (Play play = At(9, 0, "street"))
		{
			// Step 4 opens the exit popup and step 5 confirms it, landing on MainScene with the
			// moment's name and last state Spin saved; the next run shows that moment in Spin
			// before it ends.
			string[] s = play.Run("chapter 2|||click ExitButton|click ButtonYES");
			Assert.Contains("moment Dance (Slow)\nCharacter_Narator\nMiddleBubble.Name: Narrator\nMiddleBubble.Text: The music starts.", s[1]);
			Assert.Contains("moment Dance (Spin)\nCharacter_Narator\nMiddleBubble.Name: Anna\nMiddleBubble.Text: Spin me round!", s[2]);
			Assert.Contains("moment Dance (Spin)\nCharacter_Narator\nMiddleBubble.Name: Narrator\nMiddleBubble.Text: They dance all night.", s[3]);
			Assert.StartsWith("MainScene", s[5]);
			Assert.Equal("Dance", play.Pref("AnimatedMomentActive"));
			Assert.Equal("Spin", play.Pref("AnimatedMomentState"));

			s = play.Run("chapter 2|");
			Assert.Contains("moment Dance (Spin)\nCharacter_Narator\nMiddleBubble.Name: Narrator\nMiddleBubble.Text: They dance all night.", s[1]);
			Assert.DoesNotContain("moment", s[2]);
			Assert.Contains("Bubble.Text: Let's go home.", s[2]);
			Assert.Null(play.Pref("AnimatedMomentActive"));
		}
	}

	[Fact]
	public void ANewBackgroundHoldsTheLineUntilItHasPlayedAndTheSameOneDoesNot()
	{
		using (Play play = At(10, 0, "street"))
		{
			// The first line stays on the street already shown, so it is not held. The change to
			// home on the next line plays first: after the tap, screen 2 still shows the street
			// with no bubble, and only after the wait is home shown with its line and saved as
			// CurrentBG.
			string[] s = play.Run("chapter 2|tap 0.5|wait 2");
			Assert.Contains("Backdrop <street>", s[1]);
			Assert.Contains("Bubble.Text: We are still on my street.", s[1]);
			Assert.Contains("Backdrop <street>", s[2]);
			Assert.DoesNotContain("Bubble", s[2]);
			Assert.Contains("Backdrop <home>", s[3]);
			Assert.Contains("Bubble.Text: Home at last.", s[3]);
			Assert.Equal("home", play.Pref("CurrentBG"));
		}
	}

	[Fact]
	public void ActionsRunInPriorityOrderEachWaitingForTheBlockingOnesBefore()
	{
		using (Play play = At(10, 1, "home"))
		{
			// ChangeBg_street#ChangePlayerName, then HideName#ChangeBg_park#MemoryStart.
			string[] s = play.Run("chapter 2|tap 0.5|wait 2|type InputField Kim|click ButtonOK|tap 0.5|wait 3");
			Assert.Contains("Bubble.Text: Home at last.", s[1]);
			Assert.Contains("Backdrop <home>", s[2]);
			Assert.DoesNotContain("PopUpEnterCharacterName", s[2]);
			Assert.Contains("Backdrop <street>", s[3]);
			Assert.Contains("PopUpEnterCharacterName.Title: What is your name?", s[3]);
			Assert.DoesNotContain("Bubble", s[3]);
			Assert.DoesNotContain("PopUpEnterCharacterName", s[5]);
			Assert.Contains("Bubble.Text: Your name goes on the door, Kim.", s[5]);
			Assert.Contains("(greyscale)", s[6]);
			Assert.Contains("Backdrop <street>", s[6]);
			Assert.DoesNotContain("Bubble", s[6]);
			Assert.Contains("Backdrop <park>", s[7]);
			Assert.Contains("Bubble.Name: ???????\n", s[7]);
			Assert.Contains("Bubble.Text: Hey, you dropped your bag!", s[7]);
		}
	}

	[Fact]
	public void QueuedActionsRunWithTheirOwnValues()
	{
		// MemoryActive 1 starts the run inside a memory, so MemoryEnd has one to end, and with the
		// park already current the background change holds nothing back.
		using (Play play = At(10, 4, "park", "MemoryActive\t1"))
		{
			// MemoryEnd#ChangeBg_park#PlaySound_bell#ParticlePlayFront_hearts on the park already shown.
			string[] s = play.Run("chapter 2");
			Assert.Contains("played sound bell\nplayed particles ParticlesFront/hearts", s[1]);
			Assert.DoesNotContain("(greyscale)", s[1]);
			Assert.Contains("Backdrop <park>", s[1]);
			Assert.Contains("Bubble.Text: That is how we met, in the park.", s[1]);
		}
	}

	[Fact]
	public void ConditionsSetHereOrInEarlierChaptersShowTheirItemsUntilCleared()
	{
		using (Play play = At(11, 0, "park", "Conditions_Chapter1\tcoffee"))
		{
			// The coffee condition from chapter 1 shows its item. The lines with always late and
			// Coffee again never show. At the end both chapters' conditions are removed and late
			// is recorded as cleared.
			string[] s = play.Run("chapter 2|||");
			Assert.Contains("Bubble.Text: You were late, Ben.", s[1]);
			Assert.Contains("Bubble.Text: Sorry about that.", s[2]);
			Assert.Contains("Bubble.Text: Coffee tomorrow, Sam?", s[3]);
			Assert.Contains("MiddleBubble.Text: The end of the second day.", s[4]);
			Assert.DoesNotContain(s, screen => screen.Contains("always late") || screen.Contains("Coffee again"));
			Assert.Null(play.Pref("Conditions_Chapter1"));
			Assert.Null(play.Pref("Conditions_Chapter2"));
			Assert.Equal("late", play.Pref("ClearedConditions"));
		}
	}

	[Fact]
	public void AConditionClearedInAnEarlierRunStaysClearedWhenAnotherIsSet()
	{
		// brave was set in chapter 1 and already cleared; setting wise must not bring it back, so
		// the brave item B1 is skipped and screen 2 is E1.
		using (Play play = new Play("LastUnlockedChapter\t2", "Conditions_Chapter1\tbrave", "ClearedConditions\tbrave"))
		{
			play.WriteChapter(2, "<storyItem type='StoryLine'><line actor='Anna' emotion='happy' action='SetCondition_wise'>W1 Wise words.</line></storyItem>"
				+ "<storyItem type='StoryLine' condition='brave'><line actor='Ben' emotion='happy'>B1 So brave!</line></storyItem><storyItem type='StoryLine'><line actor='Ben' emotion='happy'>E1 The end.</line></storyItem>");
			play.Run("chapter 2");
			Assert.Contains("Bubble.Text: E1 The end.", play.Run("chapter 2|")[2]);
		}
	}
}
