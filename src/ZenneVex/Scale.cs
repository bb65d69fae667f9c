namespace ZenneVex
{
    /// <summary>
    /// Scales this element uniformly by Factor. Align grows its padding by the same factor.
    /// </summary>
    public class Scale : ArtboardElement
    {

        [UnityEngine.SerializeField]
        protected float m_Factor = 1;

        public float Factor { get { return m_Factor; } }

        public override void Apply()
        {
            Transform.localScale = Factor * UnityEngine.Vector3.one;
        }
    }
}
