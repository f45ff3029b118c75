/*
 * Watches foot and ground-impact transforms relative to the character's height, and spawns an
 * effect when one lifts past a threshold and then comes back down near the floor. Start builds,
 * for each foot, one instance of every footstep prefab from the shader globals, plus one
 * ground-impact instance. It disables the component if either prefab set is missing, and OnDestroy
 * destroys those instances. A movedUp flag on each tracked transform makes one lift-and-land cycle
 * emit only once.
 */
using UnityEngine;

public class FootstepsFX : MonoBehaviour {

	private const float minGroundHeightThres = .4f;
	private const float groundImpactTolerance = .2f;
	public Transform characterTransform;

	[SerializeField] public FootTransform[] footTransforms;
	[SerializeField] public FootTransform groundImpactTransform;
	
	private float stepHeight;
	private float groundTransformHeight;
	
	private LWGfx groundImpactEffect;
	
	private int randomIdx;
	private float minStepHeight = .061f;
	private float footOnFloorTolerance = .01f;
	
	
	void Awake()
	{
	}

	// Use this for initialization
	void Start () {
	
		// These values replace the field initialisers, so a foot counts as lifted at 0.051 above
		// the character and as landed within 0.05.
		minStepHeight = .051f;
		footOnFloorTolerance = .05f;
		
		if (LWShaderGlobals.singleton.footstepsPrefabs == null || LWShaderGlobals.singleton.footstepsPrefabs.Length == 0) {
			Log.LogWarning("There are no footsteps emitter set in stepshader globals!");
			enabled = false;
		} else {
			for (int i = 0; i < footTransforms.Length; i++) {
				footTransforms[i].emitters = new LWGfx[LWShaderGlobals.singleton.footstepsPrefabs.Length];
				for (int j = 0; j < footTransforms[i].emitters.Length; j++) {
					footTransforms[i].emitters[j] = Instantiate(LWShaderGlobals.singleton.footstepsPrefabs[j]) as LWGfx;
				}
			}
		}
		
		if (LWShaderGlobals.singleton.groundImpactPrefab == null) {
			Log.LogWarning("There is no ground impact emitter set in shader globals!");
			enabled = false;
		} else {
			groundImpactEffect = Instantiate(LWShaderGlobals.singleton.groundImpactPrefab) as LWGfx;
		}
	}
	
	void OnDestroy () {

		if (footTransforms != null) {
			for (int i = 0; i < footTransforms.Length; i++) {
				// Skips feet whose emitters were never built, as happens when no footstep prefabs
				// were set.
				if (footTransforms[i] == null || footTransforms[i].emitters == null) continue;
				for (int j = 0; j < footTransforms[i].emitters.Length; j++) {
					if (footTransforms[i].emitters[j] != null) {
						Destroy(footTransforms[i].emitters[j].gameObject);
					}
				}
			}
		}
		if (groundImpactEffect != null) {
			Destroy(groundImpactEffect.gameObject);
		}

		characterTransform = null;
		footTransforms = null;
		groundImpactTransform = null;
		groundImpactEffect = null;
	} 	
	
	
	// Update is called once per frame
	void Update () {
		
		if (groundImpactTransform.transform != null) {
			groundTransformHeight = Mathf.Abs(groundImpactTransform.transform.position.y - characterTransform.position.y);
			
			// The impact transform must rise at least 0.4 above the character before a return to
			// within 0.2 fires the effect, so hovering between the two heights triggers nothing.
			if (!groundImpactTransform.movedUp && groundTransformHeight >= minGroundHeightThres) {
				groundImpactTransform.movedUp = true;
			} else if( groundImpactTransform.movedUp && groundTransformHeight <= groundImpactTolerance) {
			
				groundImpactTransform.movedUp = false;
				
				Vector3 posWithFloorLevel = groundImpactTransform.transform.position;
				posWithFloorLevel.y = characterTransform.position.y;
				// The effect is placed under the impact transform but at the character's height,
				// which puts it on the floor.
				groundImpactEffect.transform.position = posWithFloorLevel;
				
				groundImpactEffect.Execute();
			}
		}
		
		for (int i = 0; i < footTransforms.Length; i++) {

			stepHeight = Mathf.Abs(footTransforms[i].transform.position.y - characterTransform.position.y);
			
			// For example, a foot 0.06 above the character is marked lifted. It emits once it
			// drops to 0.05 or less, and not again until it rises to 0.051 or more.
			if (!footTransforms[i].movedUp && stepHeight >= minStepHeight) {
				
				footTransforms[i].movedUp = true;
			
			} else if( footTransforms[i].movedUp && stepHeight <= footOnFloorTolerance) {
					
				footTransforms[i].Emit(characterTransform.position.y);

				footTransforms[i].movedUp = false;
			}
		}

	}
	
}

[System.Serializable]
public class FootTransform {
	
	public Transform transform;

	[HideInInspector]public bool movedUp = false;
	[HideInInspector]public LWGfx[] emitters;
	
	public void Emit(float floorLevel) {
	
		Vector3 posWithFloorLevel = transform.position;
		posWithFloorLevel.y = floorLevel;
		
		// The integer Random.Range excludes its upper bound, so the index is always a valid
		// emitter. The chosen emitter is moved to the foot at floor level and then executed.
		int rand = Random.Range(0, emitters.Length);
		emitters[rand].StopAll();
		
		emitters[rand].transform.position = posWithFloorLevel;
		emitters[rand].Execute();
	}
}
