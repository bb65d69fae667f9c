/*
 * Marks an object as a depth layer that refers to an entry in the scene's DepthLayerManager by
 * UniqueID. ResetIndex turns that ID back into a list index. Two editor context-menu actions act
 * on the descendants this layer owns: those without their own DepthLayer whose nearest DepthLayer
 * ancestor is this one. SyncChildren flattens their local z to 0, and the other action adds a
 * DepthOffset to each.
 */
using UnityEngine;

namespace RalroRel
{
    public class DepthLayer : MonoBehaviour
    {
        [SerializeField]
        public int LayerIndex = 0;
        [SerializeField]
        public string UniqueID;
        private DepthLayerManager m_DepthLayerManager;
        public Transform[] Children
        {
            get
            {
                // Includes this object's own transform as well as all descendants, so callers
                // filter it out with the DepthLayer check.
                return transform.GetComponentsInChildren<Transform>();
            }
        }
        private DepthLayerManager DepthLayerManager
        {
            get
            {
                // Searches the scene only while nothing is cached; once found, the manager is
                // reused.
                m_DepthLayerManager = m_DepthLayerManager == null ? FindObjectOfType<DepthLayerManager>() : m_DepthLayerManager;
                return m_DepthLayerManager;
            }
        }
        [ContextMenu("Sync Children")]
        private void SyncChildren()
        {
            foreach (Transform child in Children)
            {
                // Nested DepthLayers and their subtrees are skipped, so each layer edits only its
                // own children.
                if (!child.GetComponent<DepthLayer>() && child.GetComponentInParent<DepthLayer>() == this)
                {
                    Vector3 p = child.localPosition;
                    Vector3 n = new Vector3(p.x, p.y, 0);
                    child.localPosition = n;
                }
            }
        }
        [ContextMenu("Add Depth Offset To Children")]
        private void AddDepthOffsetToChildren()
        {
            foreach (Transform child in Children)
            {
                if (!child.GetComponent<DepthLayer>() && child.GetComponentInParent<DepthLayer>() == this)
                {
                    child.gameObject.AddComponent<DepthOffset>();
                }
            }
        }
        /// <summary>
        /// Re-resolves LayerIndex after the manager's list changes. If UniqueID matches nothing, it
        /// falls back to entry 0 and takes its ID. For example, a deleted layer's objects move to
        /// index 0.
        /// </summary>
        public void ResetIndex()
        {
            bool notFound = true;
            for (int i = 0; i < DepthLayerManager.Layers.Count; i++)
            {
                if (DepthLayerManager.Layers[i].UniqueID == UniqueID)
                {
                    LayerIndex = i;
                    notFound = false;
                    break;
                }
            }
            if (notFound)
            {
                UniqueID = DepthLayerManager.Layers[0].UniqueID;
                LayerIndex = 0;
            }
        }
    }
}
