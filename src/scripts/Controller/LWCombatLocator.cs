/*
 * Sets up a combat scene on Awake. It instantiates the combat, combat GUI and combat audio
 * prefabs, places each one under this object with an identity local transform, registers the sound
 * banks with AudioManager, and publishes the intro/outro descriptor as a static that OnDestroy
 * clears. UserFilter is a serializable snapshot of every AudioReverbFilter setting: it can be read
 * from a live filter, cloned from another UserFilter, or written back to a filter.
 */
using UnityEngine;

public class LWCombatLocator : MonoBehaviour
{	
	/// <summary>
	/// Serializable so that it can sit in the hidden serialized userFilter field.
	/// </summary>
	[System.Serializable]
	public class UserFilter
	{
		public float decayHFRatio;
		public float decayTime;
		public float density;
		public float diffusion;
		public float dryLevel;
		public float hfReference;
		public float lFReference;
		public float reflectionsDelay;
		public float reflectionsLevel;
		public float reverbDelay;
		public float reverbLevel;
		public float room;
		public float roomHF;
		public float roomLF;
		public float roomRolloff;

        /// <summary>
        /// Sets only eight fields; the other seven, such as dryLevel and room, stay at zero.
        /// </summary>
        public UserFilter()
        {
			decayTime = 1;
			decayHFRatio = 0.5f;
			reflectionsLevel = -10000;
			reverbDelay = 0.4f;
			hfReference = 5000;
			lFReference = 250;
			diffusion = 100;
			density = 100;	      
	    }

	  /// <summary>
	  /// A field-by-field copy; a new setting must be added here, in the filter constructor and in
	  /// CopyTo, or it will silently be dropped.
	  /// </summary>
	  public UserFilter(UserFilter filter)
        {
	          this.decayHFRatio = filter.decayHFRatio;
              this.decayTime = filter.decayTime;
              this.density = filter.density;
              this.diffusion = filter.diffusion;
              this.dryLevel = filter.dryLevel;
              this.hfReference = filter.hfReference;
              this.lFReference = filter.lFReference;
              this.reflectionsDelay = filter.reflectionsDelay;
              this.reflectionsLevel = filter.reflectionsLevel;
              this.reverbDelay = filter.reverbDelay;
              this.reverbLevel = filter.reverbLevel;
              this.room = filter.room;
              this.roomHF = filter.roomHF;
              this.roomLF = filter.roomLF;
              this.roomRolloff = filter.roomRolloff;
	    }


	  /// <summary>
	  /// Takes a snapshot of a live filter's current values.
	  /// </summary>
	  public UserFilter(AudioReverbFilter filter)
	      {
	          this.decayHFRatio = filter.decayHFRatio;
              this.decayTime = filter.decayTime;
              this.density = filter.density;
              this.diffusion = filter.diffusion;
              this.dryLevel = filter.dryLevel;
              this.hfReference = filter.hfReference;
              this.lFReference = filter.lFReference;
              this.reflectionsDelay = filter.reflectionsDelay;
              this.reflectionsLevel = filter.reflectionsLevel;
              this.reverbDelay = filter.reverbDelay;
              this.reverbLevel = filter.reverbLevel;
              this.room = filter.room;
              this.roomHF = filter.roomHF;
              this.roomLF = filter.roomLF;
              this.roomRolloff = filter.roomRolloff;

	      }


	  /// <summary>
	  /// Overwrites all fifteen properties on the target filter, including those left at zero.
	  /// </summary>
	  public void CopyTo(AudioReverbFilter filter)
	      {
	          filter.decayHFRatio=this.decayHFRatio;
              filter.decayTime=this.decayTime;
              filter.density=this.density;
              filter.diffusion=this.diffusion;
              filter.dryLevel=this.dryLevel;
              filter.hfReference=this.hfReference;
              filter.lFReference=this.lFReference;
              filter.reflectionsDelay=this.reflectionsDelay;
              filter.reflectionsLevel=this.reflectionsLevel;
              filter.reverbDelay=this.reverbDelay;
              filter.reverbLevel=this.reverbLevel;
              filter.room=this.room;
              filter.roomHF=this.roomHF;
              filter.roomLF=this.roomLF;
              filter.roomRolloff=this.roomRolloff;
	      }
	}


	public GameObject combatPrefab;
	public GameObject combatGuiPrefab;
	public GameObject combatAudioPrefab;
	public SoundBankDesc[] soundBankDesc;
	public IntroOutroDescriptor introOutroDescriptor;

	[HideInInspector]
	public AudioReverbPreset efxPreset;

    public GameObject combatCameras; 
	public Vector3 environmentCameraTranslation = new Vector3 (0f,1.4f,0f);
	public Vector3 environmentCameraRotation = Vector3.zero;
	
	[HideInInspector]
    public UserFilter userFilter;
	
	/// <summary>
	/// Assigning parent keeps the child's world placement, so the local values are reset afterwards
	/// to put the child exactly on the parent's origin, rotation and scale.
	/// </summary>
	private void ParentIdentity( Transform child, Transform parent )
	{
		child.parent = parent;
		child.localPosition = Vector3.zero;
		child.localRotation = Quaternion.identity;
		child.localScale	= Vector3.one;
	}
	
	#region Unity Methods
	private void Awake ()
	{
		AwakeCombatMode();
	}

	private void OnDestroy()
	{
		IntroOutroDescriptor.instance = null;
	}
	#endregion
	
	#region Combat Surprise
	private void AwakeCombatMode()
	{
		// Instantiate returns a plain Object, so each result is cast to GameObject before its
		// transform is taken.
		Transform combat= ((GameObject)Instantiate( this.combatPrefab )).transform;
		Transform combatGui = ((GameObject)Instantiate( this.combatGuiPrefab )).transform;
		Transform combatAudio = ((GameObject)Instantiate( this.combatAudioPrefab )).transform;
		
		ParentIdentity( combat, transform );
		ParentIdentity( combatGui, transform );
		ParentIdentity( combatAudio, transform );
		// Needs AudioManager.instance to exist already when this Awake runs.
		AudioManager.instance.InitSoundBank(soundBankDesc);

		// Published statically for other code, and cleared in OnDestroy so no stale descriptor
		// outlives this object.
		IntroOutroDescriptor.instance = introOutroDescriptor;
	}
	#endregion
	
}
