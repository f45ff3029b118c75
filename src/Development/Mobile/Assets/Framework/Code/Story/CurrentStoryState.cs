using UnityEngine;

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

/// <summary>
/// Stores all relevant information to rebuild
/// the dynamic story flow of a state.
/// </summary>
[Serializable]
[DoNotSerializePublic] // Using superclass logic
public class CurrentStoryState : IDeserializationCallback
{
    #region Structures
    [Serializable]
    public struct ParagraphRemainder
    {
        public string text;
        public string imagePrefabName;

        public ParagraphRemainder(string text, string imagePrefabName)
        {
            this.text = text;
            this.imagePrefabName = imagePrefabName;
        }
    }
    #endregion

    #region Fields
    #region Reading-related fields
    /// <summary>
    /// Tells if this story progress is forcely invalid
    /// </summary>
    [SerializeThis]
    private bool forceInvalid;

    /// <summary>
    /// Identifier of the current story (graph) being read.
    /// </summary>
    [SerializeThis]
    private string storyId;

    /// <summary>
    /// List of all text bookmarks in the current story read so far.
    /// </summary>
    [SerializeThis]
    private List<StoryReadingState.Bookmark> storyBookmarks;

    /// <summary>
    /// Index of the current bookmark being read, relative to the bookmarks field list.
    /// </summary>
    [SerializeThis]
    private int currentBookmarkIndex;
    #endregion

    #region Rendering-related fields
    /// <summary>
    /// All page descriptors that belong to a layout of a story graph.
    /// </summary>
    [SerializeThis]
    private List<DynamicPageDescriptor> pageDescriptors;
    
    /// <summary>
    /// Text left to be rendered in the future, since the current page
    /// content finished.
    /// </summary>
    [SerializeThis]
    private ParagraphRemainder currentParagraphRemainder;
    
    /// <summary>
    /// Smallest page number stored in the cache. If the previous and the current page
    /// numbers are different, it means the layout cache prepend operation worked. In a future optimization,
    /// we can cache pages at normal order, and avoid cache inserting at first page position.
    /// </summary>
    [SerializeThis]
    private int smallestPageNumberInCache;
    
    /// <summary>
    /// Accounts for all text lines rendered so far.
    /// </summary>
    [SerializeThis]
    private int textLinesCounter;

    /// <summary>
    /// Page number of last page that contains a big image, i.e. an image that
    /// occupies more than three lines in the page.
    /// </summary>
    [SerializeThis]
    private int bigFillerImageLastLine;
    
    [SerializeThis]
    private string storyLanguageStr;
    [SerializeThis]
    private string storyFont;

    private SystemLanguage storyLanguage;
    #endregion
    #endregion
    #region Properties
    #region Reading-related properties
    /// <summary>
    /// Flags this layout as invalid, forcing a new one to be forged, the next
    /// time the story comes into picture.
    /// </summary>
    public bool ForceInvalid
    {
        get { return forceInvalid; }
        set { forceInvalid = value; }
    }

    /// <summary>
    /// Tells whether there's a valid layout to which the user can backlog. If
    /// a forced layout didn't happened since the since the intance creation time,
    /// the story comes from a savegame, so there's no story flow stored in
    /// memory/cache/savegame files.
    /// </summary>
    /// <returns><c>true</c> if this instance is valid; otherwise, <c>false</c>.</returns>
    public bool IsLayoutValid()
    {
        LWApplication app = LWApplication.GetInstance();
        bool retVal = true;
        
        retVal &= !forceInvalid;
        
        retVal &= (storyLanguage != SystemLanguage.Unknown &&
                   storyLanguage == app.SystemLanguage);
        
        retVal &= (!String.IsNullOrEmpty(storyFont) &&
                   storyFont == app.UserPrefs.GetString("Options/BookFont", String.Empty));
        
        return retVal;
    }
    
    /// <summary>
    /// Call me when a new layout is generated, so I can know more details about it
    /// </summary>
    public void UpdateLayoutMetadata()
    {
        LWApplication app = LWApplication.GetInstance();
        this.forceInvalid = false;
        
        this.SetStoryLanguage(app.SystemLanguage);
        
        this.storyFont = app.UserPrefs.GetString("Options/BookFont", String.Empty);
    }
    
    /// <summary>
    /// Gets or sets the story identifier.
    /// </summary>
    public string StoryId
    {
        get { return storyId; }
        set { storyId = value; }
    }

    /// <summary>
    /// Gets or sets the story bookmarks.
    /// </summary>
    public List<StoryReadingState.Bookmark> StoryBookmarks
    {
        get { return storyBookmarks; }
        set { storyBookmarks = value; }
    }

    /// <summary>
    /// Gets or sets the index of the current bookmark.
    /// </summary>
    public int CurrentBookmarkIndex
    {
        get { return currentBookmarkIndex; }
        set { currentBookmarkIndex = value; }
    }
    #endregion

    #region Rendering-related properties
    /// <summary>
    /// Gets or sets the page descriptors for the story graph being viewed.
    /// </summary>
    public List<DynamicPageDescriptor> PageDescriptors
    {
        get { return pageDescriptors; }
        set { pageDescriptors = value; }
    }

    /// <summary>
    /// Gets or sets the current paragraph remainder.
    /// </summary>
    public ParagraphRemainder CurrentParagraphRemainder
    {
        get { return currentParagraphRemainder; }
        set { currentParagraphRemainder = value; }
    }
    
    /// <summary>
    /// Gets or sets the smallest page number in cache.
    /// </summary>
    public int SmallestPageNumberInCache
    {
        get { return smallestPageNumberInCache; }
        set { smallestPageNumberInCache = value; }
    }
    
    /// <summary>
    /// Gets or sets the text lines counter.
    /// </summary>
    public int TextLinesCounter
    {
        get { return textLinesCounter; }
        set { textLinesCounter = value; }
    }

    /// <summary>
    /// Gets or sets the big filler image last line.
    /// </summary>
    public int BigFillerImageLastLine
    {
        get { return bigFillerImageLastLine; }
        set { bigFillerImageLastLine = value; }
    }
    #endregion
    #endregion

    #region At_initialize
    /// <summary>
    /// Private constructor forces usage of factory method.
    /// </summary>
    private CurrentStoryState() : base()
    {
        Init_();
    }
    
    /// <summary>
    /// Constructor specialized to work in tandem with custom deserialization.
    /// </summary>
    /// <param name="onDeserialization">Must be assigned the constant {@Serializer.DESERIALIZER_CTOR_TRUE}.</param>
    public CurrentStoryState(bool onDeserialization) : base()
    {
        Init_();
        if(!onDeserialization)
        {
            /// Not 'clean' way, but I'd like to avoid adding a Serializer dependency to this class
            LWApplication app = LWApplication.GetInstance();
            this.storyBookmarks = new List<StoryReadingState.Bookmark>();
            this.pageDescriptors = new List<DynamicPageDescriptor>();
            this.currentParagraphRemainder = new ParagraphRemainder(String.Empty, String.Empty);
            
            this.SetStoryLanguage(app.SystemLanguage);
            
            this.storyFont = app.UserPrefs.GetString("Options/BookFont", String.Empty);
        }
    }
    #endregion
    
    #region Interface methods
    #region IDeserializationCallback
    /// <summary>
    /// Callback method to be called on <see cref="Serializer"/>'s Deserialize
    /// implementation.
    /// </summary>
    /// <param name="sender">Serializer object.</param>
    public void OnDeserialization(object sender)
    {
        this.storyLanguage = (SystemLanguage) Enum.Parse(typeof(SystemLanguage), this.storyLanguageStr);
    }
    #endregion
    #endregion
    
    #region Main methods
    /// <summary>
    /// To String. Just informational.
    /// </summary>
    /// <returns>The string.</returns>
    public override string ToString()
    {
        return string.Format ("[CurrentStoryState: StoryId={0}, StoryBookmarks={1}, CurrentBookmarkIndex={2}, PageDescriptors={3}, CurrentParagraphRemainder={4}, SmallestPageNumberInCache={5}]", 
                              StoryId, StoryBookmarks, CurrentBookmarkIndex, PageDescriptors, CurrentParagraphRemainder, SmallestPageNumberInCache);
    }

    /// <summary>
    /// Ensures the logical consistency of <see cref="PageDescriptors"/> and
    /// <see cref="StoryBookmarks"/>. This method exists to minimize the risk
    /// of messing this story state objects because of inconsistency
    /// coming from rogue updates of pageDescriptors.
    /// </summary>
    public void FixPageDescriptors()
    {
        int i = storyBookmarks.Count;
        while (i < pageDescriptors.Count)
        {
            Log.LogWarning("Removing invalid page descriptor at index >= {0:d}", i);
            // Bug fix to prevent crash on restoring from a savegame while story
            // is undergoing unsafe fitting. pageDescriptors of this CurrentStoryState
            // must not bigger than storyBookmarks (due to storyline conflicts).
            pageDescriptors.RemoveAt(i);
        }
    }

    #region Private methods
    //===================REGION SEPARATOR===================
    /// <summary>
    /// Used for deserializer build new objects of this class.
    /// </summary>
    private void Init_()
    {
        this.forceInvalid = false;
        this.storyId = String.Empty;
        this.currentBookmarkIndex = 0;
        this.smallestPageNumberInCache = 0;
        this.textLinesCounter = 0;
        this.bigFillerImageLastLine = 0;
    }
    
    private void SetStoryLanguage(SystemLanguage lang)
    {
        this.storyLanguage = lang;
        this.storyLanguageStr = this.storyLanguage.ToString();
    }
    #endregion
    #endregion
}
