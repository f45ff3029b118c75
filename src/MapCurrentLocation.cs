using System.Collections;
using UnityEngine;

/// <summary>
/// The current location object on the Map.
/// </summary>
[RequireComponent(typeof(Animation))]
[ExecuteInEditMode]
public class MapCurrentLocation : MonoBehaviour
{
    /// <summary>
    /// Background highlighted icon.
    /// </summary>
    private UISprite iconHi;

    /// <summary>
    /// Meditation pivot.
    /// </summary>
    private Transform meditationPivot;

    /// <summary>
    /// Meditation button root.
    /// </summary>
    private GameObject meditationRoot;

    /// <summary>
    /// The meditation rollback position.
    /// </summary>
    private Vector3 startPosition;
    
    /// <summary>
    /// Meditation button tap callback.
    /// </summary>
    private System.Action meditationCallback;

    /// <summary>
    /// Highlighted state.
    /// </summary>
    private bool highlighted;

    /// <summary>
    /// Meditation highlight value changed from animation.
    /// </summary>
    [HideInInspector]
    public float meditationHighlight;

    /// <summary>
    /// Start this instance.
    /// </summary>
    private void Start()
    {
        iconHi = transform.Find("iconroot/spriteroot/iconhi").GetComponent<UISprite>();
        meditationPivot = transform.Find("iconroot/meditationpivot");
        meditationRoot = meditationPivot.Find("meditationroot").gameObject;
        startPosition = meditationRoot.transform.localPosition;
        meditationRoot.SetActive(false);
        UIEventListener listener = UIEventListener.Get(meditationRoot);
        listener.onClick = OnMeditationButtonClicked;
        listener.onPress = OnMeditationButtonPress;
    }

    /// <summary>
    /// Set highlight transiton.
    /// </summary>
    /// <param name="high">If set to <c>true</c> high.</param>
    public YieldInstruction SetHighlighted(bool high)
    {
        if (highlighted != high)
        {
            highlighted = high;
            return 
            (
                highlighted 
                ?
                TimeManager.AnimateValueRealTime(this, 0.5f, true,
                    t => iconHi.alpha = t)
                :
                TimeManager.AnimateValueRealTime(this, 0.5f, true, 
                    t => iconHi.alpha = 1 - t)
            );
        }
        else return new WaitForSeconds(0.0f);
    }

    /// <summary>
    /// Show the meditation button.
    /// </summary>
    /// <param name="callback">Callback called when the tap.</param>
    /// <param name="rotation">The icon rotation.</param>
    public void ShowMeditationButton(System.Action callback, float rotation)
    {
        if (callback == null)
        {
            Log.LogError("callback should not be null");
            return;
        }
        if (meditationCallback == null)
        {
            meditationPivot.localRotation = Quaternion.Euler(0, 0, -rotation);
            meditationPivot.Find("meditationroot/foreground").localRotation = Quaternion.Euler(0, 0, rotation);
            meditationRoot.SetActive(true);
            meditationHighlight = 1;
            StartCoroutine(UpdateMeditationHighlight());
            meditationRoot.transform.localPosition = startPosition;
            animation.Play("MapMeditationRestore");
            animation.PlayQueued("MapMeditationIdle");
        }
        else if (!animation.isPlaying)
        {
            animation.Play("MapMeditationIdle");
        }
        meditationCallback = callback;
    }

    /// <summary>
    /// Hide the meditation button.
    /// </summary>
    public void HideMeditationButton()
    {
        if (meditationCallback != null)
        {
            meditationCallback = null;
            animation.CrossFade("MapMeditationShrink");
            TimeManager.WaitForRealTimeSeconds(this, 0.5f, () =>
                {
                    if (meditationCallback == null)
                    {
                        meditationRoot.SetActive(false);
                    }
                });
        }
    }

    /// <summary>
    /// Animate the meditation hightlight icon.
    /// </summary>
    /// <returns>Monobehaviour coroutine.</returns>
    private IEnumerator UpdateMeditationHighlight()
    {
        var meditationIconHi = meditationRoot.transform.Find("background/iconhi").GetComponent<UISprite>();
        meditationIconHi.gameObject.SetActive(true);
        while (meditationHighlight > 0)
        {
            meditationIconHi.alpha = meditationHighlight;
            yield return null;
        }
        meditationIconHi.alpha = 0;
        meditationIconHi.gameObject.SetActive(false);
    }

    /// <summary>
    /// Called when the meditation button is clicked.
    /// </summary>
    /// <param name="button">Button.</param>
    private void OnMeditationButtonClicked(GameObject button)
    {
        if (meditationCallback != null)
        {
            meditationCallback();
        }
    }

    /// <summary>
    /// Called when the meditation button is pressed.
    /// </summary>
    /// <param name="button">Button.</param>
    /// <param name="pressed">If set to <c>true</c> pressed.</param>
    private void OnMeditationButtonPress(GameObject button, bool pressed)
    {
        var meditationIconPress = meditationRoot.transform.Find("background/iconpress").gameObject;
        meditationIconPress.SetActive(pressed);
    }
}
