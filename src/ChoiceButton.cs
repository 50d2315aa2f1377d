using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// An answer button: picks its response once, and shows its price if it has one.
/// </summary>
public class ChoiceButton : MonoBehaviour {

	public int responseID;

	void Awake()
	{
		GetComponent<Button>().onClick.AddListener(OnClick);
	}

	public void SetPrice(string price)
	{
		Transform priceText = transform.Find("Price");
		priceText.GetComponent<TextMeshProUGUI>().text = price;
		priceText.gameObject.SetActive(!price.Equals(string.Empty));
	}

	void OnClick()
	{
		if(StoryManager.cannotClickAgainOnResponse)
			return;

		StoryManager.cannotClickAgainOnResponse = true;
		StoryManager.responseSelected = true;
		GetComponent<Button>().interactable = false;
		StoryManager.Instance.HandleResponse(responseID);
	}
}
