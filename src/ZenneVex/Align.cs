/*
 * Moves an object so that its padded bounds sit against a corner, an edge midpoint or the centre
 * of the artboard's bounds. Bounds widens the base bounds by Padding, scaled by a Scale
 * component's Factor when one is present. Apply reads those bounds and keeps the offset between
 * pivot and bounds centre, so an off-centre pivot still lands correctly. It writes only x and y of
 * the position and keeps z. A mode with no matching case, such as None, leaves the position
 * unchanged.
 */
namespace ZenneVex
{
    public class Align : ArtboardElement
    {

        [UnityEngine.SerializeField]
        protected AlignMode m_Mode;

        [UnityEngine.SerializeField]
        protected UnityEngine.Vector2 m_Padding;

        [System.NonSerialized]
        protected Scale m_Scale;

        public override UnityEngine.Bounds Bounds
        {
            get
            {
                // Casting to Vector3 gives a zero z, so depth extents are unchanged. The Scale
                // test uses Unity's object truth check, so when no component is found the factor
                // falls back to 1. For example, padding (2, 1) with factor 0.5 adds (1, 0.5, 0).
                var padding = ((UnityEngine.Vector3)Padding) * (Scale ? Scale.Factor : 1);				

                var bounds = base.Bounds;
                // Extents are half-sizes, so the box grows by the padding on every side and its
                // total size grows by twice the padding.
                bounds.extents += padding;
                return bounds;
            }
        }

        public AlignMode Mode { get { return m_Mode; } set { m_Mode = value; } }

        public UnityEngine.Vector2 Padding { get { return m_Padding; } set { m_Padding = value; } }

        public Scale Scale
        {
            get
            {
                // Looks up the component on the first read and caches it. Assigning null makes the
                // next read search again.
                m_Scale = m_Scale ?? GetComponent<Scale>();
                return m_Scale;
            }
            set
            {
                m_Scale = value;
            }
        }

        /// <summary>
        /// Default state: no alignment and zero padding, applied after the base defaults.
        /// </summary>
        protected override void Reset()
        {
            base.Reset();
            Mode = AlignMode.None;
            Padding = UnityEngine.Vector2.zero;
        }

        public override void Apply()
        {
            var artboardBounds = Artboard.Bounds;

            var bounds = Bounds;
            // Each case below places the bounds centre and then adds this offset back to get the
            // pivot. For example, pivot (0,0) with centre (1,2) gives offset (−1,−2). For TopLeft
            // with artboard min.x −10 and extents.x 3, x = −10 + 3 − 1 = −8, which puts the left
            // edge at −10.
            var offset = Transform.position - bounds.center;
            switch (Mode)
            {                
                case AlignMode.TopLeft:
                    {
                        // Puts the left edge on the artboard's minimum x and the top edge on its
                        // maximum y. Because Bounds includes padding, the visible object sits
                        // Padding inside both edges.
                        Transform.position = new UnityEngine.Vector3(
                            artboardBounds.min.x + bounds.extents.x + offset.x,
                            artboardBounds.max.y - bounds.extents.y + offset.y,
                            Transform.position.z);
                        break;
                    }
                case AlignMode.TopCenter:
                    {
                        Transform.position = new UnityEngine.Vector3(
                            artboardBounds.center.x + offset.x,
                            artboardBounds.max.y - bounds.extents.y + offset.y,
                            Transform.position.z);
                        break;
                    }
                case AlignMode.TopRight:
                    {
                        Transform.position = new UnityEngine.Vector3(
                            artboardBounds.max.x - bounds.extents.x + offset.x,
                            artboardBounds.max.y - bounds.extents.y + offset.y,
                            Transform.position.z);
                        break;
                    }

                // The Middle modes centre the object vertically on the artboard and pick the
                // horizontal edge the same way as the Top modes.
                case AlignMode.MiddleLeft:
                    {
                        Transform.position = new UnityEngine.Vector3(artboardBounds.min.x + bounds.extents.x + offset.x, 
                            artboardBounds.center.y + offset.y, 
                            Transform.position.z);
                        break;
                    }
                case AlignMode.MiddleCenter:
                    {
                        Transform.position = new UnityEngine.Vector3(artboardBounds.center.x + offset.x,
                            artboardBounds.center.y + offset.y, 
                            Transform.position.z);
                        break;
                    }
                case AlignMode.MiddleRight:
                    {
                        Transform.position = new UnityEngine.Vector3(
                            artboardBounds.max.x - bounds.extents.x + offset.x,
                            artboardBounds.center.y + offset.y,
                            Transform.position.z);
                        break;
                    }

                // The Bottom modes put the padded bottom edge on the artboard's minimum y.
                case AlignMode.BottomLeft:
                    {
                        Transform.position = new UnityEngine.Vector3(
                            artboardBounds.min.x + bounds.extents.x + offset.x, 
                            artboardBounds.min.y + bounds.extents.y + offset.y, 
                            Transform.position.z);
                        break;
                    }
                case AlignMode.BottomCenter:
                    {
                        Transform.position = new UnityEngine.Vector3(
                            artboardBounds.center.x + offset.x,
                            artboardBounds.min.y + bounds.extents.y + offset.y, 
                            Transform.position.z);
                        break;
                    }
                case AlignMode.BottomRight:
                    {
                        Transform.position = new UnityEngine.Vector3(
                            artboardBounds.max.x - bounds.extents.x + offset.x,
                            artboardBounds.min.y + bounds.extents.y + offset.y,
                            Transform.position.z);
                        break;
                    }
            }
        }
    }
}
