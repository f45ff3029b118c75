/*
 * Drives a prefab's visual effects as one unit. Awake gathers the particle systems, legacy
 * particle systems, trail renderers and animations beneath this object, then loads and attaches
 * extra effect prefabs chosen by the current quality level. Execute, StopLooping, StopAll and
 * DeactivateAll act on those gathered lists and forward the same call to each clone. IsPlaying
 * reports whether any piece on this object, not its clones, is still active. The isShurikenPlaying
 * flags pair with particleSystems by index, so both lists must keep the same length.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Per-enemy-type adjustment: offset is added to the local position, and scale multiplies both the
/// local scale and each particle system's start size.
/// </summary>
[System.Serializable]
public class LWGfxOverride
{
    public EnemyType enemyType;
    public Vector3 offset;
    public float scale;
}

/// <summary>
/// An extra effect prefab that is loaded by gfxPrefabName and attached only when the quality level
/// passes the mode test; for example, GreaterThanOrEqualTo with qualityLevel 3 attaches it at
/// levels 3 and up.
/// </summary>
[System.Serializable]
public class GfxLOD
{
    public Mode mode;
    public int qualityLevel;
    public string gfxPrefabName;

    public enum Mode
    {
        GreaterThanOrEqualTo,
        LessThanOrEqualTo,
    }
}

public class LWGfx : MonoBehaviour
{
    public LWGfxOverride[] gfxOverrides;

    public GfxLOD[] gfxLODs;

    private List<ParticleSystem> particleSystems;
    private List<LegacyParticleSystem> legacyParticleSystems;
    private List<TrailRenderer> trailRenderers;
    private List<Animation> animations;
    /// <summary>
    /// Entry i belongs to particleSystems[i]. For looping systems this flag, not isPlaying, decides
    /// whether Execute restarts them and whether IsPlaying counts them.
    /// </summary>
    private bool[] isShurikenPlaying;

    /// <summary>
    /// Other instances that receive every Execute and stop call made on this one; they are filled
    /// in from outside this class.
    /// </summary>
    [HideInInspector]
    public List<LWGfx> clones;

    public string GetName()
    {
        return gameObject.name;
    }

    public void Awake()
    {
        particleSystems = new List<ParticleSystem>();
        legacyParticleSystems = new List<LegacyParticleSystem>();
        trailRenderers = new List<TrailRenderer>();
        animations = new List<Animation>();

        particleSystems.AddRange(GetComponentsInChildren<ParticleSystem>());
        legacyParticleSystems.AddRange(GetComponentsInChildren<LegacyParticleSystem>());
        trailRenderers.AddRange(GetComponentsInChildren<TrailRenderer>());
        animations.AddRange(GetComponentsInChildren<Animation>());

        Transform myTransform = transform;
        // The quality level is read once, so the LOD prefabs are chosen only at Awake.
        int qualityLevel = QualitySettings.GetQualityLevel();
        for (int i = 0; i < gfxLODs.Length; i++)
        {
            GfxLOD gfxLOD = gfxLODs[i];
            bool instantiate;
            switch (gfxLOD.mode)
            {
                case GfxLOD.Mode.GreaterThanOrEqualTo:
                    instantiate = qualityLevel >= gfxLOD.qualityLevel;
                    break;
                case GfxLOD.Mode.LessThanOrEqualTo:
                    instantiate = qualityLevel <= gfxLOD.qualityLevel;
                    break;
                // An unknown mode attaches nothing.
                default:
                    instantiate = false;
                    break;
            }

            if (instantiate)
            {
                GameObject gfxPrefab = Resources.Load(string.Format("Combat/Prefabs/Particles/{0}", gfxLOD.gfxPrefabName)) as GameObject;
                GameObject newGfx = Instantiate(gfxPrefab) as GameObject;
                Transform t = newGfx.transform;
                // A zeroed local transform places the LOD prefab at this effect's origin, so it
                // inherits this object's scale and any later override.
                t.parent = myTransform;
                t.localPosition = Vector3.zero;
                t.localRotation = Quaternion.identity;
                t.localScale = Vector3.one;

                // The LOD prefab's components join the same lists, so every later play or stop
                // call drives them along with the base ones.
                particleSystems.AddRange(newGfx.GetComponentsInChildren<ParticleSystem>());
                legacyParticleSystems.AddRange(newGfx.GetComponentsInChildren<LegacyParticleSystem>());
                trailRenderers.AddRange(newGfx.GetComponentsInChildren<TrailRenderer>());
                animations.AddRange(newGfx.GetComponentsInChildren<Animation>());
            }
        }

        // The array is sized only after all AddRange calls, so LOD particle systems get a flag
        // too; all flags start false.
        isShurikenPlaying = new bool[particleSystems.Count];
    }

    /// <summary>
    /// Returns the first override whose enemyType matches, or null when none matches.
    /// </summary>
    private LWGfxOverride GetGfxOverride(EnemyType enemyType)
    {
        foreach (LWGfxOverride gfxOverride in gfxOverrides)
        {
            if (gfxOverride.enemyType == enemyType)
            {
                return gfxOverride;
            }
        }

        return null;
    }

    public void SetEnemyOverride(EnemyType enemyType)
    {
        // UNDEFINED, the callers' default, means no override.
        if (enemyType != EnemyType.UNDEFINED)
        {
            LWGfxOverride gfxOverride = GetGfxOverride(enemyType);
            if (gfxOverride != null)
            {
                // The offset and scale compound on repeated calls. For example, a scale of 2 turns
                // a local scale of (1,1,1) into (2,2,2) and doubles each startSize.
                transform.localPosition += gfxOverride.offset;
                transform.localScale *= gfxOverride.scale;
                ScaleParticleSize(gfxOverride.scale);
            }
        }
    }

    public void ScaleParticleSize(float s)
    {
        if (particleSystems != null)
        {
            foreach (ParticleSystem ps in particleSystems)
            {
                ps.startSize *= s;
            }
        }
    }

    public void Execute()
    {
        int psIndex = 0;
        foreach (ParticleSystem ps in particleSystems)
        {
            // A looping system restarts only when its flag is false, so repeated calls leave a
            // running loop alone. A one-shot system restarts only once it has stopped playing.
            if (ps.loop && !isShurikenPlaying[psIndex] || !ps.loop && !ps.isPlaying)
            {
                // The GameObject is switched off and on before Play so that it is active when
                // playback starts.
                ps.gameObject.SetActive(false);
                ps.gameObject.SetActive(true);
                ps.Play();

                isShurikenPlaying[psIndex] = true;
            }
            psIndex++;
        }

        // Legacy systems restart on every call, without any playing check.
        foreach (LegacyParticleSystem ps in legacyParticleSystems)
        {
            ps.gameObject.SetActive(false);
            ps.gameObject.SetActive(true);
            ps.Play();
        }

        foreach (TrailRenderer tr in trailRenderers)
        {
            // Trails stay enabled until a stop method disables them.
            tr.enabled = true;
        }

        foreach (Animation anim in animations)
        {
            anim.Play();
        }

        foreach (LWGfx clone in clones)
        {
            clone.Execute();
        }
    }

    /// <summary>
    /// Stop any looping/continous particle systems and animations.
    /// </summary>
    public void StopLooping()
    {
        // Only looping parts stop here. One-shot particles, non-looping legacy systems and
        // non-looping animations run to their end, while trails are always disabled.
        int psIndex = 0;
        foreach (ParticleSystem ps in particleSystems)
        {
            if (ps.loop)
            {
                ps.Stop();

                isShurikenPlaying[psIndex] = false;
            }
            psIndex++;
        }

        foreach (LegacyParticleSystem ps in legacyParticleSystems)
        {
            if (ps.loop)
            {
                ps.Stop();
            }
        }

        foreach (TrailRenderer tr in trailRenderers)
        {
            tr.enabled = false;
        }

        foreach (Animation anim in animations)
        {
            // Only the default clip's wrap mode is checked, and Loop and PingPong count as
            // looping.
            if (anim.clip.wrapMode == WrapMode.Loop || anim.clip.wrapMode == WrapMode.PingPong)
            {
                anim.Stop();
            }
        }

        foreach (LWGfx clone in clones)
        {
            clone.StopLooping();
        }
    }

    /// <summary>
    /// Stop everything, including particles in the pipeline.
    /// </summary>
    public void StopAll()
    {
        // Every system stops whether it loops or not, and its flag is cleared so that the next
        // Execute restarts loops.
        int psIndex = 0;
        foreach (ParticleSystem ps in particleSystems)
        {
            ps.Stop();

            isShurikenPlaying[psIndex] = false;
            psIndex++;
        }

        foreach (LegacyParticleSystem ps in legacyParticleSystems)
        {
            ps.Stop();
        }

        foreach (TrailRenderer tr in trailRenderers)
        {
            tr.enabled = false;
        }

        foreach (Animation anim in animations)
        {
            anim.Stop();
        }

        foreach (LWGfx clone in clones)
        {
            clone.StopAll();
        }
    }

    /// <summary>
    /// Stop everything, including particles in the pipeline, clearing any visible states (eg. trail renderers)
    /// </summary>
    public void DeactivateAll()
    {
        int psIndex = 0;
        foreach (ParticleSystem ps in particleSystems)
        {
            ps.Stop();

            isShurikenPlaying[psIndex] = false;
            psIndex++;

            // This Clear call is the only difference from StopAll: it removes particles that were
            // already emitted, which Stop leaves alive.
            ps.Clear(); // clear prematured particles
        }

        foreach (LegacyParticleSystem ps in legacyParticleSystems)
        {
            ps.Stop();
        }

        foreach (TrailRenderer tr in trailRenderers)
        {
            tr.enabled = false;
        }

        foreach (Animation anim in animations)
        {
            anim.Stop();
        }

        foreach (LWGfx clone in clones)
        {
            clone.DeactivateAll();
        }
    }

    public bool IsPlaying()
    {
        for (int i = 0; i < particleSystems.Count; i++)
        {
            // A system counts only while its flag is set. Flagged loops count even when isPlaying
            // is false, while one-shot systems count only while isPlaying is true.
            if (isShurikenPlaying[i] && (particleSystems[i].loop || particleSystems[i].isPlaying))
            {
                return true;
            }
        }

        foreach (LegacyParticleSystem ps in legacyParticleSystems)
        {
            if (ps.IsPlaying())
            {
                return true;
            }
        }

        foreach (TrailRenderer tr in trailRenderers)
        {
            // An enabled trail keeps IsPlaying true after Execute until a stop method disables it.
            if (tr.enabled)
            {
                return true;
            }
        }

        foreach (Animation anim in animations)
        {
            if (anim.isPlaying)
            {
                return true;
            }
        }

        return false;
    }
}
