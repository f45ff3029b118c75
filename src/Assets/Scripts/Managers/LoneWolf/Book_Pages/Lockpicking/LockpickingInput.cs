using UnityEngine;

public interface LockpickingInputInterface
{
	void OnDragStart(int id, Vector2 position);
	void OnDragContinue(int id, Vector2 position);
	void OnDragEnd(int id, Vector2 position);
}

/// <summary>
/// Hands the player's touches to the LockpickingInputInterface on the same object, each by its finger id.
/// </summary>
public class LockpickingInput : MonoBehaviour
{
	private LockpickingInputInterface receiver;

	void Awake()
	{
		receiver = GetComponent(typeof(LockpickingInputInterface)) as LockpickingInputInterface;
	}

	void Update()
	{
		foreach (Touch touch in Input.touches)
		{
			switch (touch.phase)
			{
			case TouchPhase.Began:
				receiver.OnDragStart(touch.fingerId, touch.position);
				break;
			case TouchPhase.Moved:
			case TouchPhase.Stationary:
				receiver.OnDragContinue(touch.fingerId, touch.position);
				break;
			default:
				receiver.OnDragEnd(touch.fingerId, touch.position);
				break;
			}
		}
	}
}
