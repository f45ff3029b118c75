/*
 * Lazily builds one ScriptableObject that maps item categories and item ids to localized text read
 * from the "ItemsStrings" XML resource. The instance getter and ReloadLocalizedDatabase each
 * create fresh dictionaries before calling LoadStrings, which fills them. CategoryName and
 * ItemDescription then read those dictionaries and fall back to the tag name or the id when a key
 * is missing.
 */
using System.Collections.Generic;

public class LWItemsStrings : UnityEngine.ScriptableObject
{
    private Dictionary<ItemTag, string> categoryNames;
    private Dictionary<string, LWItemDescription> itemDescriptions;

    // The instance
    private static LWItemsStrings _instance;

    // Static singleton accessor
    public static LWItemsStrings instance
    {
        get 
        {
            // Make new instance of the ScriptableObject if required
            if (_instance == null)
            {
                // CreateInstance leaves both dictionaries unset, and LoadStrings only adds to
                // them, so they must be created before it runs.
                _instance = CreateInstance<LWItemsStrings>();
                
                _instance.categoryNames = new Dictionary<ItemTag, string>();
                _instance.itemDescriptions = new Dictionary<string, LWItemDescription>();
                
                // Initialize the strings from XML
                _instance.LoadStrings();
            }
            
            return _instance;
        }
    }
    
    public void ReloadLocalizedDatabase()
    {
        // Fresh dictionaries are needed because Add throws on a key already present, so loading
        // again into the old ones would fail.
        this.categoryNames = new Dictionary<ItemTag, string>();
        this.itemDescriptions = new Dictionary<string, LWItemDescription>();
        
        LoadStrings();
    }
    
    public void LoadStrings()
    {
        ItemsStringsSchema.ItemsStrings itemsStringData = (ItemsStringsSchema.ItemsStrings)BookResourceManager.LoadLocalizedResourceFromXML<ItemsStringsSchema.ItemsStrings>("ItemsStrings");
        
        foreach (ItemsStringsSchema.Category category in itemsStringData.categories)
        {
            try
            {
                // Enum.Parse throws ArgumentException for a key that names no ItemTag, and Add
                // throws the same for a repeated tag. Both are caught, so such entries are skipped
                // and the first text for a tag is kept.
                ItemTag categoryTag = (ItemTag)System.Enum.Parse(typeof(ItemTag), category.key);
                categoryNames.Add(categoryTag, category.desc);
            }
            catch (System.ArgumentException)
            {
                // This is odd; this means the XML file is using a key that is not an ItemTag.
            }
        }
        
        foreach (ItemsStringsSchema.Item item in itemsStringData.items)
        {
            itemDescriptions.Add(item.key, new LWItemDescription(item.shortDesc, item.longDesc));
        }
    }
    
    public string CategoryName(ItemTag tag)
    {
        string name;
        if (categoryNames.TryGetValue(tag, out name))
        {
            return name;
        }
        return tag.ToString();
    }
    
    public LWItemDescription ItemDescription(string id)
    {
        LWItemDescription desc;
        if (itemDescriptions.TryGetValue(id, out desc))
        {
            return desc;
        }
        return new LWItemDescription(id, string.Empty);
    }
}
