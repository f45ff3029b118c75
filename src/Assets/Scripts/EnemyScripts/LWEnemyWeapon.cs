/*
 * Starts or stops every particle system under this object and switches the EnableOnIdleFx
 * components on or off with them, so a weapon's effects are silenced or restored as one group.
 */
using UnityEngine;

public class LWEnemyWeapon : MonoBehaviour {

	public SlashSeam slashSeam;

    public void DisableFxs()
    {
        // GetComponentsInChildren includes components on this object itself, but by default skips
        // inactive children.
        ParticleSystem[] disabledParticlesComponents = GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in disabledParticlesComponents)
        {
            ps.Stop();
        }

        EnableOnIdleFx[] disabledEnableFxComponents = GetComponentsInChildren<EnableOnIdleFx>();
        foreach (EnableOnIdleFx efx in disabledEnableFxComponents)
        {
            efx.enabled = false;
        }
    }

    public void EnableFxs()
    {
        ParticleSystem[] disabledParticlesComponents = GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in disabledParticlesComponents)
        {
            ps.Play();
        }

        EnableOnIdleFx[] disabledEnableFxComponents = GetComponentsInChildren<EnableOnIdleFx>();
        foreach (EnableOnIdleFx efx in disabledEnableFxComponents)
        {
			efx.enabled = true;
        }
    }
}
