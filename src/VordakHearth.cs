/*
 * Shows the object at the enemy's body playing the given clip; Hide stops it and hides it.
 */
using UnityEngine;

public class VordakHearth : MonoBehaviour
{
	public void PlayAnimation(string animationName, LWEnemy enemy)
	{
		transform.position = enemy.bodyTransform.position;
		gameObject.SetActive(true);
		animation.Play(animationName);
	}

	public void Hide()
	{
		animation.Stop();
		gameObject.SetActive(false);
	}
}
