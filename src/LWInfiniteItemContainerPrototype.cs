using UnityEngine;

///
/// Container that grows with its content (the merchant's chest where the player deposits items):
/// its slots are set by SetMinSize and ShrinkBy of the instance
///
public class LWInfiniteItemContainerPrototype : LWItemContainerPrototype {
}
