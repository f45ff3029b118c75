using UnityEngine;
using System.Collections.Generic;

public class LWGfxManager
{
    public LWGfxManager()
    {
        gfxs = new Dictionary<string, LWGfx>();
    }
    static string particlesPath = "Combat/Prefabs/Particles/";
    private GameObject InstantiateGfx(string gfx, Transform parent, LocatorDesc locatorDesc, EnemyType enemyType = EnemyType.UNDEFINED)
    {
        GameObject gfxPrefab = Resources.Load(particlesPath + gfx) as GameObject;
        if (gfxPrefab == null) throw new System.Exception(string.Format("prefab {0} not found!", particlesPath + gfx));

        Vector3 locPos = gfxPrefab.transform.localPosition + locatorDesc.offset;
        Quaternion locRot = gfxPrefab.transform.localRotation * Quaternion.Euler(locatorDesc.rotation);
        Vector3 locScale = gfxPrefab.transform.localScale * locatorDesc.scale;

        GameObject go = Object.Instantiate(gfxPrefab) as GameObject;
        go.SetActive(false);
        go.transform.parent = parent;
        go.transform.localPosition = locPos;
        go.transform.localRotation = locRot;
        go.transform.localScale = locScale;

        LWGfx newGfx = go.GetComponent<LWGfx>();
        if(locatorDesc.scale != 1.0f) newGfx.ScaleParticleSize(locatorDesc.scale);

        newGfx.SetEnemyOverride(enemyType);

        go.SetActive(true);

        return go;
    }
    private Dictionary<string, LWGfx> gfxs;

    /// <summary>
    /// Pre-instantiates a gfx outside the frame update process to bypass Unity's CPU spike during the instantiation
    /// process (Unity's doing dynamic batching on these mechanisms it seems).
    /// </summary>
    public void AddGfx(string gfx, Transform[] locators, List<LocatorDesc> locatorsDescs, EnemyType enemyType = EnemyType.UNDEFINED)
    {
        if (!gfxs.ContainsKey(gfx))
        {
            GameObject gfxInstance = InstantiateGfx(gfx, locators[0], locatorsDescs[0], enemyType);
            LWGfx lwGfx = gfxInstance.GetComponent<LWGfx>();

            gfxs.Add(gfx, lwGfx);

            for (int i = 1; i < locators.Length; i++)
            {
                GameObject clone = InstantiateGfx(gfx, locators[i], locatorsDescs[i], enemyType);
                lwGfx.clones.Add(clone.GetComponent<LWGfx>());
            }
        }
    }

    /// <summary>
    /// Executes a previosly added gfx. If parent is a different object than the original, the gfx will be re-parented.
    /// </summary>
    public void ExecuteGfx(string gfxId, Transform parent)
    {
        LWGfx lwGfx = gfxs[gfxId];
        if (parent != lwGfx.transform.parent)
        {
            Vector3 locPos = lwGfx.transform.localPosition;
            Quaternion locRot = lwGfx.transform.localRotation;
            Vector3 locScale = lwGfx.transform.localScale;

            lwGfx.transform.parent = parent;
            lwGfx.transform.localPosition = locPos;
            lwGfx.transform.localRotation = locRot;
            lwGfx.transform.localScale = locScale;
        }

        lwGfx.Execute();
    }

    /// <summary>
    /// Executes a previosly added gfx. The position will be changed to the specified position.
    /// </summary>
    public void ExecuteGfx(string gfxId, Vector3 position)
    {
        LWGfx lwGfx = gfxs[gfxId];
        lwGfx.transform.position = position;
        lwGfx.Execute();
    }

    /// <summary>
    /// Executes a previosly added gfx.
    /// </summary>
    public void ExecuteGfx(string gfxId)
    {
        Log.LogDebug(gfxId);
        gfxs[gfxId].Execute();
    }

    /// <summary>
    /// Stop any looping particle systems and animations.
    /// </summary>
    public void StopLoopingGfx(string gfxId)
    {
        gfxs[gfxId].StopLooping();
    }

    /// <summary>
    /// returns the specified gfx.
    /// </summary>
    public LWGfx GetGfx(string gfxId)
    {
        LWGfx result = null;
        gfxs.TryGetValue(gfxId, out result);

        return result;
    }

    /// <summary>
    /// Stop everything, including particles in the pipeline.
    /// </summary>
    public void StopAllGfx(string gfxId)
    {
        gfxs[gfxId].StopAll();
    }

    /// <summary>
    /// Stop everything, including particles in the pipeline, clearing any visible states (eg. trail renderers)
    /// </summary>
    public void DeactivateAllGfx(string gfxId)
    {
        gfxs[gfxId].DeactivateAll();
    }
}
