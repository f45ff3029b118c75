/*
 * Three iTween sample behaviours: one moves its object and one rotates it, each looping back and
 * forth with an ease and a start delay, and one draws an IMGUI label with a button that opens a
 * web page.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class MoveSample : MonoBehaviour
{
    void Start()
    {
        // MoveBy shifts 2 units on x from the current position; pingPong then plays it forward and
        // back repeatedly.
        iTween.MoveBy(gameObject, iTween.Hash("x", 2, "easeType", "easeInOutExpo", "loopType", "pingPong", "delay", .1));
    }
}

public class RotateSample : MonoBehaviour
{
    void Start()
    {
        iTween.RotateBy(gameObject, iTween.Hash("x", .25, "easeType", "easeInOutBack", "loopType", "pingPong", "delay", .4));
    }
}

public class SampleInfo : MonoBehaviour
{
    /// <summary>
    /// OnGUI may run several times per frame, so the whole layout is rebuilt on each call.
    /// </summary>
    void OnGUI()
    {
        GUILayout.Label(
			"iTween can spin, shake, punch, move, handle audio, fade color and transparency \nand much more with each task needing only one line of code."
        );
        GUILayout.BeginHorizontal();
		GUILayout.Label("iTween works with C#, JavaScript and Boo. For full documentation and examples visit:");
        if (GUILayout.Button("http://itween.pixelplacement.com"))
        {
            Application.OpenURL("http://itween.pixelplacement.com");
        }
        GUILayout.EndHorizontal();
    }
}
