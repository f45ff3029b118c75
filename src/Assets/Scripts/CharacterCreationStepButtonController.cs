using UnityEngine;

public class CharacterCreationStepButtonController : GenericButtonController 
{
	private bool isPlayed;

	public bool IsPlayed
	{
		get { return isPlayed; }
		set { isPlayed = value; }
	}

	void Awake()
	{
		UIEventListener uiEventListener = UIEventListener.Get(gameObject);
		uiEventListener.onClick = OnClicked;
	}

	protected override void OnClicked(GameObject sender)
	{
		// Update internal state, the animation name to play at next button hover is changed accordingly
		isPlayed = true;
	}
}
