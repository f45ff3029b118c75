/*
 * Describes how a QTE is presented: handler, duration, screen position and prefab names, each
 * inheritable from a parent descriptor. A getter reads the parent's property when a parent exists
 * and its ovr flag is false, walking up the chain. Unlike LWQTEData, a descriptor without a parent
 * returns its own field, so nothing throws.
 */
using UnityEngine;

public class LWQTEDescriptor : ScriptableObject
{
	public LWQTEDescriptor parent; // reference
    
    /// <summary>
    /// The setter always writes the local field, which is used only when ovrHandler is set or
    /// parent is null.
    /// </summary>
    public bool ovrHandler;	[SerializeField]	protected string handler = "OnAttackQTEResult";
	public string Handler
	{
		get { return parent != null && !ovrHandler ? (parent.Handler) : handler; }
		set { handler = value; }
	}
		
	public bool ovrSeconds;	[SerializeField]	protected float seconds;
	public float Seconds
	{
		get { return parent != null && !ovrSeconds ? (parent.Seconds) : seconds; }
		set { seconds = value; }
	}
	
	public bool ovrScreenPosition;	 [SerializeField]	 protected Vector2 screenPosition;
	public Vector2 ScreenPosition
	{
		get { return parent != null && !ovrScreenPosition ? (parent.ScreenPosition) : screenPosition; }
		set { screenPosition = value; }
	}
	
	public bool ovrPrefab;			[SerializeField]		protected string prefab;
	public string Prefab
	{
		get { return parent != null && !ovrPrefab ? (parent.Prefab) : prefab; }
		set { prefab = value; }
	}
	
	public bool ovrKeyboardPrefab; 	[SerializeField]		protected string keyboardPrefab;
	public string KeyboardPrefab
	{
		get { return parent != null && !ovrKeyboardPrefab ? (parent.KeyboardPrefab) : keyboardPrefab; }
		set { keyboardPrefab = value;  }
	}
}
