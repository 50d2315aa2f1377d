using UnityEngine;

/// <summary>
/// Opens and closes the chapter canvas's popups (children of "PopUps").
/// </summary>
public class MenuManager : MonoBehaviour {

	public GameObject currentPopUpMenu;

	public void ShowPopUpMenu(string popUpName)
	{
		GameObject popUp = transform.Find("PopUps/" + popUpName).gameObject;
		popUp.SetActive(true);
		popUp.GetComponent<Menu>().IsOpen = true;
		currentPopUpMenu = popUp;
	}

	public void ClosePopUpMenu(string popUpName)
	{
		Menu menu = transform.Find("PopUps/" + popUpName).GetComponent<Menu>();
		menu.IsOpen = false;
		menu.ResetObject();
	}
}
