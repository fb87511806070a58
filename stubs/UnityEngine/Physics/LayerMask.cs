// Stands in for UnityEngine.LayerMask (a bit mask of layers, with the project's fixed layer-name table).
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        /// <summary>
        /// Layer names are fixed here, indexed by layer number, so names set in a project's
        /// settings are not seen.
        /// </summary>
        static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Static", "EnemyIgnore", "PlayerOnly", "Player", "Triggers", "Decor", "Scraps", "PlayerFire", "EnemyFire",
            "DefaultAndStaticOnly", "Climbable" };

        int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(s_Names, layerName);
        public static string LayerToName(int layer) => layer >= 0 && layer < s_Names.Length ? s_Names[layer] : "";

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                int l = NameToLayer(n);
                if (l != -1) mask |= 1 << l;
            }
            return mask;
        }
    }
}
