/*
 * Draws a two-layer caption, a black shadow under a light label, over the final credits, sized to
 * stay consistent across resolutions. Start sets up both GUI styles, or removes the component
 * unless keepAlive was already set to true. OnGUI then draws captionString on each repaint while
 * it is not empty.
 */
using UnityEngine;

public class FinalCreditsSettings : MonoBehaviour {
    public string layerName;
    public Vector3 positionOffset;
    public Vector3 localScale;
    public float scrollSpeed;
    public GameObject finalCreditsOnly;
    public Transform creditsEndLocator;

    [HideInInspector]
    public string captionString;
    [HideInInspector]
    public bool keepAlive;

    private float fontSizeCorrection;   // cancels out text scaling to make it consistent across all resolutions

    private GUIStyle captionLabelStyle;
    private GUIStyle captionShadowStyle;

    // Use this for initialization
    void Start () {
        if (keepAlive == false)
        {
            Destroy(this);
            return;
        }

        LWApplication app = LWApplication.GetInstance();

        // The 42 base size is scaled by fontSizeCorrection below. For example, if a 42-size "F"
        // measures 42 pixels on a 1080-pixel-high screen, the correction is 0.04 / (42 / 1080) ≈
        // 1.03 and the font becomes 43.
        const float baseFontSize = 42;

        captionLabelStyle = new GUIStyle();
        captionLabelStyle.normal.textColor = new Color(225.0f / 255.0f, 207.0f / 255.0f, 185.0f / 255.0f, 1.0f);
        captionLabelStyle.fontSize = Mathf.RoundToInt(baseFontSize);
        captionLabelStyle.alignment = TextAnchor.MiddleCenter;

        // Compute correct font size on the screen, standardized to the screen height in 1080p, or 42.
        Vector2 screenHeight = captionLabelStyle.CalcSize(new GUIContent("F"));
        fontSizeCorrection = 0.04f / (screenHeight.y / app.ScreenHeight);

        captionLabelStyle.fontSize = Mathf.RoundToInt(baseFontSize * fontSizeCorrection);
        // The shadow copies the label style after the corrected size is set, so both share the
        // same size before the 0.9 reduction below.
        captionShadowStyle = new GUIStyle(captionLabelStyle);
        captionShadowStyle.normal.textColor = Color.black;


        captionLabelStyle.fontSize = Mathf.RoundToInt(captionLabelStyle.fontSize * 0.9f);
        captionLabelStyle.alignment = TextAnchor.MiddleRight;

        captionShadowStyle.fontSize = Mathf.RoundToInt(captionShadowStyle.fontSize * 0.9f);
        captionShadowStyle.alignment = TextAnchor.MiddleRight;
    }

    void OnGUI()
    {
        // Drawing only on Repaint skips the layout and input passes of OnGUI. An empty caption
        // draws nothing.
        if (Event.current.type == EventType.Repaint && !string.IsNullOrEmpty(captionString))
        {
	        LWApplication app = LWApplication.GetInstance();
			
	        const float captionWidth = 0.45f;
			const float captionHeight = 0.1f;
			const float offsetY = 0.05f;
			float currentScreenWidth = captionWidth * app.ScreenWidth;
			float currentScreenHeight = captionHeight * app.ScreenHeight;
			float offsetX = 0.5f * app.ScreenWidth;
			float offsetYPos = app.ScreenHeight * offsetY;

	        // The shadow is offset 3 and 4 corrected pixels right and down and drawn first so that
	        // the label covers it. The rect spans 50% to 95% of the screen width, and MiddleRight
	        // alignment puts the text's end at 95%.
	        Rect captionRect = new Rect(offsetX + 3 * fontSizeCorrection, offsetYPos + 4 * fontSizeCorrection, currentScreenWidth, currentScreenHeight);
	        GUI.Label(captionRect, captionString, captionShadowStyle);
	        
	        captionRect = new Rect(offsetX, offsetYPos, currentScreenWidth, currentScreenHeight);
	        GUI.Label(captionRect, captionString, captionLabelStyle);
        }
    }
}
