// Stand-in for UnityEngine's LayerMask (Unity itself is absent): a 32-bit layer bit mask and the project's layer names, only the members the game calls.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        // Unity's built-in layers. The game's own layers live in Unity's project settings, which are not
        // part of this project: a name not listed here gets the first free user layer (8..31) when first
        // asked for, and keeps it, so masks built from names stay consistent within a run.
        private static readonly string[] layerNames = CreateLayerNames();

        private int m_Mask;

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask = new LayerMask();
            mask.m_Mask = intVal;
            return mask;
        }

        // The layer index for a layer name, or -1 for an empty name or when all 32 layers are taken.
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            lock (layerNames)
            {
                int index = Array.IndexOf(layerNames, layerName);
                if (index >= 0)
                {
                    return index;
                }
                for (int i = 8; i < layerNames.Length; i++)
                {
                    if (layerNames[i] == null)
                    {
                        layerNames[i] = layerName;
                        return i;
                    }
                }
                return -1;
            }
        }

        private static string[] CreateLayerNames()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            return names;
        }
    }
}
