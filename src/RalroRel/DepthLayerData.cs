/*
 * Serializable layer entry holding a display name, a depth and a string GUID made at construction.
 */
using System;
using UnityEngine;

namespace RalroRel
{
    [Serializable]
    public struct DepthLayerData
    {
        [SerializeField]
        public string Name;
        [SerializeField]
        public float Depth;
        [SerializeField]
        public string UniqueID;
        public DepthLayerData(string name, float depth)
        {
            Name = name;
            Depth = depth;
            // Only this constructor assigns an ID; a default-constructed struct has a null
            // UniqueID.
            UniqueID = System.Guid.NewGuid().ToString();
        }
    }
}
