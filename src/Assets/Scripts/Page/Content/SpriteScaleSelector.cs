/*
 * On start, picks one of two x/y scale presets by the page's local width, keeping the z scale.
 */
using UnityEngine;

public class SpriteScaleSelector : MonoBehaviour {

    public Vector2 ThreeFourths = new Vector2(128, 128);
    public Vector2 TwoThirds = new Vector2(128, 128);

    void Start() {
        Vector3 localScale = transform.localScale;
        if (Mathf.Approximately(Page.LocalPageSize.x, 3f))
        {
            localScale.x = ThreeFourths.x;
            localScale.y = ThreeFourths.y;
        }
        else if (Mathf.Approximately(Page.LocalPageSize.x, 2f))
        {
            localScale.x = TwoThirds.x;
            localScale.y = TwoThirds.y;
        }
        else
        {
            // Any width besides 3 or 2 throws here, so the scale stays unchanged.
            throw new System.Exception("Unknown page size!");
        }
        transform.localScale = localScale;
    }
}
