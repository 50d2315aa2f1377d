/*
 * Checks the main scene's chapter list and what surrounds it: native ad tiles and their
 * placeholder, the house ad, the loading spinner, the settings popup, chapter unlocks, timed
 * unlock waits and bundle prefetch. Most tests run a Play and read its Player.log through Log.
 * Tests that need other settings first edit the Play's copy of GlobalSettings.xml through
 * Settings. One test instead drives Player and Screen inside this process and restores the
 * process-wide state it changes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

public class MainSceneTests
{
	/// <summary>
	/// This is the object name of the native ad tile, which visible and invisible steps target.
	/// </summary>
	const string Tile = "NativeAdTile(Clone)";

	static string Log(Play play)
	{
		return File.ReadAllText(Path.Combine(play.DataPath, "Player.log"));
	}

	static double Seconds(string screen)
	{
		// Takes the number between the first '(' and " s)", so a screen containing "(3.25 s)"
		// yields 3.25; the invariant culture keeps '.' as the decimal mark.
		return double.Parse(screen.Substring(screen.IndexOf('(') + 1, screen.IndexOf(" s)") - screen.IndexOf('(') - 1), CultureInfo.InvariantCulture);
	}

	/// <summary>Edits the Play's own GlobalSettings.xml, each text given replaced by the one after it.</summary>
	static void Settings(Play play, params string[] replacements)
	{
		// Reuses the copy already set in ResourcesPath and makes one otherwise, so repeated calls
		// edit the same file.
		string settings = Path.Combine(play.ResourcesPath ?? play.CopyResources(), "GlobalSettings.xml");
		string text = File.ReadAllText(settings);
		// Replacements come in pairs and apply in order, each one replacing every occurrence; an
		// odd trailing entry throws at i + 1.
		for (int i = 0; i < replacements.Length; i += 2)
			text = text.Replace(replacements[i], replacements[i + 1]);
		File.WriteAllText(settings, text);
	}

	[Fact]
	public void OneTileFollowsTheLastCompletedChapterWithinTheListOrEachTileTakesItsPosition()
	{
		using (Play first = new Play(), late = new Play("LastCompletedChapter\t5"), two = new Play())
		{
			// With nothing completed, the tile sits right after chapter 1.
			Assert.Contains("[Chapter1] Chapter 1\nPlaceholder.Label: Sponsored\n[Chapter2]", first.Run("quit")[0]);

			Settings(late, "<enableComingSoonChapter>false", "<enableComingSoonChapter>true");
			// Clamped: after the last chapter, however many the list has, above coming-soon and the footer.
			Assert.Contains(" (locked)\nPlaceholder.Label: Sponsored\nComingSoon: Coming soon\nFooter", late.Run("quit")[0]);

			// Positions 1 and 3 put tiles in those list slots, after the settings button and after
			// chapter 1.
			string s = two.Run("quit", "--ad-positions", "1,3")[0];
			Assert.Contains("[SettingsButton] Settings\nPlaceholder.Label: Sponsored\n[Chapter1] Chapter 1\nPlaceholder.Label: Sponsored\n[Chapter2]", s);
		}
	}

	[Fact]
	public void NoTileIsMadeWithoutAPlacementOrPositionsAndTheListStillDepartsAfterTheTimeout()
	{
		using (Play noPositions = new Play("LastUnlockedChapter\t2", "MustAnimateChapterUnlock\t1"), noPlacement = new Play())
		{
			// An empty position list makes no tile and writes the log line, while the unlock
			// flagged by MustAnimateChapterUnlock still shows.
			string s = noPositions.Run("quit", "--ad-positions", "")[0];
			Assert.DoesNotContain("Sponsored", s);
			Assert.Contains("[Chapter2] Chapter 2 (Unlock)", s);
			Assert.Contains("NE MOZE NATIVE AD", Log(noPositions));

			// An empty placement name leaves the list without a tile, even with the default
			// positions.
			Settings(noPlacement, "<nativeAdPlacementChapter>chapter_native<", "<nativeAdPlacementChapter><");
			s = noPlacement.Run("quit")[0];
			Assert.DoesNotContain("Sponsored", s);
			Assert.Contains("[Chapter1] Chapter 1\n[Chapter2]", s);
		}
	}

	/// <summary>In process: only a test may set the purchase. The host runs in this process from here on.</summary>
	[Fact]
	public void BoughtRemoveAdsLeavesTheListWithoutTiles()
	{
		// A fresh temp folder keeps this run's data apart from other tests.
		string data = Path.Combine(Path.GetTempPath(), "story-test-" + Guid.NewGuid().ToString("N"));
		string dataBefore = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", data);
		GlobalVariables.removeAdsBought = true;
		try
		{
			Player.Start();
			string s = Screen.Render();
			Assert.Contains("[Chapter1] Chapter 1\n[Chapter2]", s);
			Assert.DoesNotContain("Sponsored", s);
		}
		finally
		{
			// The flag and the variable are process-wide, so both are restored before other tests
			// run in this process.
			GlobalVariables.removeAdsBought = false;
			Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dataBefore);
			Directory.Delete(data, true);
		}
	}

	[Fact]
	public void TheTileShowsAFreshOfferedAdEachTimeItComesIntoViewAndThePlaceholderWhenItLeaves()
	{
		using (Play play = new Play())
		{
			// --offer-ad gives the title and install text of the ad that loads. Each visible step
			// shows a fresh ad and logs one impression, so two visible steps log exactly two.
			string[] s = play.Run("visible " + Tile + "|invisible " + Tile + "|visible " + Tile, "--offer-ad", "Great Game|Install");
			Assert.Contains("AdContent.Title: Great Game\nInstallText: Install\nIcon <icon:Great Game>\nCover <cover:Great Game>\nAdChoices <adchoices:Great Game>", s[1]);
			Assert.DoesNotContain("Sponsored", s[1]);
			Assert.Contains("Placeholder.Label: Sponsored", s[2]);
			Assert.DoesNotContain("Great Game", s[2]);
			Assert.Contains("AdContent.Title: Great Game", s[3]);
			Assert.Equal(2, Log(play).Split('\n').Count(l => l == "Native ad logged impression."));
			// The log gains a line with the tile name each time the tile enters or leaves view.
			Assert.Contains("NJANJA " + Tile + "\n", Log(play));
			Assert.Contains("NEMA NJANJA " + Tile + "\n", Log(play));
		}
	}

	[Fact]
	public void ANoFillShowsTheHouseAdWhenDualAdsAreAllowedElseThePlaceholder()
	{
		using (Play plain = new Play(), dual = new Play())
		{
			string s = plain.Run("visible " + Tile)[1];
			Assert.Contains("Placeholder.Label: Sponsored", s);
			Assert.DoesNotContain("[Button]", s);
			Assert.Contains("Native ad failed to load with error: No fill", Log(plain));

			string resources = dual.CopyResources();
			// Empty image files named by the icon and cover settings give the house ad its two
			// images.
			File.WriteAllText(Path.Combine(resources, "HouseIcon.png"), "");
			File.WriteAllText(Path.Combine(resources, "HouseCover.png"), "");
			Settings(dual, "<allowDualAd>false", "<allowDualAd>true", "<appName><", "<appName>Other Story<", "<URL><", "<URL>https://example.com/other<",
				"<icon><", "<icon>HouseIcon<", "<cover><", "<cover>HouseCover<");
			// Clicking the house button opens the configured URL, and leaving view brings back the
			// placeholder.
			string[] d = dual.Run("visible " + Tile + "|click HouseAd/Button|invisible " + Tile);
			Assert.Contains("[Chapter1] Chapter 1\n[Button]\nIcon <HouseIcon>\nHouseAd.Title: Other Story\nCover <HouseCover>\n[Chapter2]", d[1]);
			Assert.Contains("opened https://example.com/other", d[2]);
			Assert.Contains("Placeholder.Label: Sponsored", d[3]);
			Assert.DoesNotContain("Other Story", d[3]);
		}
	}

	[Fact]
	public void FakeLoadingCoversAPauseOnceArmedAndIsRetimedOrHiddenByItsCaller()
	{
		using (Play play = new Play())
		{
			const string show = "event FakeLoading ActivateFakeLoading true";
			// The steps are: pause with nothing armed, arm with 0.5, pause again, resume, then
			// show and retime to 0.5, show and hide with an empty value, show, and open chapter 1.
			// Gaps are measured from the times the screens carry.
			string[] s = play.Run("pause|event FakeLoading SetShowFakeLoading 0.5|pause|resume|" + show + "|event FakeLoading SetShowFakeLoading 0.5|" + show + "|event FakeLoading SetShowFakeLoading \"\"|" + show + "|chapter 1");
			Assert.DoesNotContain("Spinner", s[1]);
			Assert.Contains("Spinner: Loading... (z -9)", s[3]);
			Assert.DoesNotContain("Spinner", s[4]);
			// The screen after resume comes about a second after the paused one and no longer
			// shows the spinner.
			Assert.InRange(Seconds(s[4]) - Seconds(s[3]), 0.99, 1.1);
			Assert.Contains("Spinner", s[5]);
			Assert.DoesNotContain("Spinner", s[6]);
			Assert.InRange(Seconds(s[6]) - Seconds(s[5]), 0.49, 0.6);
			Assert.Contains("Spinner", s[7]);
			Assert.DoesNotContain("Spinner", s[8]);
			// An empty value hides the spinner within 0.1 s.
			Assert.True(Seconds(s[8]) - Seconds(s[7]) < 0.1);
			Assert.StartsWith("Chapter", s[10]);
			Assert.Contains("Spinner: Loading... (z -9)", s[10]);
			string[] log = Log(play).Split('\n').Where(l => l.StartsWith("AdsManager")).ToArray();
			// Only the first show logs, while each of the three hides does.
			Assert.Equal(new[] { "AdsManager: loading shown", "AdsManager: loading hidden", "AdsManager: loading hidden", "AdsManager: loading hidden" }, log);
		}
	}

	[Fact]
	public void TheIntroOpensTheSplashScreenWhichOpensTheMainScene()
	{
		using (Play play = new Play())
		{
			// Index 0 is already the main scene, reached through the intro and the splash screen.
			Assert.StartsWith("MainScene", play.Run("quit")[0]);
			Assert.DoesNotContain("couldn't be loaded", Log(play));
		}
	}

	[Fact]
	public void APopupOpensStretchedAndClosesAndDisablesAnObjectFoundByName()
	{
		using (Play play = new Play())
		{
			string[] s = play.Run("click SettingsButton|click CloseButton|click SettingsButton|event SettingsPopup DisableObject Nothing|event SettingsPopup DisableObject SettingsButton|event SettingsPopup ResetObject");
			Assert.Contains("SettingsPopup.Title: Settings\n[CloseButton] Close", s[1]);
			Assert.DoesNotContain("off its anchors", s[1]);
			Assert.DoesNotContain("SettingsPopup", s[2]);
			// Comparing everything after the first line shows that disabling a name that matches
			// nothing leaves the screen unchanged.
			Assert.Equal(s[3].Substring(s[3].IndexOf('\n')), s[4].Substring(s[4].IndexOf('\n')));
			Assert.DoesNotContain("[SettingsButton]", s[5]);
			Assert.Contains("SettingsPopup.Title: Settings", s[5]);
			Assert.DoesNotContain("SettingsPopup", s[6]);
		}
	}

	[Fact]
	public void AChapterEndUnlocksTheNextChapterAtOnceAnimatedOnceAndFetchesTheChapterTwoAhead()
	{
		using (Play play = Play.OneLineChapter(1))
		{
			// Reloading the main scene at step 3 shows chapter 2 without "(Unlock)", so the
			// animation plays once. Finishing chapter 1 also copies chapter 3's bundle into the
			// data folder and marks DownloadedChapter3.
			string[] s = play.Run("chapter 1||scene MainScene");
			Assert.Contains("MiddleBubble.Text: The end.", s[1]);
			Assert.Contains("[Chapter2] Chapter 2 (Unlock)", s[2]);
			Assert.Contains("[Chapter2] Chapter 2\n", s[3]);
			Assert.Equal("2", play.Pref("LastUnlockedChapter"));
			Assert.Equal("1", play.Pref("DownloadedChapter3"));
			Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Resources", "Bundles", "chapter03.bundle")), File.ReadAllBytes(Path.Combine(play.DataPath, "chapter03")));
		}
	}

	[Fact]
	public void AWaitFromTheSettingsIsCountedAcrossARestartBeforeTheChapterUnlocks()
	{
		using (Play play = Play.OneLineChapter(2, "LastUnlockedChapter\t2"))
		{
			// The wait at step 3 is too short, so chapter 3 stays locked while its timer is saved
			// in ChapterTimer3, which is removed once the unlock happens.
			string[] s = play.Run("chapter 2||wait 20");
			Assert.Contains("[Chapter3] Chapter 3 (locked)", s[2]);
			Assert.DoesNotContain("(Unlock)", s[2]);
			Assert.InRange(int.Parse(play.Pref("ChapterTimer3")), 30, 45);
			Assert.Equal("2", play.Pref("LastUnlockedChapter"));

			// Restarted, it goes on from the saved seconds: from 60 it would still be locked.
			s = play.Run("wait 40|scene MainScene");
			Assert.Contains("[Chapter3] Chapter 3 (Unlock)", s[2]);
			Assert.Equal("3", play.Pref("LastUnlockedChapter"));
			Assert.Null(play.Pref("ChapterTimer3"));
		}
	}

	[Fact]
	public void TheChapterTwoAheadIsNotFetchedWhenDownloadedOrUnlistedAndAMissingBundleIsNotMarked()
	{
		using (Play downloaded = Play.OneLineChapter(1, "DownloadedChapter3\t1"), unlisted = Play.OneLineChapter(1), missing = Play.OneLineChapter(1))
		{
			// An existing DownloadedChapter3 skips the fetch, so neither a file nor a log entry
			// appears.
			downloaded.Run("chapter 1|");
			Assert.False(File.Exists(Path.Combine(downloaded.DataPath, "chapter03")));
			Assert.DoesNotContain("Chapter download", Log(downloaded));

			Settings(unlisted, "<chapter key=\"chapter03\">chapter03.bundle</chapter>", "");
			unlisted.Run("chapter 1|");
			Assert.Null(unlisted.Pref("DownloadedChapter3"));
			Assert.DoesNotContain("Chapter download", Log(unlisted));

			// A missing bundle folder makes the fetch fail and log; the chapter is then neither
			// marked nor written.
			Settings(missing, "<bundleFolder>Resources/Bundles<", "<bundleFolder>Resources/Missing<");
			missing.Run("chapter 1|");
			Assert.Contains("Chapter download failed: chapter03: Cannot fetch file://", Log(missing));
			Assert.Null(missing.Pref("DownloadedChapter3"));
			Assert.False(File.Exists(Path.Combine(missing.DataPath, "chapter03")));
		}
	}
}
