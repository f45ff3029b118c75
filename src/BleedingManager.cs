/*
 * Keeps a ground-bleeding particle system under a fighter's body bone at floor height. Enabling
 * bleeding starts emission and per-frame tracking, and disabling it stops both.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class BleedingManager : MonoBehaviour {	
	public ParticleSystem particleSystemPrefab;

	Transform characterTransform = null;
	Transform parentBone;
	
	Vector3 pos;

	// Use this for initialization
	void Awake ()
	{

		this.characterTransform = transform;	
		this.parentBone = this.transform.GetComponent<LWFighter>().bodyTransform;
		// The prefab field is overwritten with its spawned instance, so every later call acts on
		// that copy. Awake ends with bleeding off and Update disabled.
		particleSystemPrefab = (ParticleSystem)(ParticleSystem.Instantiate(particleSystemPrefab));
		particleSystemPrefab.transform.position = characterTransform.position;
		DisableGroundBleeding();
	}

	void Ondestroy()
	{
		particleSystemPrefab = null;
		characterTransform = null;
		parentBone = null;
	}
	
	public void EnableGroundBleeding()
	{	
		particleSystemPrefab.enableEmission = true;
		particleSystemPrefab.Play();
		enabled = true;

	}
	
	public void DisableGroundBleeding()
	{
		particleSystemPrefab.enableEmission = false;
		particleSystemPrefab.Stop();
		enabled = false;

	}

	
	
	
	
	// Update is called once per frame
	void Update ()
	{
		pos = parentBone.position;
		// Takes the body bone's horizontal position but the character's own height, so the
		// particles appear on the ground right under the body.
		pos.y = characterTransform.position.y;

		particleSystemPrefab.transform.position = pos;
		
	}
}
