/*
 * Wraps an Animator's IsOpen parameter and stretches its RectTransform to fill its anchor area on
 * Awake.
 */
using UnityEngine;

public class Menu : MonoBehaviour
{
    private Animator _animtor;

    public bool IsOpen
    {
        get { return _animtor.GetBool("IsOpen"); }
        set { _animtor.SetBool("IsOpen", value); }
    }

	public void Awake()
	{
		_animtor = GetComponent<Animator>();

		GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
		GetComponent<RectTransform>().offsetMax = new Vector2(0, 0);
	}

	public void ResetObject()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// GameObject.Find returns only active objects, so a missing or already hidden one is silently
	/// skipped.
	/// </summary>
	public void DisableObject(string gameObjectName)
	{
		GameObject nameObject = GameObject.Find(gameObjectName);
		if(nameObject != null)
		{
			if(nameObject.activeSelf)
				nameObject.SetActive(false);
		}


	}
}
