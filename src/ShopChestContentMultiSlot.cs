using UnityEngine;

/// <summary>
/// One row of the merchant's chest list: the chest content slots it holds.
/// </summary>
public class ShopChestContentMultiSlot : MonoBehaviour {

    /// <summary>
    /// Serialized by Unity, so it is filled in the inspector or prefab.
    /// </summary>
    public ShopChestContentSlot[] slots;
}
