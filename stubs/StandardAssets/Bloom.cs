// Stand-in for Unity Standard Assets' Bloom image effect (Image Effects package): a camera component that only holds its settings; nothing is rendered.
using UnityEngine;

public class Bloom : MonoBehaviour
{
    public float bloomIntensity = 0.5f;
    public float bloomThreshold = 0.5f;
}
