using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;	// Lists
using System.Runtime.Serialization;

//---------------------------------------------------------------------------

///
/// item's base class for all other special items and items in sell book
/// 
[System.Serializable]
[DoNotSerializePublic]
public class LWItem : IDeserializationCallback {
	
	///
	/// Attributes persisted
	///
	[SerializeThis] 
	protected string prototypeId; // pointer to its prototype in resources
	[SerializeThis] 
	protected string name; // unique name
	
	[SerializeThis] 
	protected int stackCounter; // actual stack size for inventory
	[SerializeThis] 
	protected LWItemTechnique beltAction; // action on place to belt stack, target assigned by a belt
	
	// 	Attributes not persisted
	//
	protected LWItemPrototype itemPrototype;
			
	//
	// Constructor for resource database instantiation only, do not use directly !!!
	//
	protected LWItem() : base() {		
		// Leaves prototypeId and itemPrototype unset; the serializer fills the persisted fields
		// and OnDeserialization reloads the prototype.
		Init_();
	}
	
	//
	// Constructor
	//
	public LWItem(LWItemPrototype proto) {
		Init_();
		
		// prototypeId is what gets saved; itemPrototype is rebuilt from it by Resources.Load after
		// loading, so the id must be a valid Resources path.
		prototypeId = proto.id;
		itemPrototype = proto;
		// generate unique object name for serialization
		name = GetNewUniqueName(prototypeId);
		// default values
		stackCounter = 1; // default stack is one
		// instantiate objects from prototype
		beltAction = (itemPrototype.beltAction != null) ? itemPrototype.beltAction.Instantiate() : null;
	}
	
	//
	// Deserialization
	//
	public virtual void OnDeserialization(System.Object sender) {
		// first deserialize itself
		itemPrototype = Resources.Load(prototypeId) as LWItemPrototype; 		
		// then deserialize sub-objects
		DeserializationQueue.Append(sender, beltAction);				
	}
	
	// properties	
	public LWItemPrototype Prototype { get { return itemPrototype; } }	
	/// <summary>
	/// These getters dereference itemPrototype, so either the public constructor or
	/// OnDeserialization must have run first.
	/// </summary>
	public string PrefabPath { get { return itemPrototype.prefabPath; } }	
	public string Name	{ get { return name; } } // unique name for serialization
	public LWItemTechnique BeltAction { get { return beltAction; } } // for belt
	public Color ItemColor {
		get {
			return itemPrototype.itemColor;
		}
	}
	
	// Atlas and icon
	public UIAtlas IconAtlas { get { return itemPrototype.IconAtlas; } }
	public UIAtlas IconAtlasDesaturated { get { return itemPrototype.IconAtlasDesaturated; } }
	public UIAtlas IconAtlasBlot { get { return itemPrototype.IconAtlasBlot; } }
	public UIAtlas IconAtlasBlotAlpha { get { return itemPrototype.IconAtlasBlotAlpha; } }
	public UIAtlas IconAtlasPressed { get { return itemPrototype.IconAtlasPressed; } }
	public UIAtlas IconAtlasChest { get { return itemPrototype.IconAtlasChest; } }
	public UIAtlas IconAtlasDesaturatedChest { get { return itemPrototype.IconAtlasDesaturatedChest; } }
	public string IconName { get { return itemPrototype.iconName; } }
	
	// Tags
	public IEnumerable<ItemTag> ItemTags() {
		return itemPrototype.itemTags;
	}
		
	public ItemTag MainTag {
		get {			
			return itemPrototype.MainTag;
		}
	}
	
	public bool HasTag(ItemTag t) {
		return itemPrototype.HasTag(t);
	}
	
	// Item sound description
	public SoundBankDesc SoundBankDesc { get { return itemPrototype.soundBankDesc; } }
			
	public int MaxStack { get { return itemPrototype.maxStack; } }
	/// <summary>
	/// Belt stacks use the same limit as inventory slots.
	/// </summary>
	public int MaxBeltStack { get { return MaxStack; } }
	/// <summary>
	/// Stored as given; nothing here checks it against MaxStack or zero.
	/// </summary>
	public int StackCounter {
		get { return stackCounter; }
		set { stackCounter = value; }
	}
	public int Price { get { return itemPrototype.price; } }
	
	///
	/// We upgrade items here   
	/// Upgrade price calculation is incapsulated here
	///
	public int UpgradePrice {
		get {
			// The factor is read for the next level, e.g. Level 2 reads Level3. Price 100 with
			// factor 1.5 gives 150. A missing setting gives factor 0 and so price 0. The base
			// class is never upgradable, so here it always returns 0.
			if (IsUpgradable) {
				var factor = LWApplication.GetInstance().Settings.GetFloat(String.Format("Book/Items/UpgradePriceFactor/Level{0}",Level+1),0f);
				return Mathf.RoundToInt(Price*factor);
			} else {
				return 0;
			}
		}
	}
	
	public int ReducedPrice {
		get {
			return itemPrototype.ReducedPrice;
		}
	}
	
	public virtual int RepairPrice {
		get {
			return 0;
		}
	}
	
	public virtual bool NeedsRepair {
		get {
			return false;
		}
	}
	
	///
	/// Can be damaged indicates extra active phase with repair
	///
	public virtual bool CanBeDamaged {
		get { // default value
			return false;
		}
	}
		
	public virtual int GetDurabilityStep() {
		return 2;
	}
	
	/// <summary>
	/// The base setter throws, so only subclasses that override it can change the level.
	/// </summary>
	public virtual int Level {
		get {
			return 0;
		}
		set {
			throw new System.NotImplementedException();
		}
	}
	public virtual bool IsUpgradable {
		get {
			return false;
		}
	}
	/// <summary>
	/// Base items cannot be damaged, so the base throws; damageable subclasses must override this.
	/// </summary>
	public virtual void Repair() {
		throw new System.NotImplementedException();
	}
	
	public virtual LWItemUpgrade GetNextItemUpgrade() {
		return null;
	}
	
	public virtual LWItemUpgrade GetCurrentItemUpgrade() {
		return null;
	}
	
	///
	/// Initialisation - all object data here 
	protected void Init_() {		
	}
	
	///
	/// Generation of a unique name
	///
	private string GetNewUniqueName(string prototypeName) {
		return LWApplication.GetInstance().GetNewUniqueName(prototypeName);
	}
}

//---------------------------------------------------------------------------
[System.Serializable]
public class ItemCount {
	public LWItemPrototype item; // item
	public int count = 0; // how many
}
