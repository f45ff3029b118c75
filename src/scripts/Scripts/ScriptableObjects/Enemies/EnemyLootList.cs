/*
 * An asset listing item prototypes, each with a probability and a maximum droppable count.
 */
using System;
using UnityEngine;

public class EnemyLootList : ScriptableObject
{
    [Serializable]
    public class ListItem
    {
        public LWItemPrototype itemPrototype;
        public float probability;
        public int maxDroppableCount;
    }

    public ListItem[] items;
}
