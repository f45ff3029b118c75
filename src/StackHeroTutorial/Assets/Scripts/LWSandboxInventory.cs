/// <summary>
/// Inspector-editable name, prefab and locator, with the item field still serialized but hidden
/// from the Inspector.
/// </summary>
[System.Serializable]
public class EnemyItem {
    public string name;
    public UnityEngine.Transform itemPrefab;
    public UnityEngine.Transform itemLocator;
    [UnityEngine.HideInInspector]
    public UnityEngine.Transform item;
    public EnemyItem() {
    }
}
