using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

/// <summary>Runs the Player as a user does: its commands piped in, the screens it prints read back.</summary>
public class Play : IDisposable
{
	public readonly string DataPath = Path.Combine(Path.GetTempPath(), "story-test-" + Guid.NewGuid().ToString("N"));

	/// <summary>A Resources folder to use instead of the one beside the Player, when set.</summary>
	public string ResourcesPath;

	public Play(params string[] prefs)
	{
		Directory.CreateDirectory(DataPath);
		if (prefs.Length > 0)
			File.WriteAllLines(Path.Combine(DataPath, "PlayerPrefs.txt"), prefs);
	}

	/// <summary>The screens printed, one a command, after the one printed at start.</summary>
	public string[] Run(string commands, params string[] args)
	{
		ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
		start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
		foreach (string arg in args)
			start.ArgumentList.Add(arg);
		start.Environment["PERSISTENT_DATA_PATH"] = DataPath;
		if (ResourcesPath != null)
			start.Environment["RESOURCES_PATH"] = ResourcesPath;
		using (Process player = Process.Start(start))
		{
			player.StandardInput.Write(commands.Replace("|", "\n") + "\n");
			player.StandardInput.Close();
			string output = player.StandardOutput.ReadToEnd();
			player.WaitForExit();
			if (player.ExitCode != 0)
				throw new Exception("Player failed:\n" + output);
			return output.Split("--- ").Skip(1).ToArray();
		}
	}

	/// <summary>A copy of the Player's Resources folder in the test's data folder, to change for one run.</summary>
	public string CopyResources()
	{
		ResourcesPath = Path.Combine(DataPath, "Resources");
		string from = Path.Combine(AppContext.BaseDirectory, "Resources");
		foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
		{
			string to = Path.Combine(ResourcesPath, Path.GetRelativePath(from, file));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(file, to);
		}
		return ResourcesPath;
	}

	/// <summary>Chapter n, in a copy of the Resources folder, told in these story items by Me, Anna, Ben and the narrator.</summary>
	public void WriteChapter(int chapter, string items)
	{
		File.WriteAllText(Path.Combine(ResourcesPath ?? CopyResources(), "Chapter0" + chapter + "_en.xml"), "<xml><characters_en>Me,Anna,Ben,Narator</characters_en><characters_Translation>Me,Anna,Ben,Narrator</characters_Translation>" + items + "</xml>");
	}

	/// <summary>A Play whose chapter is a single line, so one tap ends it.</summary>
	public static Play OneLineChapter(int chapter, params string[] prefs)
	{
		Play play = new Play(prefs);
		play.WriteChapter(chapter, "<storyItem type='Narator'><line actor='Narator' emotion='neutral'>The end.</line></storyItem>");
		return play;
	}

	/// <summary>The screens of a chapter 1 told in these story items, played with these commands.</summary>
	public static string[] Chapter1(string items, string commands)
	{
		using (Play play = new Play())
		{
			play.WriteChapter(1, items);
			return play.Run(commands);
		}
	}

	public string Pref(string key)
	{
		string line = File.ReadAllLines(Path.Combine(DataPath, "PlayerPrefs.txt")).FirstOrDefault(l => l.StartsWith(key + "\t"));
		return line == null ? null : line.Substring(key.Length + 1);
	}

	public void Dispose()
	{
		Directory.Delete(DataPath, true);
	}
}
