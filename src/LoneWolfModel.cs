/*
 * Dresses a character model from the current player's equipment when the component is enabled and
 * strips it when disabled. OnEnable instantiates weapon prefabs under mount points, shows the
 * scabbard or quiver for the ranged weapon, and activates the matching outfit. OnDisable destroys
 * everything under the mount points and hides those objects, so each enable starts from a bare
 * model.
 */
using UnityEngine;

public class LoneWolfModel : MonoBehaviour {

    public Transform swordOfTheSunMountPoint;
    public Transform mainWeaponMountPoint;
    public Transform shieldMountPoint;
    public Transform secondaryWeaponMountPoint;
    public Transform rangedWeaponMountPoint;

    public GameObject scabbard;
    public GameObject quiver;
    public Transform outfitGroup;

    private void OnEnable()
    {
        LWApplication application = LWApplication.GetInstance();
        LWEquipment equipment = application.CurrentPlayerState.Equipment;

        AttachItem(equipment.SwordOfTheSun.PrefabPath, swordOfTheSunMountPoint);
        AttachItem(equipment.MainWeapon.PrefabPath, mainWeaponMountPoint);
        // A secondary weapon tagged Shield goes to the shield mount, and any other goes to the
        // secondary mount.
        if (equipment.SecondaryWeapon.HasTag(ItemTag.Shield))
        {
            AttachItem(equipment.SecondaryWeapon.PrefabPath, shieldMountPoint);
        }
        else
        {
            AttachItem(equipment.SecondaryWeapon.PrefabPath, secondaryWeaponMountPoint);
        }

        // A scabbard only shows the scabbard object. A crossbow loads its prefab path with
        // "Closed" appended and also shows the quiver. Any other ranged weapon attaches nothing.
        if (equipment.RangedWeapon.HasTag(ItemTag.Scabbard))
        {
            scabbard.SetActive(true);
        }
        else if (equipment.RangedWeapon.HasTag(ItemTag.CrossBow))
        {
            AttachItem(equipment.RangedWeapon.PrefabPath + "Closed", rangedWeaponMountPoint);
            quiver.SetActive(true);
        }

        // Only the first child whose name equals the armor name is activated and has its material
        // loaded. If none matches, no outfit is shown.
        foreach (Transform outfit in outfitGroup)
        {
            if (outfit.name == equipment.Outfit.ArmorName)
            {
                outfit.gameObject.SetActive(true);
                LWArmorMaterialLoader materialLoader = outfit.GetComponent<LWArmorMaterialLoader>();
                materialLoader.LoadMaterial();
                break;
            }
        }
    }

    private void OnDisable()
    {
        DetachItem(swordOfTheSunMountPoint);
        DetachItem(mainWeaponMountPoint);
        DetachItem(shieldMountPoint);
        DetachItem(secondaryWeaponMountPoint);
        DetachItem(rangedWeaponMountPoint);

        scabbard.SetActive(false);
        quiver.SetActive(false);

        foreach (Transform outfit in outfitGroup)
        {
            outfit.gameObject.SetActive(false);
        }
    }

    private void AttachItem(string itemName, Transform mountPoint)
    {
        // get resource based on path
        GameObject model = BookResourceManager.GetLoneWolfModelEquipment(itemName);

        // Instantiate it
        GameObject instanced = GameObject.Instantiate(model) as GameObject;
        Transform instance = instanced.transform;

        // Mount it to the right slots
        instance.parent = mountPoint;
        // Setting transform.parent keeps the world pose, so the local values are reset to place
        // the item exactly at the mount point.
        instance.localPosition = Vector3.zero;
        instance.localRotation = Quaternion.identity;
        instance.localScale = Vector3.one;		
    }

    private void DetachItem(Transform mountPoint)
    {
        foreach (Transform equipment in mountPoint)
        {
            if (equipment != null && equipment.gameObject != null)
            {
                Destroy(equipment.gameObject);
            }
        }
    }
}
