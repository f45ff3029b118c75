// Stand-in for NGUI's UICheckbox (NGUI is absent): a toggle, optionally in a radio group; a click flips it and its change is sent as functionName (OnActivate) to its event receiver, as NGUI does; the check sprite fades in or out.
using UnityEngine;

public class UICheckbox : MonoBehaviour
{
    public UISprite checkSprite;
    public bool startsChecked = true;
    public Transform radioButtonRoot;
    public bool optionCanBeNone;
    public GameObject eventReceiver;
    public string functionName = "OnActivate";

    bool mChecked = true;
    bool mStarted;

    public bool isChecked
    {
        get { return mChecked; }
        set
        {
            if (radioButtonRoot == null || value || optionCanBeNone || !mStarted)
                Set(value);
        }
    }

    void Awake()
    {
        if (checkSprite != null)
            checkSprite.alpha = startsChecked ? 1f : 0f;
    }

    void Start()
    {
        if (eventReceiver == null)
            eventReceiver = gameObject;
        mChecked = !startsChecked;
        mStarted = true;
        Set(startsChecked);
    }

    void OnClick()
    {
        if (enabled)
            isChecked = !isChecked;
    }

    void Set(bool state)
    {
        if (!mStarted)
        {
            mChecked = state;
            startsChecked = state;
            if (checkSprite != null)
                checkSprite.alpha = state ? 1f : 0f;
            return;
        }
        if (mChecked == state)
            return;
        if (radioButtonRoot != null && state)
        {
            foreach (UICheckbox other in radioButtonRoot.GetComponentsInChildren<UICheckbox>(true))
                if (other != this && other.radioButtonRoot == radioButtonRoot)
                    other.Set(false);
        }
        mChecked = state;
        if (checkSprite != null)
            TweenAlpha.Begin(checkSprite.gameObject, 0.15f, mChecked ? 1f : 0f);
        if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
            eventReceiver.SendMessage(functionName, mChecked, SendMessageOptions.DontRequireReceiver);
    }
}
