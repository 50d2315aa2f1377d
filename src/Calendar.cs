using UnityEngine;
using TMPro;

/// <summary>
/// The narrator's calendar page: shows a random date and plays its animation.
/// </summary>
public class Calendar : MonoBehaviour {

	// Set while the calendar shows; StoryManager lowers it.
	public static bool animating;
	public TextMeshProUGUI dayText;
	public TextMeshProUGUI monthText;

	private static string[] months = { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };

	public void RandomizeCalendar()
	{
		dayText.text = Random.Range(1, 29).ToString();
		monthText.text = months[Random.Range(0, months.Length)];

		Animator animator = GetComponent<Animator>();
		if(animator != null)
			animator.Play("Calendar", 0, 0);
	}
}
