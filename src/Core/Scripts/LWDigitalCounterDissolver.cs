/*
 * Hides this object, which also carries the DigitalCounter, once `seconds` of time from
 * TimeManager's unscaled delta have built up since it was last enabled.
 */
using UnityEngine;

public class LWDigitalCounterDissolver : MonoBehaviour
{
	private DigitalCounter digitalCounter;
	public float seconds;
	private float timer;
	private float delay;
	private void Awake()
	{
		this.timer = 0f;
		this.digitalCounter = base.GetComponent<DigitalCounter>();
	}
	private void Update()
	{
		this.timer += TimeManager.Instance.GetUnscaledDeltaTime();
		if (this.timer >= this.seconds)
		{
			// Deactivating this object also stops this Update.
			this.digitalCounter.gameObject.SetActive(false);
			this.timer = 0f;
		}
	}
	private void OnEnable()
	{
		// Restarts the countdown so each re-enable gets the full `seconds`.
		this.timer = 0f;
	}
}
