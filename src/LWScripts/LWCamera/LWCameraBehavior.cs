/*
 * Abstract MonoBehaviour base whose subclasses each implement Init.
 */
using UnityEngine;

public abstract class LWCameraBehavior : MonoBehaviour
{
    public abstract void Init();
}
