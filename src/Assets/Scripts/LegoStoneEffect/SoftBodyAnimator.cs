/*
 * Each frame accumulates time scaled by timeFactorX and sends it with timeFactorY to the
 * renderer's _TimeFactors shader vector.
 */
using UnityEngine;

public class SoftBodyAnimator : MonoBehaviour
{
    public float timeFactorX;
    public float timeFactorY;
    private float time;
    private MaterialPropertyBlock block;

    void Update()
    {
        time += timeFactorX * Time.deltaTime;
        block = block.AllocateOrClear();
        block.AddVector("_TimeFactors",new Vector4(time,timeFactorY,0,0));
        renderer.SetPropertyBlock(block);
    }
}
