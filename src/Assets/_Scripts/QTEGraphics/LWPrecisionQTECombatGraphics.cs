using System;
using UnityEngine;

/// <summary>
/// The precision QTE's look, as LWSwipeQTECombatGraphics gives the swipe QTE's: the ring closing on the button, red when
/// the technique that follows costs health, and the result feedback spawned on success or failure.
/// </summary>
public class LWPrecisionQTECombatGraphics : LWPrecisionQTEGraphics
{
	public Transform ring;
	public UISprite background;

	public GameObject resultFeedbackPrefab;
	public Transform resultFeedbackSpawnPoint;

	public override void Initialize()
	{
		SetScaleAmount(1f);
	}

	public override void SetScaleAmount(float scaleAmount)
	{
		ring.localScale = new Vector3(1f + scaleAmount, 1f + scaleAmount, 1f);
	}

	public override void SetHealthConsuming(bool healthConsumingQte)
	{
		background.color = healthConsumingQte ? Color.red : Color.white;
	}

	public override void ShowButton()
	{
		ring.gameObject.SetActive(true);
	}

	// Once played, the QTE no longer shows nor takes touches until it is enabled again.
	public override void HideButton()
	{
		ring.gameObject.SetActive(false);
		GetComponent<LWGameButton>().Hide();
	}

	public override void PlayFailAnimation(Action endedDelegate = null)
	{
		if (LWApplication.GetInstance().Settings.GetBool("Common/Debug/QTE/AutoWin", false))
		{
			PlaySuccessAnimation(endedDelegate);
			return;
		}
		SpawnFeedback(resultFeedbackPrefab, resultFeedbackSpawnPoint).PlayFailAnimation(endedDelegate);
	}

	public override void PlaySuccessAnimation(Action endedDelegate = null)
	{
		SpawnFeedback(resultFeedbackPrefab, resultFeedbackSpawnPoint).PlaySuccessAnimation(endedDelegate);
	}

	// The feedback of a QTE, beside the QTE at its spawn point.
	public static LWCombatQTEResultFeedback SpawnFeedback(GameObject prefab, Transform spawnPoint)
	{
		GameObject feedback = Instantiate(prefab) as GameObject;
		feedback.transform.parent = spawnPoint.parent.parent;
		feedback.transform.position = spawnPoint.position;
		feedback.transform.localRotation = Quaternion.identity;
		feedback.transform.localScale = Vector3.one;
		return feedback.GetComponent<LWCombatQTEResultFeedback>();
	}
}
