// Stand-in for NGUI's UIButtonMessage (NGUI is absent): when its object is clicked, sends the named message to the target (its own object if none), with the clicked object as argument.
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
    public GameObject target;
    public string functionName;

    void OnClick()
    {
        if (enabled && !string.IsNullOrEmpty(functionName))
            (target != null ? target : gameObject).SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }
}
