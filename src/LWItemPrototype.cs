using UnityEngine;
using System.Collections.Generic;

public class LWItemPrototype : ScriptableObject {
		
	///
	/// FIELDS
	///

	// Identifier of the prototype in resources
	public string id;

	// Resource access path (for Resource.Load in prefab instantiation)
	public string prefabPath;
		
	// Maximum possible amount of item in one inventory slot
	public int maxStack;
	
	// Color of item (for rarity configuration)
	public Color itemColor;
	// Single action on place to belt stack
	public LWItemTechniquePrototype beltAction;
	
	// Icon in atlasName atlas named iconName
	public string iconAtlasName; 
	public string iconAtlasDesaturatedName;
	public string iconAtlasDesaturatedChestName;
	public string iconAtlasBlotName;
	public string iconAtlasBlotAlphaName;
	public string iconAtlasChestName;
	public string iconAtlasShopName;
	public string iconAtlasPressedName;
	public string iconName;
	
	// Tags
	public List<ItemTag> itemTags;
	
	// Sound description
	public SoundBankDesc soundBankDesc;
	
	// Price to buy
	public int price;
	
	public int ReducedPrice {
		get {
			// A missing setting gives factor 0, so the reduced price is 0. RoundToInt rounds
			// halves to even: price 25 at factor 0.5 gives 12.
			var factor = LWApplication.GetInstance().Settings.GetFloat("Book/Items/ReducedPriceFactor",0f);
			return Mathf.RoundToInt(price*factor);
		}
	}
	
	///
	/// Item main tag getter
	///
	public ItemTag MainTag {
		get {
			// The first tag in list order whose numeric value is a multiple of 100 wins, e.g. 300
			// but not 305. A null list throws here as well.
			foreach (var t in itemTags) {
				if (((int)t % 100) == 0) { // main group
					return t;
				}
			}
			// Every item needs at least one main-group tag; the message names the item by
			// iconName.
			throw new System.Exception(string.Format("Item {0} has no main tag", iconName));
		}
	}
	
	///
	/// Has this tag
	///
	public bool HasTag(ItemTag t) {
		return itemTags.Contains (t);
	}	
	
	///
	/// Instantiation of real items from its prototypes
	///
	public virtual LWItem Instantiate() {
		// Subclasses override this to create their own LWItem type.
		return new LWItem(this);
	}
	
	///
	/// Getting icon sprite
	///
	public UIAtlas IconAtlas { 
		get {
			// Loaded from Resources on every access, not cached; null when no AtlasPointer exists
			// at that path. The other atlas getters follow the same rule.
			var pointer = (AtlasPointer) Resources.Load<AtlasPointer>(iconAtlasName);;
			if (pointer != null) {
				return pointer.atlas;
			}
			return null;
		}
	}
	
	public UIAtlas IconAtlasDesaturated {
		get {
			var pointer = (AtlasPointer) Resources.Load<AtlasPointer>(iconAtlasDesaturatedName);;
			if (pointer != null) {
				return pointer.atlas;
			}
			return null;
		}
	}

	public UIAtlas IconAtlasDesaturatedChest {
		get {
			var pointer = (AtlasPointer) Resources.Load<AtlasPointer>(iconAtlasDesaturatedChestName);;
			if (pointer != null) {
				return pointer.atlas;
			}
			return null;
		}
	}
	
	public UIAtlas IconAtlasBlot {
		get {
			var pointer = (AtlasPointer) Resources.Load<AtlasPointer>(iconAtlasBlotName);
			if (pointer != null) {
				return pointer.atlas;
			}
			return null;
		}
	}

	public UIAtlas IconAtlasBlotAlpha {
		get {
			var pointer = (AtlasPointer) Resources.Load<AtlasPointer>(iconAtlasBlotAlphaName);
			if (pointer != null) {
				return pointer.atlas;
			}
			return null;
		}
	}
	
	public UIAtlas IconAtlasChest { 
		get {
			var pointer = (AtlasPointer) Resources.Load<AtlasPointer>(iconAtlasChestName);
			if (pointer != null) {	
				return pointer.atlas;
			}
			return null;
		}
	}
	
	public UIAtlas IconAtlasShop {
		get {
			var pointer = (AtlasPointer) Resources.Load<AtlasPointer>(iconAtlasShopName);
			if (pointer != null) {
				return pointer.atlas;
			}
			return null;
		}
	}
	
	public UIAtlas IconAtlasPressed {
		get {
			var pointer = (AtlasPointer) Resources.Load<AtlasPointer>(iconAtlasPressedName);
			if (pointer != null) {
				return pointer.atlas;
			}
			return null;
		}	
	}
}
