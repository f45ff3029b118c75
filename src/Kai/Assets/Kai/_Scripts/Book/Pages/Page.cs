using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A class to represent a page in the book.  
/// </summary>
public class Page : MonoBehaviour
{
    /// <summary>
    /// The callback to be executed when we're done playing the animation.
    /// NOTE: Cahced from PlayIntroAnimation so that OnPageIntroAnimationEnded
    ///       (and overrides) have acces to this delegate without needing one
    ///       form of inheritance for async animations, and one for
    ///       synchronous animations.
    /// </summary>
    private System.Action onPageIntroAnimationEnded = null;

    #region magic numbers
    /// <summary>
    /// The randomized tiling dimensions.
    /// </summary>
    public Vector2 uvTilingSize = new Vector2(0.375f, 0.5f);

    /// <summary>
    /// Our maximum offset into the texture that we'll randomize.
    /// </summary>
    public Vector2 uvOffsetMaxAmount = new Vector2(0.624f, 0.5f);

    /// <summary>
    /// True whether or not we should randomize page textures on awake.
    /// </summary>
    public bool randomize = true;

    /// <summary>
    /// Multiplier factors based on being forward or backward facing.
    /// </summary>
    private float uvXMultiplier = 1.0f;
    private float uvYMultiplier = 1.0f;
    #endregion

    /// <summary>
    /// The page number.
    /// </summary>
    private int pageNumber;

    /// <summary>
    /// The fade animation count.
    /// </summary>
    private int fadeAnimationCount;

    /// <summary>
    /// The content root.
    /// </summary>
    protected Transform contentRoot;

    /// <summary>
    /// Our UV tiling and page offset.
    /// </summary>
    private Vector2 uvTiling;
    private Vector2 uvOffset;

    /// <summary>
    /// Our owned Material (NULL if we're using the prototype page mesh).
    /// </summary>
    private Material ownedMaterial;

    /// <summary>
    /// True if this page has already been seen by the player.
    /// </summary>
    private bool alreadySeen = false;

    /// <summary>
    /// True while this page holds the input bypass for its intro animation.
    /// </summary>
    private bool introInputBypassActive = false;

    /// <summary>
    /// Gets or sets the fade in time for this.
    /// </summary>
    /// <value>The fade in time.</value>
    public static float FadeInTime
    {
        get 
        {
            return LWApplication.GetInstance().Settings.GetFloat(
                "Book/Page/FadeInTime", 0.0f);
        }
    }

    /// <summary>
    /// Gets or sets the fade out time for this.
    /// </summary>
    /// <value>The fade out time.</value>
    public static float FadeOutTime
    {
        get
        {
            return LWApplication.GetInstance().Settings.GetFloat(
                "Book/Page/FadeOutTime", 0.0f);
        }
    }

    /// <summary>
    /// Gets the size of the local page.
    /// </summary>
    /// <value>The size of the local page.</value>
    public static Vector2 LocalPageSize
    {
        get 
        {
            string key = string.Format("Book/Page/LocalPageSize");
            return LWApplication.GetInstance().Settings.GetVector2(key,
                new Vector2());
        }
    }

    /// <summary>
    /// Our page animation trigger time.
    /// </summary>
    /// <value>The animation trigger time.</value>
    private float AnimationTriggerTime
    {
        get
        {
            string key = string.Format("Book/Page/AnimationTriggerTime");
            return LWApplication.GetInstance().Settings.GetFloat(key, 0.0f);
        }
    }

    /// <summary>
    /// Gets or sets the page number.
    /// </summary>
    /// <value>The pag number.</value>
    public int PageNumber 
    { 
        get { return pageNumber; } 
        set { pageNumber = value; } 
    }

    /// <summary>
    /// Gets or sets whether or not the page has already been seen.
    /// </summary>
    /// <value><c>true</c> if the page has already been seen; otherwise, <c>false</c>.</value>
    public bool AlreadySeen
    {
        get { return alreadySeen; }
        set { alreadySeen = value; }
    }

    /// <summary>
    /// Initializes content nodes with the "HideOnIntro" tag for animation
    /// </summary>
    /// <param name="animationEnded">
    /// A delegate to be executed after we're done playin our intro animation.
    /// </param>
    public IEnumerator PlayIntroAnimation(System.Action animationEnded)
    {
        // Cache the callback for when the animations have ended.
        onPageIntroAnimationEnded = animationEnded;

        PageInputBypass.Instance.Enable();
        // Lets OnDestroy give the bypass back if the page is destroyed before its intro finishes.
        introInputBypassActive = true;

        yield return null;

        // The skip handler is subscribed only after the one-frame yield. A click in the same frame
        // the bypass was enabled therefore cannot skip the intro.
        PageInputBypass.Instance.OnClickEventHandler += SkipIntroAnimationDelegate;

        UniTextBox[] textBoxes =
            contentRoot.parent.GetComponentsInChildren<UniTextBox>();
        for (int i = 0; i < textBoxes.Length; ++i)
        {
            UniTextBox textBox = textBoxes[i];
            textBox.deferRender = false;
        }

        // NOTE: Blendshape-based animations can have arbitrarily high start
        //       times, and we want everything to still finish at the same time
        //       as our lower-y-coord objects.
        //       
        //       To solve this, we'll normalize our animations between the start
        //       of the first animation and the end of the last animation, so
        //       there's no longer an arbitrary delay.
        Transform bookTransform = transform;
        float triggerTime = AnimationTriggerTime;
        float pageHeight = LocalPageSize.y;
        float animationStartTimeLimit = Mathf.Infinity;

        // Dictionary of content animations with their delayed start times.
        Dictionary<ContentAnimation, float> animStartTimes =
            new Dictionary<ContentAnimation, float>();

        // Find the content animations we want to animate, and how long they
        // should be animated for.
        ContentAnimation[] animations =
            contentRoot.parent.GetComponentsInChildren<ContentAnimation>();
        for (int i = 0; i < animations.Length; ++i)
        {
            ContentAnimation anim = animations[i];
            // Already visible items get no start time and are not counted toward
            // fadeAnimationCount.
            if (anim.IsHidden() == false)
            {
                // The animation is already visible.
                continue;
            }

            // There is an animation on this item ready to be played
            // Trigger the animation after a certain time period
            // Lower than half way on the page has no build time

            float buildUpTime = 0.0f;
            if (anim.startLocator != null)
            {
                Vector3 localPosition = 
                    bookTransform.InverseTransformPoint(
                        anim.startLocator.position);

                // Delay grows as the start locator sits lower on the page. With trigger time 2,
                // page height 1 and local y 0.25, the delay is 2 * (0.5 - 0.25) / 1 = 0.5s. Any y
                // at or above 0.5 gives zero or less, which the next line clamps to 0.
                buildUpTime = (triggerTime * 
                    ((0.5f - localPosition.y) / pageHeight));
                buildUpTime = (buildUpTime < 0.0f) ? 0.0f : buildUpTime;
            }

            animStartTimes.Add(anim, buildUpTime);
            // Tracks the smallest delay seen. It stays Infinity only when nothing was added, and
            // then the loop below does not run.
            animationStartTimeLimit = (buildUpTime < animationStartTimeLimit) ?
                buildUpTime : animationStartTimeLimit;
        }

        // Now perform the intro animations now with normalized start times.
        Dictionary<ContentAnimation, float>.KeyCollection.Enumerator iter =
            animStartTimes.Keys.GetEnumerator();
        while(iter.MoveNext())
        {
            ContentAnimation anim = iter.Current;
            // Subtracting the smallest delay makes the earliest animation start at once. Delays of
            // 0.3 and 0.8 become 0 and 0.5, so the last one still ends at the same moment relative
            // to the others.
            if (anim.PlayAnimation("Intro", OnContentIntroAnimationEnded, 
                animStartTimes[anim] - animationStartTimeLimit))
            {
                // Only animations that actually started are counted. Each one decrements this
                // count through OnContentIntroAnimationEnded, and the page finishes when it
                // reaches zero.
                fadeAnimationCount++;
            }
        }

        // If nothing started, no end callback will ever arrive. Without this the bypass would stay
        // enabled and the completion callback would never fire.
        if (fadeAnimationCount == 0)
        {
            SkipIntroAnimation(true);
        }
    }

    /// <summary>
    /// Sets contens with the "HideOnIntro" tag to be immidiately seen
    /// </summary>
    public virtual void SetContentSeen()
    {
        ContentAnimationPlayer player =
            new ContentAnimationPlayer(
                contentRoot.parent.gameObject, "Intro");
        player.SkipAnimation();
    }

    /// <summary>
    /// Awake this instance.
    /// 
    /// We initialize our UVTiling and UVOffset attributes here to prevent
    /// unnecessarily re-randomizing the page texture like we were
    /// before with LateUpdate.
    /// 
    /// We explicitly set the material null to prevent attempting to save
    /// them when a new level is loaded, and to ensure the Update() method
    /// knows to query the ownedMaterial for the page mesh.
    /// 
    /// We also ensure that the alreadySeen field is false here so it doesn't
    /// get saved inadvertently for the next time the page is reconstructed.
    /// </summary>
    protected void Awake()
    {
        fadeAnimationCount = 0;

        // Calculate flip offset from random.
        float offsetXScale = randomize ? UnityEngine.Random.Range(0.0f, 1.0f) : 0.0f;
        float offsetYScale = randomize ? UnityEngine.Random.Range(0.0f, 1.0f) : 0.0f;
        float flipXScale = randomize ? UnityEngine.Random.Range(0.0f, 1.0f) : 1.0f;
        float flipYScale = randomize ? UnityEngine.Random.Range(0.0f, 1.0f) : 1.0f;

        // Each axis is flipped with roughly even odds, and a negative tiling mirrors the texture.
        // When randomize is false, the flip scales are 1, so there is no flip and the offset is
        // zero.
        uvXMultiplier = (flipXScale > 0.5f) ? 1.0f : -1.0f;
        uvYMultiplier = (flipYScale > 0.5f) ? 1.0f : -1.0f;

        uvTiling.x = uvXMultiplier * uvTilingSize.x;
        uvTiling.y = uvYMultiplier * uvTilingSize.y;

        // The offset takes the same sign as the tiling. For example, a flipped X with an offset
        // scale of 0.5 gives tiling -0.375 and offset -0.5 * 0.624 = -0.312.
        uvOffset.x = uvXMultiplier * offsetXScale * uvOffsetMaxAmount.x;
        uvOffset.y = uvYMultiplier * offsetYScale * uvOffsetMaxAmount.y;

        ownedMaterial = null;
        alreadySeen = false;
    }

    /// <summary>
    /// Update this instance.
    /// 
    /// We'll instantiate and set our UV tiling and page offset on our page
    /// mesh page mesh texture prototype material -- but not our flip-page side
    /// meshes that have fixed, known textures associated with them.
    /// </summary>
    protected void Update()
    {
        // Skip if we own our own material.
        if (ownedMaterial != null)
        {
            return;
        }

        // Try to find the non-flip page mesh.
        Transform currentPageTransform = transform.FindChild("PageMesh");
        if (currentPageTransform != null &&
            currentPageTransform.renderer != null)
        {
            // Reading renderer.material gives this renderer its own material instance, which
            // OnDestroy destroys. Once it is set, Update returns early, so tiling is applied only
            // once. Until PageMesh is found, the search repeats every frame.
            ownedMaterial = currentPageTransform.renderer.material;
            ownedMaterial.mainTextureScale = uvTiling;
            ownedMaterial.mainTextureOffset = uvOffset;
        }
    }

    /// <summary>
    /// Raises the destroy event.
    /// 
    /// We need to clean out our material here to prevent memory leaks.
    /// </summary>
    protected void OnDestroy()
    {
        if (ownedMaterial != null)
        {
            Destroy(ownedMaterial);
        }

        // Releases only if this page still holds the bypass and the bypass instance still exists.
        if (introInputBypassActive && PageInputBypass.Instance != null)
        {
            ReleaseIntroInputBypass();
        }
    }

    /// <summary>
    /// Gives back the input bypass that this page held for its intro animation.
    /// </summary>
    private void ReleaseIntroInputBypass()
    {
        // Clears the flag first, then undoes both the Enable and the skip subscription made in
        // PlayIntroAnimation.
        introInputBypassActive = false;
        PageInputBypass.Instance.Disable();
        PageInputBypass.Instance.OnClickEventHandler -= SkipIntroAnimationDelegate;
    }

    protected void OnPress(bool isPressed)
    {
        if (!isPressed)
            return;
        // A press moves focus back to the book only from Scroll or ScrollModal. Releases are
        // ignored.
        if (BookstandFsm.Instance.CurrentFocus == BookstandFsm.FocusType.Scroll ||
            BookstandFsm.Instance.CurrentFocus == BookstandFsm.FocusType.ScrollModal)
            BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(
                BookstandFsm.FocusType.Book));
    }

    /// <summary>
    /// An overridable function to be called when the page intro animation ends.
    /// </summary>
    protected virtual void OnPageIntroAnimationEnded()
    {
    }

    /// <summary>
    /// A callback as an animation interface
    /// </summary>
    /// <param name="caller">The caller.</param>
    private void OnContentIntroAnimationEnded(ContentAnimation caller)
    {
        fadeAnimationCount--;

        if (fadeAnimationCount == 0)
        {
            // Completion is deferred one frame. The bypass is released before the subclass hook
            // runs, and the subclass hook runs before the cached callback.
            this.ExecuteOnNextFrame(
            () =>
            {
                ReleaseIntroInputBypass();

                this.OnPageIntroAnimationEnded();

                if (onPageIntroAnimationEnded != null)
                {
                    onPageIntroAnimationEnded();
                }
            });
        }
    }

    /// <summary>
    /// Skips the intro animation.
    /// 
    /// We need the noIntroPlayed param because the playable event handler
    ///      will ask us to skip it even when none has been played.
    /// </summary>
    /// <param name='noIntroPlayed'>
    /// True whether there was no intro animation that was played.
    /// </param>
    private void SkipIntroAnimation(bool noIntroPlayed)
    {
        // No content end callbacks will come on this path, so the page finishes directly here.
        if (noIntroPlayed) 
        {
            ReleaseIntroInputBypass();

            this.OnPageIntroAnimationEnded();
            if (onPageIntroAnimationEnded != null)
            {
                onPageIntroAnimationEnded();
            }
        } 
        else 
        {
            ContentAnimation[] animations =
                contentRoot.parent.GetComponentsInChildren<ContentAnimation>();

            foreach(ContentAnimation animation in animations)
            {
                // Try to play the animation INSTANTLY for hidden animations.
                if (animation.IsHidden())
                {
                    // A hidden item has to be started before it can be jumped to its end state. It
                    // is given the same end callback as the normal intro path.
                    if (animation.PlayAnimation("Intro", 
                                                OnContentIntroAnimationEnded))
                    {
                        animation.SkipCurrentAnimation();
                    }
                } 
                // Otherwise call SkipAnimation when it's already visible.
                else 
                {
                    // Visible items, including ones whose intro is still running, are forced to
                    // the end of "Intro".
                    animation.SkipAnimation("Intro");
                }
            }
        }
    }

    /// <summary>
    /// Called when a user interrupts the intro animation with a skip-tap.
    /// </summary>
    private void SkipIntroAnimationDelegate()
    {
        SkipIntroAnimation(false);
    }

    /// <summary>
    /// Returns child-root transforms with a tag name in the params list, or an
    /// empty collection if none specified.
    /// </summary>
    /// <returns>
    /// A collection of content transforms with the specified tags.
    /// </returns>
    /// <param name='tags'>
    /// The tags for the root transforms to search for.  Each params argument
    /// will be treated as its own "OR" type config, such that we'll add items
    /// with tag A OR items with tag B OR items with tag C, et al.
    /// </param>
    public List<Transform> GetContentsWithTag(params string[] tags)
    {
        List<Transform> results = new List<Transform>();
        // With no content root, the result is an empty list rather than an exception.
        if (contentRoot == null)
        {
            return results;
        }

        // Only the direct children of contentRoot are checked, not deeper descendants.
        foreach(Transform child in contentRoot)
        {
            // A child matches if its tag equals any of the given tags. Passing no tags always
            // yields an empty list.
            if (Array.IndexOf(tags, child.tag) != -1)
            {
                results.Add(child);
            }
        }

        return results;
    }
}
