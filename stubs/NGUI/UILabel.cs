// Stand-in for NGUI's UILabel (NGUI is absent): holds its text; nothing is drawn.
using UnityEngine;

public class UILabel : UIWidget
{
    [SerializeField]
    string mText = "";

    public string text
    {
        get { return mText; }
        set { mText = value ?? ""; }
    }
}
