/// <summary>
/// Texts of the interface in the selected language (English).
/// </summary>
public static class LanguageManager {

	public static string selectedLanguage = "en";

	public static string exitChapter = "Exit chapter";
	public static string areYouSureReturnToChapterSelection = "Are you sure you want to return to chapter selection?";
	public static string yes = "Yes";
	public static string no = "No";
	public static string tapToContinue = "Tap to continue";
}
