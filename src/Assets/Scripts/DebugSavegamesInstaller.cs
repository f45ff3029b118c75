/*
 * Removes its own game object as soon as Start runs.
 */
using UnityEngine;

public class DebugSavegamesInstaller : MonoBehaviour
{
    public TextAsset[] debugSavegames;

    void Start()
    {
        Destroy(gameObject);
    }
}
