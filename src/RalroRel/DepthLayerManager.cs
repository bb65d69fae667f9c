/*
 * Holds the scene's ordered list of depth layers that DepthLayer looks up by UniqueID.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalroRel
{
    public class DepthLayerManager : MonoBehaviour
    {
        [SerializeField]
        protected List<DepthLayerData> m_Layers;
        [SerializeField]
        public List<DepthLayerData> Layers
        {
            get
            {
                // An unset list is replaced with two depth-0 entries, so entry 0 always exists for
                // DepthLayer.ResetIndex to fall back on.
                if (m_Layers == null)
                {
                    m_Layers = new List<DepthLayerData>();
                    m_Layers.Add(new DepthLayerData(" ", 0));
                    m_Layers.Add(new DepthLayerData("Layer 1", 0));
                }
                return m_Layers;
            }
        }
    }
}
