/*
 * Flashes lightning in the scene. After a random wait between minInterval and maxInterval seconds,
 * Update strikes one random bolt and shows it with the flash light for flashTime seconds, then
 * hides both. The last instance to wake is held statically, so Pause, Resume and Flash work
 * without a reference, and Flash strikes the named bolts even while paused.
 */
using UnityEngine;
using System.Collections;

public class LightningFX : MonoBehaviour {

	private static LightningFX instance;

	public LightningBoltFX[] bolts;
	public Light flashLight;
	public float minInterval = 4f;
	public float maxInterval = 12f;
	public float flashTime = 0.15f;
	public float flashIntensity = 2f;

	private bool paused;
	private float timer;

	void Awake() {
		// A later Awake replaces the instance. OnDestroy only clears it if it is still this one,
		// so destroying an older object leaves a newer one reachable.
		instance = this;
		foreach (LightningBoltFX bolt in bolts) {
			bolt.gameObject.SetActive(false);
		}
		if (flashLight != null) {
			flashLight.enabled = false;
		}
		timer = Random.Range(minInterval, maxInterval);
	}

	void OnDestroy() {
		if (instance == this) {
			instance = null;
		}
	}

	void Update() {
		if (paused || bolts.Length == 0) {
			return;
		}
		timer -= Time.deltaTime;
		if (timer <= 0f) {
			timer = Random.Range(minInterval, maxInterval);
			StartCoroutine(Strike(bolts[Random.Range(0, bolts.Length)], false));
		}
	}

	IEnumerator Strike(LightningBoltFX bolt, bool scripted) {
		bolt.Generate(scripted);
		bolt.gameObject.SetActive(true);
		if (flashLight != null) {
			flashLight.enabled = true;
			flashLight.intensity = flashIntensity;
		}
		yield return new WaitForSeconds(flashTime);
		bolt.gameObject.SetActive(false);
		if (flashLight != null) {
			flashLight.enabled = false;
		}
	}

	public static void Pause() {
		if (instance != null) {
			instance.paused = true;
		}
	}

	public static void Resume() {
		if (instance != null) {
			instance.paused = false;
		}
	}

	public static void Flash(string name) {
		if (instance != null) {
			foreach (LightningBoltFX bolt in instance.bolts) {
				if (bolt.name == name) {
					instance.StartCoroutine(instance.Strike(bolt, true));
				}
			}
		}
	}
}
