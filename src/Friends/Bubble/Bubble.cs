/*
 * A pooled soap bubble that is held in place and then released. Reinitialize runs on every enable
 * and resets it as a fixed, kinematic bubble with touch disabled; BreakOff frees it with a
 * velocity and a random lifetime. While free, Update wobbles its scale for the first few seconds,
 * damps it back to TargetScale, and removes it through the scene's wand when its lifetime ends, it
 * leaves view or it rests on the table. Touching a free bubble pops it and notifies both
 * characters.
 */
using UnityEngine;
using CalterelTouch;
using Touch = CalterelTouch.Touch;

namespace Friends.Bubble
{
    /**
    Encapsulates behaviour for a pop-able soap bubble.
    */
    public class Bubble :
        MonoBehaviour,
        IPooledObject
    {
        // The Color tint for this bubble.
        public Color Color{ get; set; }

        // How wide is this bubble, in world coordinates?
        public float Radius
        {
            // Half the renderer's world-space width.
            get { return Renderer.bounds.extents.x; }
        }

        // The squared version of Radius. Useful for performance distance checks based in part on this object's size.
        public float RadiusSquared
        {
            get
            {
                var radius = Radius;
                return radius * radius;
            } 
        }

        public GameObjectPool GameObjectPool { get; set; }

        public void Destroy()
        {
            // Removal goes through the current scene's wand, together with the pool this bubble
            // came from.
            BubbleSceneController.Current.Wand.DestroyBubble( this, GameObjectPool, false );
        }

        [SerializeField]
        [Tooltip("The bubble will pop after a random number of seconds in this range")]
        protected Vector2 m_maxDurationRange;

        [SerializeField]
        protected GameObject m_CounterRotateObject;

        [System.NonSerialized]
        protected Transform m_CounterRotateTransform;
        
        [System.NonSerialized]
        private bool m_IsFree = false;
        
        [System.NonSerialized]
        private MeshRenderer m_Renderer;

        [System.NonSerialized]
        private Rigidbody2D m_Rigidbody;
        
        [System.NonSerialized]
        private Vector3 m_ScaleVelocity;
        
        [System.NonSerialized]
        protected TouchArea m_TouchArea;
        
        [System.NonSerialized]
        protected Transform m_Transform;
        
        public Transform CounterRotateTransform
        {
            get
            {
                if (!m_CounterRotateTransform && m_CounterRotateObject)
                    m_CounterRotateTransform = m_CounterRotateObject.GetComponent<Transform>();
                return m_CounterRotateTransform;
            }
        }

        public bool IsFree 
        {
            get { return m_IsFree; }

            protected set
            {
                m_IsFree = value;
                // Touch input follows IsFree, so a bubble that is still attached cannot be popped.
                TouchArea.enabled = value;
            }
        }
        
        public MeshRenderer Renderer
        {
            get
            {
                m_Renderer = m_Renderer ?? GetComponentInChildren<MeshRenderer>();
                return m_Renderer;
            }
        }
        
        public Rigidbody2D Rigidbody
        {
            get
            {
                m_Rigidbody = m_Rigidbody ?? GetComponentInChildren<Rigidbody2D>();
                return m_Rigidbody;
            }
        }
        
        public Vector3 Scale
        {
            get { return Transform.localScale;  }
            set { Transform.localScale = value; }
        }
        
        public float TargetRadius { get; set; }

        public Vector3 TargetScale
        {
            get { return new Vector3( TargetRadius, TargetRadius, TargetRadius ); }
        }
        
        public virtual TouchArea TouchArea
        {
            get
            {
                // On first access, reuses or adds a TouchArea that hits against renderer bounds at
                // priority 10, and routes touch-down to OnTouchDown through a TouchAreaObserver.
                if( !m_TouchArea )
                {
                    m_TouchArea = gameObject.GetComponent<TouchArea>();
                    if( !m_TouchArea )
                    {
                        m_TouchArea = gameObject.AddComponent<TouchArea>();
                        m_TouchArea.Camera = Camera.main;
                        m_TouchArea.TouchAnywhere = false;
                        m_TouchArea.UseRendererBounds = true;
                        m_TouchArea.UseUnboundTouches = false;
                        m_TouchArea.Priority = 10;
                    }
                    
                    var observer = gameObject.GetComponent<TouchAreaObserver>();
                    if( !observer )
                        observer = gameObject.AddComponent<TouchAreaObserver>();
                    observer.TouchDownDelegate = OnTouchDown;
                }
                
                return m_TouchArea;
            }
        }
        
        public virtual Transform Transform
        {
            get
            {
                m_Transform = m_Transform ?? GetComponent<Transform>();
                return m_Transform;
            }
        }

        /**
        Reinitializes bubble's rotation, scale target, color, and physics values.
        */
        public void Reinitialize( float targetRadius, Color col )
        {
            Renderer.enabled = true;
            Color = col;
            Transform.localEulerAngles = Vector3.zero;
            Rigidbody.velocity = Vector2.zero;
            Rigidbody.isKinematic = true;
            
            TargetRadius = targetRadius;
            // Sets the scale straight to TargetScale, so a reused bubble does not start from its
            // previous size.
            Scale = TargetScale;
            
            IsFree = false;
        }
        
        /**
        Removes bubble from fixed position. Applies a one-time axial velocity to the bubble.
        @param The velocity to apply to this bubble.
        */
        public void BreakOff( Vector2 baseVelocity )
        {
            // Only the first call has effect; calls made while the bubble is already free are
            // ignored.
            if( !IsFree )
            {
                IsFree = true;
                // Keeps whatever size the bubble had at release as its resting size.
                TargetRadius = Scale.x;
                
                Transform.Translate( 0f, 0f, -0.125f );
                // Turns the bubble to face its direction of travel; for example, velocity (0, 2)
                // gives 90 degrees.
                var rotation = new Vector3( 0, 0, Mathf.Rad2Deg * Mathf.Atan2( baseVelocity.y, baseVelocity.x ) );
                Transform.localEulerAngles = rotation;
                Rigidbody.isKinematic = false;
                Rigidbody.velocity = baseVelocity;
                
                LifeEndTime = Time.time + Random.Range( MaxDurationRange[0], MaxDurationRange[1] );
                SpawnTime = Time.time;
            }
        }
        
        public virtual void Reset()
        {
            // Editor default: the bubble pops after 10 to 20 seconds.
            m_maxDurationRange = new Vector2( 10f, 20f );
        }
        
        protected virtual void OnEnable()
        {
            Reinitialize( 1f, Color.white );
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void Update()
        {
            // Cancels the bubble's world rotation on this child, so it stays upright while the
            // bubble turns.
            if( CounterRotateTransform )
                CounterRotateTransform.localEulerAngles = -Transform.eulerAngles;
            
            if( IsFree )
            {
                if( BubbleSceneController.Current == null )
                    return;
                
                var scaleVector = Scale;

                var breathRange = new Vector2( 0.2f, 5f );
                var deltaTime = Time.time - SpawnTime;
                // The wobble runs from 0.2 to 5 seconds after release, once per second, with an
                // amplitude that starts at 0.0625 and falls linearly to zero. At 0.45 s: progress
                // 0.052, amplitude 0.0593, sin(0.9π) = 0.309, so width is multiplied by 1.018 and
                // length by 0.991.
                if( deltaTime >= breathRange[0] && deltaTime <= breathRange[1] )
                {
                    var progress = Mathf.InverseLerp( breathRange[0], breathRange[1], deltaTime );

                    var scaleFactor = 0.0625f * ( 1f - progress );
                    var breath = scaleFactor * Mathf.Sin( 2f * Mathf.PI * deltaTime );
                    var widthFactor = 1f + breath;
                    var lengthFactor = 1f - 0.5f * breath;

                    scaleVector = Vector3.Scale( scaleVector, new Vector3( widthFactor, lengthFactor, 1f ) );
                }
                
                // The wobbled scale is damped toward TargetScale with a 0.05 s smoothing time each
                // frame, which keeps the wobble small and lets it settle.
                Scale = Vector3.SmoothDamp( scaleVector, TargetScale, ref m_ScaleVelocity, 0.05f );
                
                // Pops when the lifetime is over or no camera renders it; table contact pops it
                // only after the first half second.
                if( Time.time > LifeEndTime || !Renderer.isVisible )
                    Destroy();
                else if( IsTouchingTable && deltaTime > 0.5f )
                    Destroy();
            }
        }

        protected bool IsTouchingTable
        {
            get { return BubbleSceneController.Current.TableCollisionBounds.Contains( Transform.position ); }
        }

        /// Time when bubble should pop
        protected float LifeEndTime { get; set; }

        protected Vector2 MaxDurationRange
        {
            get { return m_maxDurationRange; }
        }

        protected float SpawnTime { get; set; }
        
        protected virtual void OnTouchDown( TouchArea touchArea, Touch touch )
        {
            // Attached bubbles ignore touches; a popped bubble is removed before both characters
            // are told.
            if(IsFree) {
                Destroy();
                
                BubbleSceneController.Current.Guest.BubblePopped(this);
                BubbleSceneController.Current.Host.BubblePopped(this);
            }
        }
    }
}
