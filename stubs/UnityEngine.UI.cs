// Stand-in for UnityEngine.UI: fields and flags only, nothing is drawn; a Button is clicked by the host.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Image : Behaviour
	{
		public Sprite sprite { get; set; }
	}

	public class Text : Behaviour
	{
		public string text { get; set; } = string.Empty;
	}

	public class Button : Behaviour
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; private set; } = new ButtonClickedEvent();
		public bool interactable { get; set; } = true;

		internal override void OnCloned()
		{
			ButtonClickedEvent copy = new ButtonClickedEvent();
			copy.listeners.AddRange(onClick.listeners);
			onClick = copy;
		}

		/// <summary>What a tap on the button does: nothing unless it is active, enabled and interactable.</summary>
		public bool Click()
		{
			if (!gameObject.activeInHierarchy || !enabled || !interactable)
				return false;
			onClick.Invoke();
			return true;
		}
	}
}
