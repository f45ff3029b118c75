using UnityEngine;

using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Logical model of a story page. Must be easily serializable.
/// </summary>
[Serializable]
[DoNotSerializePublic] // Using superclass logic
public class DynamicPageDescriptor
{
    #region Fields
    /// <summary>
    /// Automatic serializable enough for me.
    /// </summary>
    [SerializeThis]
    private string tag;
    
    /// <summary>
    /// Page number representation.
    /// </summary>
    [SerializeThis]
    private int pageNumber;
    
    /// <summary>
    /// Tells if this page has a break at its end.
    /// </summary>
    [SerializeThis]
    private bool hasBreak;
    
    /// <summary>
    /// Free space start position. E.g. for the text content type.
    /// </summary>
    [SerializeThis]
    private Vector3 freeSpaceStart;
    
    /// <summary>
    /// Indicates if this page has already been showed to the player.
    /// </summary>
    [SerializeThis]
    private bool alreadySeen;
    
    /// <summary>
    ///  Contains all page contents.
    /// </summary>
    [SerializeThis]
    private List<ContentDescriptor> pageContent;

    /// <summary>
    /// Type of formatting to be applied to this page.
    /// </summary>
    [SerializeThis]
    private DynamicPage.FormatType formatType;
    
    /// <summary>
    /// Story outcome node corresponding to this page.
    /// </summary>
    [SerializeThis]
    private string nodeId;

    /// <summary>
    /// Active graph location corresponding to this page.
    /// </summary>
    [SerializeThis]
    private string location;
    
    /// <summary>
    /// Active graph location mood corresponding to this page.
    /// </summary>
    [SerializeThis]
    private int locationMood;
    #endregion
    #region Properties
        /// <summary>
    /// Gets or sets the page identifier.
    /// </summary>
    public string Tag
    {
        // The tag defaults to an empty string, never null, after either constructor.
        get { return tag; }
        set { tag = value; }
    }
    
    /// <summary>
    /// Gets or sets the page number. The smaller the number, the earlier the page appears in a normal linear reading.
    /// </summary>
    public int PageNumber
    {
        get { return pageNumber; }
        set { pageNumber = value; }
    }
    
    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="DynamicPageDescriptor"/> has break.
    /// </summary>
    public bool HasBreak
    {
        get { return hasBreak; }
        set { hasBreak = value; }
    }
    
    /// <summary>
    /// Gets or sets the free space start.
    /// </summary>
    public Vector3 FreeSpaceStart
    {
        get { return freeSpaceStart; }
        set { freeSpaceStart = value; }
    }
    
    /// <summary>
    /// Gets or sets a value indicating whether this page was already showed to the player.
    /// </summary>
    public bool AlreadySeen
    {
        get { return alreadySeen; }
        set { alreadySeen = value; }
    }
    
    /// <summary>
    /// Gets the page content.
    /// </summary>
    public List<ContentDescriptor> PageContent
    {
        // There is no setter, so the list is filled in place. It stays null when the page was
        // built with onDeserialization true and nothing has assigned it yet.
        get { return pageContent; }
    }

    /// <summary>
    /// Gets or sets the type of format to be applied to this page.
    /// </summary>
    public DynamicPage.FormatType FormatType
    {
        get { return formatType; }
        set { formatType = value; }
    }

    /// <summary>
    /// Gets or sets the node identifier.
    /// </summary>
    public string NodeId
    {
        get { return nodeId; }
        set { nodeId = value; }
    }

    /// <summary>
    /// Gets or sets the location identifier.
    /// </summary>
    public string Location
    {
        get { return location; }
        set { location = value; }
    }
    
    /// <summary>
    /// Gets or sets the location mood identifier.
    /// </summary>
    public StorySchema.Mood LocationMood
    {
        // The mood is stored as an int and cast on every read. A stored number that no Mood member
        // names still comes back as that number rather than failing.
        get { return (StorySchema.Mood) locationMood; }
        // Writes are cast to int, so the serializer only ever sees the integer.
        set { locationMood = (int) value; }
    }
    #endregion

    #region At_initialize
    /// <summary>
    /// Default constructor, private to prevent initialization w/o deserialization logic.
    /// </summary>
    private DynamicPageDescriptor()
    {
        // Runs the same defaults as the public constructor but never creates pageContent.
        Init_();
    }
    
    /// <summary>
    /// Constructor to be used in <see cref="Serializer.Deserialize{T}(String, BindingFlags)"/> operations.
    /// Performs safe initializations on non-serializable properties.
    /// </summary>
    /// <param name="onDeserialization">Make sure to set this argument to <see cref="Serializer.DESERIALIZER_CTOR_TRUE"/>.</param>
    public DynamicPageDescriptor(bool onDeserialization)
    {
        // Scalar fields get defaults first, so any field the deserializer does not assign keeps
        // them.
        Init_();
        // With true, pageContent stays null for the deserializer to fill. With false, a fresh page
        // starts with an empty list.
        if(!onDeserialization)
        {
            this.pageContent = new List<ContentDescriptor>();
        }
    }
    #endregion

    #region Main methods
    #region Private methods
    //===================REGION SEPARATOR===================
    /// <summary>
    /// Used for deserializer build new objects of this class.
    /// </summary>
    private void Init_()
    {
        // Shared by both constructors. It leaves pageContent untouched, and the caller decides
        // whether it is allocated.
        this.tag = String.Empty;
        this.pageNumber = 0;
        this.hasBreak = false;
        this.freeSpaceStart = Vector3.zero;
        this.alreadySeen = false;
        // FormatType stays None until a caller or stored data sets one.
        this.formatType = DynamicPage.FormatType.None;
        this.nodeId = String.Empty;
        this.location = String.Empty;
        // Zero is read back as whichever Mood member has the value 0.
        this.locationMood = 0;
    }
    #endregion
    #endregion
}
