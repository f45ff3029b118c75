// Stand-in for NGUI's UIWidget (NGUI is absent): the base of the widgets; holds colour, alpha, depth and pivot; nothing is drawn.
using UnityEngine;

/// <summary>
/// The setters only store values, and MakePixelPerfect and MarkAsChanged do nothing, whereas NGUI's
/// widget marks itself changed for redrawing.
/// </summary>
public abstract class UIWidget : MonoBehaviour
{
    public enum Pivot
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight
    }

    [SerializeField]
    protected Color mColor = Color.white;

    [SerializeField]
    protected Pivot mPivot = Pivot.Center;

    [SerializeField]
    protected int mDepth;

    [SerializeField]
    protected Material mMat;

    public Color color
    {
        get { return mColor; }
        set { mColor = value; }
    }

    public float alpha
    {
        get { return mColor.a; }
        set { mColor.a = value; }
    }

    public Pivot pivot
    {
        get { return mPivot; }
        set { mPivot = value; }
    }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    public virtual Material material
    {
        get { return mMat; }
        set { mMat = value; }
    }

    public virtual void MakePixelPerfect()
    {
    }

    public virtual void MarkAsChanged()
    {
    }
}
