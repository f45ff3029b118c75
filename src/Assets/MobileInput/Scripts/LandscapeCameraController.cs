/*
 * An empty MonoBehaviour with no fields or methods, so attaching it does nothing.
 */
using UnityEngine;

public class LandscapeCameraController : MonoBehaviour
{
}
