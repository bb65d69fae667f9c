namespace ZenneVex
{
    /// <summary>
    /// Something placed on the artboard above it. The artboard calls Apply in its LateUpdate.
    /// </summary>
    public abstract class ArtboardElement : UnityEngine.MonoBehaviour
    {

        [System.NonSerialized]
        protected Artboard m_Artboard;

        [System.NonSerialized]
        protected UnityEngine.Transform m_Transform;

        public Artboard Artboard
        {
            get
            {
                m_Artboard = m_Artboard ?? GetComponentInParent<Artboard>();
                return m_Artboard;
            }
        }

        public UnityEngine.Transform Transform
        {
            get
            {
                m_Transform = m_Transform ?? GetComponent<UnityEngine.Transform>();
                return m_Transform;
            }
        }

        /// <summary>
        /// World-space union of the renderers beneath this element; with none, an empty box at its
        /// position.
        /// </summary>
        public virtual UnityEngine.Bounds Bounds
        {
            get
            {
                var renderers = GetComponentsInChildren<UnityEngine.Renderer>();
                if (renderers.Length == 0)
                {
                    return new UnityEngine.Bounds(Transform.position, UnityEngine.Vector3.zero);
                }

                var bounds = TalveLio.RendererExtensions.GetBounds(renderers[0]);
                foreach (var renderer in renderers)
                {
                    bounds.Encapsulate(TalveLio.RendererExtensions.GetBounds(renderer));
                }
                return bounds;
            }
        }

        protected virtual void Reset()
        {
        }

        public abstract void Apply();
    }
}
