/*
 * Builds the loot a player receives, either from a story outcome or by rolling drops for every
 * enemy in a combat session, and turns it into item instances. Each path reduces the loot to money
 * plus a list of key and quantity descriptions, and InstantiateItems loads each key with
 * Resources.Load to fill items. The weapon, jewel and bag flags are shared across one combat roll,
 * so once an item of a category is picked, later picks of that category are rejected and
 * re-rolled. After deserialization, OnDeserialization rebuilds items from the restored
 * descriptions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using UnityEngine;

[Serializable]
[DoNotSerializePublic]
public class LootSet : IDeserializationCallback
{
    /// <summary>
    /// Serialized form of one loot entry: the Resources path of an item prototype and the stack
    /// size to give.
    /// </summary>
    [DoNotSerializePublic]
    [Serializable]
    public class ItemDesc
    {
        [SerializeThis]
        public string key;
        [SerializeThis]
        public int quantity;

        /// <summary>
        /// Parameterless constructor for the serializer.
        /// </summary>
        private ItemDesc() { }
        public ItemDesc(string k, int q) { key = k; quantity = q; }
    }

    public StorySchema.OutcomeLoot outcome;
    [SerializeThis]
    public int money;
    [SerializeThis]
    public List<ItemDesc> itemsDesc;
    [DoNotSerialize]
    public List<LWItem> items = null;

    /// <summary>
    /// Set by CheckUniqueItemTypes during a combat roll and read by IsValidDrop, so that at most
    /// one weapon, one ring or necklace, and one bag is normally picked.
    /// </summary>
    private bool containsWeapon = false;
    private bool containsJewel  = false;
    private bool containsBag    = false;

    private const int MaxPickAttempts = 100;

    /// <summary>
    /// One rolled drop: the enemy it came from and the prototype, maximum count and probability
    /// returned by PickItem.
    /// </summary>
    protected class DroppedItem
    {
        public EnemyStatePrototype enemyPrototype;
        public LWItemPrototype itemPrototype;
        public int maxCount = 1;
        public float probability;

        /// <summary>
        /// Orders by descending probability, so sorting puts the most likely drops first.
        /// </summary>
        public static int Compare(DroppedItem left, DroppedItem right)
        {
            int retVal = 0;
            if (left.probability < right.probability)
            {
                retVal = 1;
            }
            else if (left.probability > right.probability)
            {
                retVal = -1;
            }

            return retVal;
        }
    }

    /// <summary>
    /// Parameterless constructor for the serializer.
    /// </summary>
    private LootSet() {}

    public LootSet(StorySchema.OutcomeLoot outcome)
    {
        this.outcome = outcome;
        // Without an outcome the loot is empty with zero money, but items is still created so
        // IsEmpty can be called.
        money = this.outcome != null ? this.outcome.money : 0;
        itemsDesc = new List<ItemDesc>();
        if (outcome != null && outcome.lootItem != null)
        {
            foreach (var lootItem in outcome.lootItem)
            {
                // Each loot entry's Value is formatted to a string and used as the Resources key.
                itemsDesc.Add(new ItemDesc(string.Format("{0}", lootItem.Value), lootItem.quantity));
            }
        }
        InstantiateItems();
    }

    public LootSet(LWCombatSession combatSession)
    {
        if (combatSession.dontDropLoot)
        {
            // Ignore all the fun and just make an empty loot and return.
            this.outcome = null;
            money = 0;
            itemsDesc = new List<ItemDesc>();
            items = new List<LWItem>();
            containsWeapon = false;
            containsJewel = false;
            containsBag = false;
            InstantiateItems();

            return;
        }

        // Both flags stay false when there is no current game, which gives normal-difficulty
        // behaviour.
        bool isEasyMode = false;
        bool isHardMode = false;
        if (LWApplication.GetInstance().CurrentGame != null)
        {
            isEasyMode = LWApplication.GetInstance().CurrentGame.CurrentDifficultyLevel == GameState.DifficultyLevel.Easy;
            isHardMode = LWApplication.GetInstance().CurrentGame.CurrentDifficultyLevel == GameState.DifficultyLevel.Hard;
        }

        // The loot is filled up to at least 3 and limited to at most 5 distinct item types.
        int lootItemUniqueCountMin = 3;
        int lootItemUniqueCountMax = 5;

        containsWeapon = false;
        containsJewel  = false;
        containsBag    = false;

        ItemDesc combatSessionLootObject = null;
        // Give the posibility to designers to assign default items to the loot set.
        if (!String.IsNullOrEmpty(combatSession.lootObject))
        {
            UnityEngine.Object loadedObject = Resources.Load(combatSession.lootObject);
            if (loadedObject == null)
            {
                Log.LogWarning("LootSet was trying to instantiate an item that was not found! Item key was {0} and was specified in the combat session {1}", combatSession.lootObject, combatSession.name);
            }
            else
            {
                LWItemPrototype itemProto = loadedObject as LWItemPrototype;
                bool isItemPrecious = itemProto.HasTag(ItemTag.Weapon) || itemProto.HasTag(ItemTag.Ring) || itemProto.HasTag(ItemTag.Necklace);
                bool explicitDrop = combatSession.dropLootOnEasyMode;
                // On easy mode a weapon, ring or necklace from the session is dropped only when
                // dropLootOnEasyMode is set. An accepted object takes one of the 5 unique slots
                // and marks its category so rolled drops won't duplicate it.
                if (!isEasyMode || !isItemPrecious || explicitDrop)
                {
                    combatSessionLootObject = new ItemDesc(itemProto.id, 1);
                    --lootItemUniqueCountMax;
                    CheckUniqueItemTypes(itemProto);
                }
            }
        }

        money = 0;
        itemsDesc = new List<ItemDesc>();
        List<DroppedItem> drops = new List<DroppedItem>();

        // Gather drops
        foreach (LWEnemyWave waveData in combatSession.enemyWaves)
        {
            foreach (EnemyStatePrototype prototype in waveData.enemies)
            {
                if (prototype == null) continue;

                // Choose the number of drops this enemy can possibly give
                int dropCount = prototype.ChooseDropCount(simplifiedCombat: false);
                for (int i = 0; i < dropCount; ++i)
                {
                    DroppedItem desc = new DroppedItem();
                    desc.enemyPrototype = prototype;
                    // Re-rolls until the pick passes IsValidDrop.
                    PickValidItemDrop(prototype, desc);
                    
                    if (combatSessionLootObject != null)
                    {
                        // A roll of the session's own object is merged into its quantity instead
                        // of becoming a separate drop. It grows only while the roll's maxCount is
                        // above the current quantity and is capped at maxStack.
                        if (desc.itemPrototype.id == combatSessionLootObject.key)
                        {
                            if (desc.maxCount > combatSessionLootObject.quantity)
                            {
                                // Unity's integer Random.Range excludes the upper bound: maxCount
                                // 4 adds 1 to 3, and maxCount 1 yields 1.
                                int deltaQuantity = UnityEngine.Random.Range(1, desc.maxCount);
                                combatSessionLootObject.quantity += deltaQuantity;
                                combatSessionLootObject.quantity = Mathf.Clamp(combatSessionLootObject.quantity, 1, desc.itemPrototype.maxStack);
                            }
                        }
                        else
                        {
                            drops.Add(desc);
                        }
                    }
                    else
                    {
                        drops.Add(desc);
                    }
                    // Marks the category even for merged picks, so the next roll rejects another
                    // weapon, jewel or bag.
                    CheckUniqueItemTypes(desc.itemPrototype);
                }

                // Gold is linear between min and max, truncated: min 10, max 20 and a roll of 0.55
                // gives 10 + 5 = 15.
                int gold = prototype.MinGoldDrop + (int)((prototype.MaxGoldDrop - prototype.MinGoldDrop) * UnityEngine.Random.Range(0.0f, 1.0f));
                money += gold;
            }
        }

        // If we're in hard mode, we get a 1.5X multiplier for the gold earned during combat sessions
        if (isHardMode)
        {
            // For example, 14 gold becomes 21.
            money = Mathf.RoundToInt(money * 1.5f);
        }

        // Sort them by the likely hood to drop and with that order we will pick only the N more likely
        drops.Sort(DroppedItem.Compare);

        Dictionary<LWItemPrototype, int> itemNumbers = new Dictionary<LWItemPrototype, int>();
        List<DroppedItem> selected = new List<DroppedItem>();

        // Select the most likely items to be dropped.
        foreach (DroppedItem itemDrop in drops)
        {
            // Count from 1 to maxCount - 1, or 1 when maxCount is 1.
            int currentCount = UnityEngine.Random.Range(1, itemDrop.maxCount);
            if (!itemNumbers.ContainsKey(itemDrop.itemPrototype))
            {
                // New prototypes are taken in probability order until the unique limit is reached.
                // Less likely new types after that are dropped, but extra counts of types already
                // chosen are still added.
                if (itemNumbers.Count < lootItemUniqueCountMax)
                {
                    selected.Add(itemDrop);
                    itemNumbers.Add(itemDrop.itemPrototype, Mathf.Clamp(currentCount, 1, itemDrop.itemPrototype.maxStack));
                }
                else
                {
                    continue;
                }
            }
            else if (itemNumbers[itemDrop.itemPrototype] < itemDrop.itemPrototype.maxStack)
            {
                selected.Add(itemDrop);
                // Repeats add to the existing count, capped at the prototype's maxStack.
                itemNumbers[itemDrop.itemPrototype] = Mathf.Clamp(itemNumbers[itemDrop.itemPrototype] + currentCount, 1, itemDrop.itemPrototype.maxStack);
            }
            else
            {
                continue;

            }
        }

        // Ensure minimum amout of unique loot types.
        if (itemNumbers.Count < lootItemUniqueCountMin)
        {
            // Find the first non-null enemy.
            EnemyStatePrototype enemy = null;
            // Fill picks are rolled only from the first non-null enemy of the first wave.
            foreach (var en in combatSession.enemyWaves[0].enemies)
            {
                if (en != null) { enemy = en; break;}
            }

            int fillAttempts = 0;
            // Capped at 100 rolls, so the loot may still end with fewer than 3 types when the
            // enemy's table cannot supply more distinct valid items.
            while (itemNumbers.Count < lootItemUniqueCountMin && fillAttempts++ < MaxPickAttempts)
            {
                DroppedItem desc = new DroppedItem();
                desc.enemyPrototype = enemy;
                PickValidItemDrop(enemy, desc);

                CheckUniqueItemTypes(desc.itemPrototype);

                if (combatSessionLootObject != null && desc.itemPrototype.id == combatSessionLootObject.key)
                {
                    if (desc.maxCount > combatSessionLootObject.quantity)
                    {
                        int deltaQuantity = UnityEngine.Random.Range(1, desc.maxCount);
                        combatSessionLootObject.quantity += deltaQuantity;
                        combatSessionLootObject.quantity = Mathf.Clamp(combatSessionLootObject.quantity, 1, desc.itemPrototype.maxStack);
                    }
                }
                else
                {
                    int currentCount = UnityEngine.Random.Range(1, desc.maxCount);
                    // A prototype that is already present is not added to.
                    if (!itemNumbers.ContainsKey(desc.itemPrototype) && itemNumbers.Count < lootItemUniqueCountMax)
                    {
                        selected.Add(desc);
                        itemNumbers.Add(desc.itemPrototype, Mathf.Clamp(currentCount, 1, desc.itemPrototype.maxStack));
                    }
                }
            }
        }

        // Create desciptions
        foreach (var kvp in itemNumbers)
        {
            // One description per distinct prototype, with the accumulated count.
            itemsDesc.Add(new ItemDesc(kvp.Key.id, kvp.Value));
        }

        if (combatSessionLootObject != null)
        {
            // The session's object is added after the rolled items, with any quantity merged into
            // it.
            itemsDesc.Add(combatSessionLootObject);
        }

        // Create instances
        InstantiateItems();
    }

    private bool IsValidDrop(DroppedItem di)
    {
        // A null prototype is never valid, and that keeps PickValidItemDrop re-rolling.
        if (di.itemPrototype == null) return false;
        
        if (di.itemPrototype.HasTag(ItemTag.Weapon) && containsWeapon) return false;
        if ((di.itemPrototype.HasTag(ItemTag.Ring) || di.itemPrototype.HasTag(ItemTag.Necklace)) && containsJewel) return false;
        if (di.itemPrototype.HasTag(ItemTag.Bag) && containsBag) return false;

        return true;
    }

    /// <summary>
    /// Records the categories of a chosen item. Ring and necklace share the jewel flag.
    /// </summary>
    private void CheckUniqueItemTypes(LWItemPrototype itemPrototype)
    {
        if (itemPrototype.HasTag(ItemTag.Weapon))
        {
            containsWeapon = true;
        }
        if (itemPrototype.HasTag(ItemTag.Ring) || itemPrototype.HasTag(ItemTag.Necklace))
        {
            containsJewel = true;
        }
        if (itemPrototype.HasTag(ItemTag.Bag))
        {
            containsBag = true;
        }
    }
    
    private void PickValidItemDrop(EnemyStatePrototype ep, DroppedItem di)
    {
        ep.PickItem(ref di.itemPrototype, ref di.maxCount, ref di.probability);
        int attempts = 0;
        // The attempt counter is incremented only when the prototype is non-null, so null picks
        // don't use up the 100 retries. After 100 counted retries the last non-null pick is kept,
        // even when it repeats a category.
        while (!IsValidDrop(di) && (di.itemPrototype == null || attempts++ < MaxPickAttempts))
        {
            if (di.itemPrototype == null)
            {
                Log.LogWarning("There was a dropped item with a null prototype: the enemy prototype is {0}", ep.name);
            }
            ep.PickItem(ref di.itemPrototype, ref di.maxCount, ref di.probability);
        }
    }
    /// <summary>
    /// Restores items, which is not serialized, from the deserialized itemsDesc.
    /// </summary>
    public void OnDeserialization(object sender)
    {
        InstantiateItems();
    }

    public bool IsEmpty()
    {
        // Counts instantiated items, so descriptions whose key failed to load do not count as
        // loot.
        if (items.Count == 0)
            return true;

        return false;
    }

    /// <summary>
    /// Replaces items with fresh instances on each call.
    /// </summary>
    private void InstantiateItems()
    {
        items = new List<LWItem>();
        // Create instances
        foreach (ItemDesc desc in itemsDesc)
        {
            UnityEngine.Object loadedDesc = Resources.Load(desc.key);
            // Missing keys are logged and skipped, so items can be shorter than itemsDesc.
            if (loadedDesc == null)
            {
                Log.LogWarning("LootSet was trying to instantiate an item that was not found! Item key was {0}", desc.key);
            }
            else
            {
                LWItemPrototype prototype = loadedDesc as LWItemPrototype;
                LWItem item = prototype.Instantiate();
                // The stack size comes from the description's quantity.
                item.StackCounter = desc.quantity;
                items.Add(item);
            }
        }
    }
}
