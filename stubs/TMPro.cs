// Stand-in for TextMesh Pro: text fields only, nothing is drawn.
using UnityEngine;

namespace TMPro
{
	public class TextMeshProUGUI : Behaviour
	{
		public string text { get; set; } = string.Empty;
	}

	public class TMP_InputField : Behaviour
	{
		public string text { get; set; } = string.Empty;
	}
}
