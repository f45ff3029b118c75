using UnityEngine;

public interface LockpickingInputInterface
{
	void OnDragStart(int id, Vector2 position);
	void OnDragContinue(int id, Vector2 position);
	void OnDragEnd(int id, Vector2 position);
}
