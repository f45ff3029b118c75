/*
 * Draws the precision swipe QTE by scaling the ring, moving and turning the arrow, and spawning
 * the result feedback.
 */
using UnityEngine;

/// <summary>
/// The precision and swipe QTE's look: the ring closing, the arrow dragged along its direction, and the result feedback.
/// </summary>
public class LWPrecisionSwipeQTECombatGraphics : LWPrecisionSwipeQTEGraphics
{
	public Transform ring;
	public Transform arrow;

	public GameObject resultFeedbackPrefab;
	public Transform resultFeedbackSpawnPoint;

	public override void SetPrecisionScaleAmount(float scaleAmount)
	{
		// A scaleAmount of 0 gives unit size and 0.5 gives 1.5 on x and y; z stays 1.
		ring.localScale = new Vector3(1f + scaleAmount, 1f + scaleAmount, 1f);
	}

	public override void UpdateDragTargetPosition(Vector3 localPosition)
	{
		arrow.localPosition = localPosition;
	}

	public override void setArrowDirection(Vector3 direction)
	{
		arrow.localPosition = Vector3.zero;
		// Atan2(-x, y) is the angle from local up about the z axis, turning up toward the
		// direction: (0,1) gives 0 degrees, (1,0) gives -90 and (-1,0) gives 90.
		arrow.localRotation = Quaternion.AngleAxis(Mathf.Atan2(-direction.x, direction.y) * Mathf.Rad2Deg, Vector3.forward);
	}

	public override void PlayFailAnimation()
	{
		LWPrecisionQTECombatGraphics.SpawnFeedback(resultFeedbackPrefab, resultFeedbackSpawnPoint).PlayFailAnimation(null);
	}

	public override void PlaySuccessAnimation()
	{
		LWPrecisionQTECombatGraphics.SpawnFeedback(resultFeedbackPrefab, resultFeedbackSpawnPoint).PlaySuccessAnimation(null);
	}
}
