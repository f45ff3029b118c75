using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

// Static data that defines groups of filler (fluff) images, such as "circular", "spiral", "loot".
// Each image group has multiple subgroups that determine when the image should appear on the page.
// The underlying filler image groups are defined in the prefabs, which are imported from the art library.
public class FillerImageGroup : ScriptableObject
{
	// List of atlases that the images come from.
	// Using an atlas list allows merging image groups together (along with setting their texture and padding
	// settings to be the same), which obviates the need to create a new prefabs each time when a new image
	// group is imported.
	public List<UIAtlas> atlasList;
	
	// General data for each image.
	public List<ItemDesc> items;
	
	// Called each time before next sprite is going to be picked.
	// Reshuffles the images when the image group has changed.
	public void Shuffle()
	{
		// The shuffled list is static and shared by every group, so comparing names rebuilds it
		// whenever a different group asks for a sprite. Two groups with the same name would share
		// one shuffle.
		if (shuffledItems == null || lastImageGroup != this.name)
		{
			// Works on a copy, so reordering never touches the serialized items list.
			shuffledItems = new List<ItemDesc>(items);
			shuffledItems.RandomShuffle();
			lastImageGroup = this.name;
		}
	}
	
	// Gets atlas by index within the image group.
	public UIAtlas GetAtlas(int atlasIndex)
	{
		return atlasList[atlasIndex];
	}
	
	// Gets index of the atlas within the image group.
	public int GetAtlasIndex(UIAtlas atlas)
	{
		return atlasList.IndexOf(atlas);
	}
	
	/// <summary>
	/// Exact, case-sensitive match by a linear scan. A null items list throws here.
	/// </summary>
	public bool HasSprite(string spriteName)
	{
		foreach (ItemDesc item in items)
		{
			if (item.spriteName == spriteName)
				return true;
		}
		return false;
	}
	
	// Gets any (the first one) sprite from the image group, used to set texture in the resizer.
	public string GetFirstSprite()
	{
		if (items != null && items.Count > 0)
			return items[0].spriteName;
		return null;
	}
	
	// Gets the atlas of the specified sprite.
	public UIAtlas GetAtlasOfSprite(string spriteName)
	{
		foreach (ItemDesc item in items)
		{
			if (item.spriteName == spriteName)
				return GetAtlas(item.atlasIndex);
		}
		// Throws rather than returning null, so callers must check HasSprite first if the sprite
		// may be absent.
		throw new Exception("The specified sprite was not found in current filler image group!");
	}
	
	// Gets a sprite to display in the specified location, of the specified image size, shuffles the images.
	public void GetNextSprite(FillerImageTypeEnum fillerType, string location, out UIAtlas spriteAtlas, out string spriteName)
	{
		Shuffle();
		for (int i = 0; i < shuffledItems.Count; ++i)
		{
			ItemDesc item = shuffledItems[i];
			if (item.fillerType == fillerType && item.VisibleAtLocation(location))
			{
				// Matching sprites cycle before any repeats. With matches A, B, C in shuffled
				// order, successive calls return A, B, C, A.
				shuffledItems.RemoveAt(i);	// move the found sprite to the end so it can be used the second time
				shuffledItems.Add(item);	// move the found sprite to the end so it can be used the second time
				spriteAtlas = GetAtlas(item.atlasIndex);
				spriteName = item.spriteName;
				return;
			}
		}
		// Reached when items is empty or when no item of this type passes its location filter.
		throw new Exception(string.Format("No sprite of type {0} found in group {1}", fillerType.ToString(), this.name));
	}
	
	// ---
	// Below are the auxiliary definitions
	// ---
	
	[Serializable]
	public class ItemDesc
	{
		// General information about the image.
		public int atlasIndex;
		public string spriteName;
		public FillerImageTypeEnum fillerType;
		
		// Filters that determine whether this image can appear on a given location or not.
		public FilterType filterType;
		public string filter;	// e.g. location names
		
		public enum FilterType {ExcludeLocations, OnlyAtLocations, OnlyAfterImage};
		
		public ItemDesc()
		{
			spriteName = string.Empty;
			fillerType = FillerImageTypeEnum.BigFiller;
		}
		
		public bool VisibleAtLocation(string location)
		{
			switch (filterType)
			{
			case FilterType.ExcludeLocations:
				// Split() with no arguments splits on whitespace, so the location must equal one
				// whole word. An empty filter means the image is visible everywhere.
				return string.IsNullOrEmpty(filter) || !filter.Split().Contains(location);
			case FilterType.OnlyAtLocations:
				// An empty filter means the image is visible nowhere.
				return !string.IsNullOrEmpty(filter) && filter.Split().Contains(location);
			case FilterType.OnlyAfterImage:
			// Any unlisted filter type gets this check too. Here filter holds an image name, not
			// locations.
			default:
				return !string.IsNullOrEmpty(filter) && LWApplication.GetInstance().CurrentGame.IsFullPageImageViewed(filter);
			}
		}
	}
	
	// ---
	// Auxiliary private properties.
	// ---
	
	static private string lastImageGroup;	// used to detect changes in the caller script and reinitialize the shuffled list then
	static private List<ItemDesc> shuffledItems;	// temporary collection
}
