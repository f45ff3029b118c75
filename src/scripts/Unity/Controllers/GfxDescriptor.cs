using System;
using System.Collections.Generic;

/// <summary>
/// A gfx (particle prefab under Combat/Prefabs/Particles/) and the locators of the fighter it is emitted from.
/// </summary>
[Serializable]
public class GfxDescriptor
{
    public string gfx;
    public List<LocatorDesc> locatorsDescs;
}
