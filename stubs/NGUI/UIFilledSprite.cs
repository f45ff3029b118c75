// Stand-in for NGUI's UIFilledSprite (NGUI is absent): a UISprite of type Filled; nothing is drawn.
public class UIFilledSprite : UISprite
{
    public override Type type
    {
        get { return Type.Filled; }
        set { }
    }
}
