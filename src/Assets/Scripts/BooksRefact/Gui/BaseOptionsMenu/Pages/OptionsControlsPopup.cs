using UnityEngine;

// Represents the popup for accessing Options/Controls
public class OptionsControlsPopupController : PopupController
{
    public GameObject inputBypass;
    public OptionButton resetButton;
    public GameObject pressKeyFrame;
    public GameObject invalidKeyFrame;
    public KeyEventComponent keyEventComponent;
    public GameObject keyElementsRoot;
}
