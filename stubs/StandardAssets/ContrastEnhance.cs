// Stand-in for Unity Standard Assets' ContrastEnhance image effect (Image Effects package): a camera component that only holds its settings; nothing is rendered.
using UnityEngine;

public class ContrastEnhance : MonoBehaviour
{
    public float intensity = 0.5f;
    public float threshold = 0.0f;
    public float blurSpread = 1.0f;
}
