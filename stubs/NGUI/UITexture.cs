// Stand-in for NGUI's UITexture (NGUI is absent): a widget that holds its material; nothing is drawn.
public class UITexture : UIWidget
{
}
