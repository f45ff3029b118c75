/*
 * Publishes the camera of the most recently awakened instance through a static property;
 * destroying any instance resets it to null.
 */
using UnityEngine;

public class LWTooltipCamera : MonoBehaviour {


    private static Camera instance = null;

    private void Awake()
    {
        instance = camera;
    }

    private void OnDestroy()
    {
        if (instance != null)
            instance = null;
    }

    public static Camera Instance
    {
        get
        {
            return instance;
        }
    }


}
