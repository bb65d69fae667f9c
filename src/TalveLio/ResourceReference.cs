/*
 * Defines an attribute that carries a Type, and a ScriptableObject holding serialized strings for
 * asset GUID, asset path and resource path. The three properties read these fields; assigning to
 * them leaves the fields unchanged.
 */
using UnityEngine;
using System;

namespace TalveLio
{
    public class ResourceReferenceTypeAttribute : System.Attribute
    {
        public Type Type { get; protected set; }

        public ResourceReferenceTypeAttribute(Type type)
        {
            this.Type = type;
        }
    }

    public class ResourceReference : ScriptableObject
    {
        [SerializeField]
        protected string m_AssetGuid;
        [SerializeField]
        protected string m_AssetPath;
        [SerializeField]
        protected string m_ResourcePath;

        public string AssetGuid { get { return m_AssetGuid; } set { return; } }
        public string AssetPath { get { return m_AssetPath; } set { return; } }
        public string ResourcePath { get { return m_ResourcePath; } set { return; } }
    }
}
