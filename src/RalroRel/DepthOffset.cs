/*
 * Pushes an integer depth offset into the "_Offset" property of the materials it owns. These are
 * the materials of renderers whose nearest DepthOffset ancestor is this component. Apply swaps
 * each shared material for a clone tagged "(guid:X)" in its name and records the original in a
 * static map. Revert uses the tag to put the original back. On Start each component asks
 * DepthInvertedCheck for the platform's result and applies a negated offset only when depth is
 * inverted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RalroRel
{
    public class DepthOffset : MonoBehaviour
    {
        [SerializeField]
        protected bool m_IsRelative;
        [SerializeField]
        protected int m_LocalOffset;
        public static void ApplyAll()
        {
            DepthOffset[] offsets = FindObjectsOfType<DepthOffset>();
            foreach (DepthOffset offset in offsets)
            {
                offset.Apply();
            }
        }
        public static void RevertAll()
        {
            DepthOffset[] offsets = FindObjectsOfType<DepthOffset>();
            foreach (DepthOffset offset in offsets)
            {
                offset.Revert();
            }
        }
        public bool IsRelative
        {
            get
            {
                return m_IsRelative;
            }
            set
            {
                m_IsRelative = value;
            }
        }
        public int LocalOffset
        {
            get
            {
                return m_LocalOffset;
            }
            set
            {
                m_LocalOffset = value;
            }
        }
        public int Offset
        {
            get
            {
                // A relative offset adds its own LocalOffset to those of relative ancestors and
                // stops at the first absolute one or when none is left; the absolute one's value
                // is not added. For example, child relative 2, parent relative 3, grandparent
                // absolute 5 gives 5.
                int sum;
                if (IsRelative)
                {
                    DepthOffset offset = this;
                    Transform t = GetComponent<Transform>();
                    sum = 0;
                    while (offset && offset.IsRelative)
                    {
                        sum += offset.LocalOffset;
                        t = t.parent;
                        offset = t ? t.GetComponentInParent<DepthOffset>() : null;
                    }
                }
                else
                {
                    sum = LocalOffset;
                }
                return sum;
            }
        }
        public void Apply()
        {
            Apply(false);
        }
        public void Apply(bool invert)
        {
            // The written value is ten times the summed offset, negated when inverting. For
            // example, Offset 3 inverted gives -30.
            int mod = invert ? -1 : 1;
            float offset = Offset;
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            foreach (Renderer renderer in renderers)
            {
                if (renderer.sharedMaterial && renderer.sharedMaterial.HasProperty("_Offset"))
                {
                    if (renderer.GetComponentInParent<DepthOffset>() == this)
                    {
                        // An already tagged material is returned unchanged, so repeated Apply
                        // calls overwrite the same clone rather than cloning again.
                        renderer.sharedMaterial = GetMaterialInstance(renderer.sharedMaterial);
                        renderer.sharedMaterial.SetFloat("_Offset", offset * mod * 10);
                    }
                }
            }
        }
        public void Revert()
        {
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            foreach (Renderer renderer in renderers)
            {
                if (renderer.sharedMaterial && renderer.sharedMaterial.HasProperty("_Offset"))
                {
                    if (renderer.GetComponentInParent<DepthOffset>() == this)
                    {
                        // Untagged materials, or tags missing from the map, are left as they are.
                        renderer.sharedMaterial = GetMaterialAsset(renderer.sharedMaterial);
                    }
                }
            }
        }
        private void Start()
        {
            // Subscribe before Check, because a check that has already completed reports at once
            // to the current subscribers.
            DepthInvertedCheck.Add(OnDepthInvertedCheckComplete);
            DepthInvertedCheck.Check();
        }
        private void Reset()
        {
            IsRelative = true;
            LocalOffset = 0;
        }
        private void OnDepthInvertedCheckComplete(bool inverted)
        {
            // Unsubscribes on the first result, so later Check calls from other components do not
            // re-apply this one.
            DepthInvertedCheck.Remove(OnDepthInvertedCheckComplete);
            if (inverted)
            {
                Apply(inverted);
            }
        }
        /// <summary>
        /// Static and shared by every DepthOffset, mapping GUID to original material. Nothing here
        /// removes entries.
        /// </summary>
        private static Dictionary<string, Material> s_Originals = new Dictionary<string, Material>();
        private string NameToGUID(string name)
        {
            int start = name.IndexOf("(guid:");
            // Takes the text between "(guid:" (six characters) and the next ')'. For "Mat
            // (guid:abc)", start is 4 and the length is 13-4-6=3, giving "abc".
            return start < 0 ? null : name.Substring(start + 6, name.IndexOf(')', start) - start - 6);
        }
        private string MaterialToGUID(Material material)
        {
            // A linear search reuses the GUID already assigned to this original, so each source
            // material gets one key.
            foreach (KeyValuePair<string, Material> pair in s_Originals)
            {
                if (pair.Value == material)
                {
                    return pair.Key;
                }
            }
            string guid = Guid.NewGuid().ToString();
            s_Originals[guid] = material;
            return guid;
        }
        private Material GetMaterialAsset(Material material)
        {
            Material original;
            string guid = NameToGUID(material.name);
            return guid != null && s_Originals.TryGetValue(guid, out original) ? original : material;
        }
        private Material GetMaterialInstance(Material material)
        {
            // A name already containing "guid:" is treated as an existing clone and returned as
            // is.
            if (material && !material.name.Contains("guid:"))
            {
                return new Material(material)
                {
                    name = string.Format("{0} (guid:{1})", material.name, MaterialToGUID(material))
                };
            }
            else
            {
                return material;
            }
        }
    }
}
