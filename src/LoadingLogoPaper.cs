/*
 * While SetAnimation(true) is in effect, spins the two ring transforms in opposite directions
 * about their local z axis at 45 degrees per second of unpaused time.
 */
using UnityEngine;

public class LoadingLogoPaper : MonoBehaviour
{
	private const float RING_SPEED = 45.0f;
	
	public Transform ringBig;
	public Transform ringSmall;
	
	private bool isAnimating;

	public void SetAnimation(bool flag)
	{
		isAnimating = flag;
	}
	
	void Update()
	{
		if(isAnimating)
		{
			Vector3 rotate = Vector3.zero;
			rotate.z += RING_SPEED * TimeManager.Instance.GetUnpausedDeltaTime();
			ringBig.Rotate(rotate, Space.Self);
			
			rotate = Vector3.zero;
			rotate.z -= RING_SPEED * TimeManager.Instance.GetUnpausedDeltaTime();
			ringSmall.Rotate(rotate, Space.Self);
		}
	}
}
