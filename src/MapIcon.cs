using System.Collections;
using UnityEngine;

/// <summary>
/// Map icon.
/// </summary>
[RequireComponent(typeof(Animation))]
public class MapIcon : MonoBehaviour 
{
    /// <summary>
    /// Side.
    /// </summary>
    public enum Side
    {
        CenterLeft,
        CenterRight,
        Left,
        Right
    }

    /// <summary>
    /// Size.
    /// </summary>
    public enum Size
    {
        Big,
        Small
    }

    /// <summary>
    /// Root.
    /// </summary>
    private Transform iconRoot;

    /// <summary>
    /// Icon.
    /// </summary>
    private UISprite icon;

    /// <summary>
    /// Icon highlighted.
    /// </summary>
    private UISprite iconHi;

    /// <summary>
    /// Side.
    /// </summary>
    private Side side;

    /// <summary>
    /// Size.
    /// </summary>
    private Size size;

    /// <summary>
    /// Offset when big.
    /// </summary>
    public Vector3 offsetWhenBig;

    /// <summary>
    /// Offset when little.
    /// </summary>
    public Vector3 offsetWhenLittle;

    /// <summary>
    /// Update the icons.
    /// </summary>
    public bool updateIcons;

    /// <summary>
    /// Flag for appeared.
    /// </summary>
    private bool appeared;

    /// <summary>
    /// Find a component in a child transform.
    /// </summary>
    /// <param name="t">Transform.</param>
    /// <param name="name">Name.</param>
    /// <returns>Component.</returns>
    private static Type FindComponent<Type>(Transform t, string name) where Type : Component
    {
        var subT = t.Find(name);
        return subT != null ? subT.GetComponent<Type>() : null;
    }

    /// <summary>
    /// Awake.
    /// </summary>
    private void Awake()
    {
        iconRoot = transform.Find("iconroot");
        icon = FindComponent<UISprite>(iconRoot, "spriteroot/icon");
        iconHi = FindComponent<UISprite>(iconRoot, "spriteroot/iconhi");
        animation["MapIconIdle"].layer = 100;
        animation["MapIconShrinkIdle"].layer = 100;
        appeared = false;
    }

    /// <summary>
    /// Raises the enable event.
    /// </summary>
    private void OnEnable()
    {
        if (appeared)
        {
            switch (size)
            {
            case Size.Big:
                animation.PlayQueued("MapIconIdle");
                break;
            case Size.Small:
                animation.PlayQueued("MapIconShrinkIdle");
                break;
            }
        }
    }

    /// <summary>
    /// Update.
    /// </summary>
    private void Update()
    {
        if (updateIcons)
        {
            icon.MarkAsChanged();
            if (iconHi != null)
            {
                iconHi.MarkAsChanged();
            }
        }
    }

    /// <summary>
    /// Get position depending on side.
    /// </summary>
    /// <returns>Position offset.</returns>
    private Vector3 GetPosition()
    {
        var offset = size == Size.Big ? offsetWhenBig : offsetWhenLittle;
        switch (side)
        {
        case Side.Left:
            offset.x = -offset.x;
            break;
        case Side.Right:
            break;
        case Side.CenterLeft:
        case Side.CenterRight:
            if (size == Size.Big)
            {
                offset.x = 0;
            }
            break;
        }
        return offset;
    }

    /// <summary>
    /// Appear in the page.
    /// </summary>
    /// <param name="side">Side where the icon will be positioned.</param>
    /// <param name="size">The icon size.</param>
    public void Appear(Side side, Size size)
    {
        this.side = side;
        this.size = size;
        iconRoot.localPosition = GetPosition();
        appeared = true;
        switch (size)
        {
        case Size.Big:
            animation.Play("MapIconAppear");
            animation.PlayQueued("MapIconIdle");
            break;
        case Size.Small:
            iconHi.alpha = 0;
            animation.Play("MapIconShrink");
            animation.PlayQueued("MapIconShrinkIdle");
            break;
        }
    }

    /// <summary>
    /// Disappear in the page.
    /// </summary>
    /// <param name="withSfx">Play sound effect.</param>
    public void Disappear(bool withSfx)
    {
        appeared = false;
        animation.Play("MapIconDisappear");

        // Don't play sound here. this is to long to wait when Disappear is called.
        // this will make it muddy when used for choosing a new paragraph when using a map.
    }

    /// <summary>
    /// Move the icon backt and forth from two sides.
    /// </summary>
    /// <param name="s">New side.</param>
    public YieldInstruction MoveToSide(Side s)
    {
        side = s;
        return StartCoroutine(UpdatePosition());
    }
    
    /// <summary>
    /// Shrink the icon.
    /// </summary>
    public YieldInstruction Shrink()
    {
        if (size == Size.Big)
        {
            animation.Play("MapIconShrink");
            animation.StopLoopingAnimationsAtEndOfLoop();
            animation.PlayQueued("MapIconShrinkIdle");
            size = Size.Small;
            return StartCoroutine(UpdatePosition());
        }
        else return new WaitForSeconds(0.0f);
    }

    /// <summary>
    /// Restore the icon.
    /// </summary>
    public YieldInstruction Restore()
    {
        if (size == Size.Small)
        {
            animation.Play("MapIconRestore");
            animation.StopLoopingAnimationsAtEndOfLoop();
            animation.PlayQueued("MapIconIdle");
            size = Size.Big;
            return StartCoroutine(UpdatePosition());
        }
        else return new WaitForSeconds(0.0f);
    }

    /// <summary>
    /// Update the position.
    /// </summary>
    /// <returns>Coroutine enumerator.</returns>
    private IEnumerator UpdatePosition()
    {
        var posBefore = iconRoot.localPosition;
        var posAfter = GetPosition();
        const float duration = 0.5f;
        float time = 0.0f;
        while (time < duration)
        {
            var pos = Vector3.Lerp(posBefore, posAfter, time / duration);
            iconRoot.localPosition = pos;
            yield return null;
            time += Time.deltaTime;
        }
        iconRoot.localPosition = posAfter;
    }
}
