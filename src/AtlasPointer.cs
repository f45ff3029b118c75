using UnityEngine;

///
/// Resource pointing to an NGUI atlas, loaded by name for item and technique icons
///
public class AtlasPointer : ScriptableObject {
	/// <summary>
	/// The atlas this resource hands out; it is set on the asset.
	/// </summary>
	public UIAtlas atlas;
}
