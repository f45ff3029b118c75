// Stand-in for NGUI's TweenAlpha (NGUI is absent): tweens the alpha of its panel, or else of its widget.
using UnityEngine;

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    public float alpha
    {
        get
        {
            UIPanel panel = GetComponent<UIPanel>();
            if (panel != null)
                return panel.alpha;
            UIWidget widget = GetComponentInChildren<UIWidget>();
            return widget != null ? widget.alpha : 0f;
        }
        set
        {
            UIPanel panel = GetComponent<UIPanel>();
            if (panel != null)
            {
                panel.alpha = value;
                return;
            }
            UIWidget widget = GetComponentInChildren<UIWidget>();
            if (widget != null)
                widget.alpha = value;
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        alpha = Mathf.Lerp(from, to, factor);
    }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha tween = Begin<TweenAlpha>(go, duration);
        tween.from = tween.alpha;
        tween.to = alpha;
        if (duration <= 0f)
        {
            tween.Sample(1f, true);
            tween.enabled = false;
        }
        return tween;
    }
}
