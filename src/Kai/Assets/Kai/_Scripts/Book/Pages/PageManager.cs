using UnityEngine;

/// <summary>
/// A class that represents a page manager.
/// </summary>
public abstract class PageManager
{
    /// <summary>
    /// The empty left page.
    /// </summary>
    protected Transform emptyLeftPage;

    /// <summary>
    /// The previous page.
    /// </summary>
    protected Transform previousPage;

    /// <summary>
    /// The next page.
    /// </summary>
    protected Transform nextPage;

    /// <summary>
    /// Gets the current page.
    /// </summary>
    /// <returns>The current page.</returns>
    public abstract Transform CurrentPage { get; }

    /// <summary>
    /// Flips the forward.
    /// </summary>
    public abstract void FlipForward();

    /// <summary>
    /// Flips the backward.
    /// </summary>
    public abstract void FlipBackward();

    /// <summary>
    /// Initializes a new instance of the <see cref="PageManager"/> class.
    /// </summary>
    public PageManager()
    {
        emptyLeftPage = GameObject.Find("EmptyLeftPageRoot").transform;

        previousPage = null;
        nextPage = null;
    }

    /// <summary>
    /// Instantiates the page.
    /// </summary>
    /// <returns>The page.</returns>
    /// <param name="prefab">Prefab.</param>
    /// <param name="instanceName">Instance name.</param>
    protected static T InstantiatePage<T>(GameObject prefab, string instanceName) where T : Component
    {
        GameObject instance = (GameObject)GameObject.Instantiate(prefab);
        instance.name = instanceName;
        return instance.GetComponent<T>();
    }

    /// <summary>
    /// Gets the empty left page.
    /// </summary>
    /// <value>The empty left page.</value>
    public Transform EmptyLeftPage { get { return emptyLeftPage; } }

    /// <summary>
    /// Gets the next page.
    /// </summary>
    /// <value>The next page.</value>
    public Transform NextPage { get { return nextPage; } }

    /// <summary>
    /// Gets the previous page.
    /// </summary>
    /// <value>The previous page.</value>
    public Transform PreviousPage { get { return previousPage; } }

    public virtual void ReleaseUnityResources()
    {
        if (previousPage != null)
        {
            previousPage.parent = null;
            GameObject.Destroy(previousPage.gameObject);
        }

        if (nextPage != null)
        {
            nextPage.parent = null;
            GameObject.Destroy(nextPage.gameObject);
        }
    }
}
