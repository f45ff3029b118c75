/*
 * Serializable base for shop entries that holds an id and an item. Deserialization is forwarded to
 * the item, so each subclass constructor sets both fields.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
[DoNotSerializePublic]
public class ShopItem : IDeserializationCallback {
	#region Instance Properties
	[SerializeThis]
	protected string id;

	[SerializeThis]
	protected LWItem item;
	#endregion Instance Properties
	
	protected ShopItem() {
	}
	
	#region IDeserializationCallback implementation
	public virtual void OnDeserialization(object sender) {
		item.OnDeserialization(sender);
	}
	#endregion IDeserializationCallback implementation

	#region Instance Properties
	public string Id {
		get {
			return id;
		}
	}

	public LWItem Item {
		get {
			return item;
		}
	}
	#endregion Instance Properties
}
