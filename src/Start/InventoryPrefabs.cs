using System;
using UnityEngine;
using static Builder;
using static ItemPrefabs;

/*
 * The inventory page ("Book/Prefabs/Pages/InventoryPage"): the equipped items, the bags and their content, the belt,
 * the ammo of the ranged weapon, and the 3D model of Lone Wolf with his equipment; and the equipment the model wears.
 * Items are dragged between the slots, which are on the scroll's layer as the drop looks for them: one slot is 100
 * units from the next.
 */
public static class InventoryPrefabs
{
	[PrefabBuilder("Book/Prefabs/Pages/InventoryPage")]
	static GameObject Inventory()
	{
		GameObject page = Inactive(new GameObject("InventoryPage"));
		InventoryPage inventory = page.AddComponent<InventoryPage>();
		GameObject content = Node(page, "ContentRoot");
		GameObject root = Node(content, "InventoryRoot");
		inventory.inventoryContent = root;
		// armour, main, off-hand and ranged weapons, (ammo), necklace and rings
		Vector3[] singles = { new Vector3(-300f, 350f), new Vector3(-200f, 350f), new Vector3(-100f, 350f), new Vector3(0f, 350f), new Vector3(200f, 350f), new Vector3(300f, 350f), new Vector3(300f, 230f) };
		for (int i = 0; i < singles.Length; ++i)
		{
			SingleItemSlot slot = Slot<SingleItemSlot>(root, "SingleItemsRoot/" + (SingleItemSlot.ItemType)i, inventory);
			slot.itemType = (SingleItemSlot.ItemType)i;
			Flat(slot.gameObject, singles[i], 90f);
		}
		WeaponAmmoSlot ammo = Slot<WeaponAmmoSlot>(root, "OtherItemsRoot/Ammo", inventory);
		ammo.weaponType = WeaponAmmoSlot.WeaponType.RangedWeapon;
		Flat(ammo.gameObject, new Vector3(100f, 350f, 0f), 90f);
		Bags(content, inventory, 230f);
		for (int i = 0; i < 3; ++i)
		{
			BeltContentSlot belt = Slot<BeltContentSlot>(root, "BeltContentRoot/Belt" + i, inventory);
			belt.row = i;
			belt.disabler = Add<UISprite>(belt.gameObject, "Disabler");
			belt.stackCounter = StackCounter(belt.gameObject);
			Flat(belt.gameObject, new Vector3(100f * i - 100f, -380f, 0f), 90f);
		}
		LockableEquipmentMonitor monitor = content.AddComponent<LockableEquipmentMonitor>();
		monitor.lockableElements = Array.ConvertAll(new[] { "SingleItemsRoot", "OtherItemsRoot", "BagRoot", "BagContentRoot", "BeltContentRoot" }, n => Node(root, n));
		monitor.placeholderElements = new[] { Inactive(BookPagePrefabs.Text(root, "EquipmentTaken", "INVENTORY_EQUIPMENT_TAKEN", "Your equipment has been taken from you.").gameObject) };

		inventory.infoButton = BookPagePrefabs.SlotButton(content, "InfoButton");
		inventory.infoButton.transform.localPosition = new Vector3(100f, 230f, 0f);
		inventory.loneWolfModelButton = Node(content, "LoneWolfModelButtonRoot");
		BookGuiButton modelButton = BookPagePrefabs.SlotButton(inventory.loneWolfModelButton, "LoneWolfModelButton");
		modelButton.transform.localPosition = new Vector3(200f, 230f, 0f);
		UIButtonMessage message = modelButton.gameObject.AddComponent<UIButtonMessage>();
		message.target = page;
		message.functionName = "OnLoneWolfModelButtonClicked";
		inventory.loneWolfModelContent = Inactive(Model(content));
		inventory.dragTarget = DragTarget(page, "DragTarget");
		inventory.horizontalDragLimit = Point(page, "HorizontalDragLimit", -350f, 0f);
		page.SetLayerRecursively(LayerMask.NameToLayer("Scroll"));
		return page;
	}

	// Lone Wolf in 3D: the mount points of his weapons, his scabbard and quiver, and the outfits he may wear.
	static GameObject Model(GameObject parent)
	{
		LoneWolfModel model = Add<LoneWolfModel>(parent, "LoneWolfModelRoot");
		GameObject go = model.gameObject;
		model.swordOfTheSunMountPoint = Node(go, "SwordOfTheSunMount").transform;
		model.mainWeaponMountPoint = Node(go, "MainWeaponMount").transform;
		model.shieldMountPoint = Node(go, "ShieldMount").transform;
		model.secondaryWeaponMountPoint = Node(go, "SecondaryWeaponMount").transform;
		model.rangedWeaponMountPoint = Node(go, "RangedWeaponMount").transform;
		model.scabbard = Inactive(Node(go, "Scabbard"));
		model.quiver = Inactive(Node(go, "Quiver"));
		model.outfitGroup = Node(go, "Outfits").transform;
		foreach (string outfit in new[] { "KaiCloak", "KaiCloakLined" })
		{
			GameObject worn = Inactive(Node(model.outfitGroup.gameObject, outfit));
			Render(worn);
			worn.AddComponent<LWArmorMaterialLoader>().materialPath = "Book/Materials/Outfits/" + outfit;
		}
		return go;
	}

	// The weapons as the 3D model of Lone Wolf wears them ("Platform/Steam/Book/Prefabs/Models/LoneWolfModelEquipment/<prefab path>").
	static GameObject Worn(string name)
	{
		GameObject model = Inactive(new GameObject(name));
		Render(model);
		return model;
	}

	[PrefabBuilder("Platform/Steam/Book/Prefabs/Models/LoneWolfModelEquipment/Sword")]
	static GameObject Sword()
	{
		return Worn("Sword");
	}

	[PrefabBuilder("Platform/Steam/Book/Prefabs/Models/LoneWolfModelEquipment/Axe")]
	static GameObject Axe()
	{
		return Worn("Axe");
	}

	[PrefabBuilder("Platform/Steam/Book/Prefabs/Models/LoneWolfModelEquipment/Mace")]
	static GameObject Mace()
	{
		return Worn("Mace");
	}

	[PrefabBuilder("Platform/Steam/Book/Prefabs/Models/LoneWolfModelEquipment/Dagger")]
	static GameObject Dagger()
	{
		return Worn("Dagger");
	}

	[PrefabBuilder("Platform/Steam/Book/Prefabs/Models/LoneWolfModelEquipment/SwordOfTheSun")]
	static GameObject SwordOfTheSun()
	{
		return Worn("SwordOfTheSun");
	}
}
