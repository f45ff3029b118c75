using UnityEngine;

using System;

/// <summary>
/// A full-page image stored by the name of its root object, which is later used as the prefab name.
/// </summary>
[Serializable]
[DoNotSerializePublic] // Using superclass logic
public class FullPageImageDescriptor : ContentDescriptor
{
 	#region Fields
    /// <summary>
    /// Name of prefab used to rebuild this content on the game.
    /// </summary>
    [SerializeThis]
    private string prefabName;
    #endregion
    #region Properties
    /// <summary>
    /// Gets or sets the prefab name.
    /// </summary>
    public string PrefabName
    {
        get { return prefabName; }
        set { prefabName = value; }
    }
    #endregion
    #region At_initialize
    public FullPageImageDescriptor() : base()
    {
        this.prefabName = String.Empty;
    }
    #endregion
    #region Main methods
	public override void Initialize(Transform root)
    {
        this.BaseInitialize(root);
        
        // Copied verbatim from root.name, so an instantiated object still carrying Unity's
        // "(Clone)" suffix stores that suffix too.
        this.prefabName = root.name;
    }
    #endregion
}
