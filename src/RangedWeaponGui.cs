/*
 * Shows ammunition counters and a projectile-level icon for the player's ranged weapon. Awake
 * hides the crossbow and scabbard roots. Init then stores the weapon, shows the root matching its
 * tag, finds the counters by child path and fills them. UpdateCounters and UpdateProjectileLevel
 * both read the stored weapon, so they need Init to have run.
 */
using UnityEngine;

public class RangedWeaponGui : MonoBehaviour
{
    private GameObject crossbowRoot;
    private GameObject scabbardRoot;

    private DigitalCounter crossbowNormal;
    private DigitalCounter crossbowFire;
    private DigitalCounter crossbowPoison;
    private DigitalCounter scabbardNormal;
    private UISprite scabbardLevelSprite;
    private UISprite crossbowLevelSprite;
    private LWWeapon rangedWeapon;

    private void Awake()
    {
        crossbowRoot = transform.FindChild("Crossbow").gameObject;
        scabbardRoot = transform.FindChild("Scabbard").gameObject;
        crossbowRoot.SetActive(false);
        scabbardRoot.SetActive(false);
    }

    public void Init(LWWeapon weapon, ProjectileInfo[] projectilesInfo)
    {
        rangedWeapon = weapon;
        // A weapon with both tags is treated as a crossbow; a weapon with neither tag shows no
        // root, and later updates do nothing.
        if (weapon.HasTag(ItemTag.CrossBow))
        {
            crossbowRoot.SetActive(true);
            crossbowNormal = crossbowRoot.transform.FindChild("Normal/Counter").GetComponent<DigitalCounter>();
            crossbowFire = crossbowRoot.transform.FindChild("Fire/Counter").GetComponent<DigitalCounter>();
            crossbowPoison = crossbowRoot.transform.FindChild("Poison/Counter").GetComponent<DigitalCounter>();
            crossbowLevelSprite = crossbowRoot.transform.FindChild("Normal/Background").GetComponent<UISprite>();
        }
        else if (weapon.HasTag(ItemTag.Scabbard))
        {
            scabbardRoot.SetActive(true);
            scabbardNormal = scabbardRoot.transform.FindChild("Normal/Counter").GetComponent<DigitalCounter>();
            scabbardLevelSprite = scabbardRoot.transform.FindChild("Normal/Background").GetComponent<UISprite>();
        }
        UpdateCounters(projectilesInfo);	
    }

    public void UpdateProjectileLevel()
    {    
        int lv = LWApplication.GetInstance().CurrentPlayerState.Equipment.GetProjectileLevel(rangedWeapon.WeaponClassId);
        
        if (rangedWeapon.HasTag(ItemTag.Scabbard))
        {                    
            // The level is zero-based, so level 0 selects "knive_icon01" and level 2 selects
            // "knive_icon03".
            scabbardLevelSprite.spriteName = string.Format("{0}_icon0{1}", "knive", lv + 1);
            scabbardLevelSprite.MarkAsChanged();
        }
        else if (rangedWeapon.HasTag(ItemTag.CrossBow))
        {
            crossbowLevelSprite.spriteName = string.Format("{0}_icon0{1}", "arrow", lv + 1);
            crossbowLevelSprite.MarkAsChanged();
        }
    }

    public void UpdateCounters(ProjectileInfo[] projectilesInfo)
    {
        if (rangedWeapon.HasTag(ItemTag.Scabbard))
        {
            // Entry order matters: index 0 feeds the normal counter, and a crossbow also reads
            // index 1 for poison and index 2 for fire, so it needs at least three entries.
            scabbardNormal.SetValue(projectilesInfo[0].count);
        }
        else if (rangedWeapon.HasTag(ItemTag.CrossBow))
        {
            crossbowNormal.SetValue(projectilesInfo[0].count);
            crossbowPoison.SetValue(projectilesInfo[1].count);
            crossbowFire.SetValue(projectilesInfo[2].count);
        }
    }
}
