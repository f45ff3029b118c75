/*
 * A blob shadow that in each LateUpdate takes the followed transform's x and z and sits just above
 * the followed root's y, destroying itself once the followed transform is gone. Its alpha moves
 * toward the target set by SetVisible at a speed derived from the fade time. MakeShadow hands the
 * shadow back inactive, so the caller activates it.
 */
using UnityEngine;

public class SimpleShadow : MonoBehaviour
{
    public Transform follow;
    public float height = 1.0f;

    private Renderer shadowRenderer;
    private float alpha = 1.0f;
    private float targetAlpha = 1.0f;
    private float fadeSpeed;

    public static SimpleShadow MakeShadow(Transform follow, float scale, float height, bool forced)
    {
        // Made only at quality level 0 unless forced; otherwise, or with nothing to follow, the
        // result is null.
        if (follow == null || (!forced && QualitySettings.GetQualityLevel() > 0))
        {
            return null;
        }

        GameObject shadowPrefab = Resources.Load("Combat/Prefabs/SimpleShadow") as GameObject;
        // Without the prefab an empty object is used; it has no renderer, so fades have no visible
        // effect.
        GameObject shadowObject = shadowPrefab != null ? (GameObject)Object.Instantiate(shadowPrefab) : new GameObject("SimpleShadow");
        shadowObject.transform.localScale = new Vector3(scale, scale, scale);

        SimpleShadow shadow = shadowObject.GetComponent<SimpleShadow>();
        if (shadow == null)
        {
            shadow = shadowObject.AddComponent<SimpleShadow>();
        }
        shadow.follow = follow;
        shadow.height = height;
        shadowObject.SetActive(false);
        return shadow;
    }

    void Awake()
    {
        shadowRenderer = GetComponentInChildren<Renderer>();
    }

    void LateUpdate()
    {
        if (follow == null)
        {
            Destroy(gameObject);
            return;
        }

        Vector3 position = follow.position;
        // The height is counted in hundredths: height 1 lifts the shadow 0.01 above the root.
        position.y = follow.root.position.y + 0.01f * height;
        transform.position = position;

        if (alpha != targetAlpha)
        {
            // Example: SetVisible with fadeTime 0.5 gives a speed of 2, so a full fade takes half
            // a second; fadeTime 0 uses float.MaxValue and jumps in one frame.
            alpha = Mathf.MoveTowards(alpha, targetAlpha, fadeSpeed * Time.deltaTime);
            if (shadowRenderer != null)
            {
                Color color = shadowRenderer.material.color;
                color.a = alpha;
                shadowRenderer.material.color = color;
            }
        }
    }

    public void SetVisible(bool visible, float fadeTime)
    {
        targetAlpha = visible ? 1.0f : 0.0f;
        fadeSpeed = fadeTime > 0.0f ? 1.0f / fadeTime : float.MaxValue;
    }
}
