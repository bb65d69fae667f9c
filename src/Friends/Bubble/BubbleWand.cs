/*
 * The bubble wand, dragged like the watering can: a TouchArea anywhere on screen grabs it, it
 * follows the finger while held and goes back to where it started when let go. While it is held
 * and not moving fast, a bubble from its pool forms in its LoopCenter child. Moving fast, or
 * letting go, breaks the bubble off with the wand's velocity. Held at a friend's blow position,
 * that friend blows the bubble off, away from its mouth; taken away before that, the friend stops.
 */
using System.Collections.Generic;
using UnityEngine;
using CalterelTouch;
using Touch = CalterelTouch.Touch;

namespace Friends.Bubble
{
    public class BubbleWand : MonoBehaviour
    {
        public static BubbleWand Current { get; protected set; }

        [SerializeField]
        [Tooltip("The pool the bubbles come from; keep it outside the wand")]
        protected GameObjectPool m_BubblePool;

        [SerializeField]
        [Tooltip("The target radius a new bubble gets")]
        protected float m_BubbleRadius = 1f;

        [System.NonSerialized]
        protected List<Bubble> m_ActiveBubbles = new List<Bubble>();

        [System.NonSerialized]
        protected Transform m_LoopCenter;

        [System.NonSerialized]
        protected TouchArea m_TouchArea;

        [System.NonSerialized]
        protected Transform m_Transform;

        // Every bubble out of the pool, held or free.
        public List<Bubble> ActiveBubbles
        {
            get { return m_ActiveBubbles; }
        }

        // The bubble in the loop, null when none is held.
        public Bubble Bubble { get; protected set; }

        public Transform LoopCenter
        {
            get
            {
                m_LoopCenter = m_LoopCenter ?? Transform.Find( "LoopCenter" );
                return m_LoopCenter;
            }
        }

        public Touch Touch { get; protected set; }

        public virtual TouchArea TouchArea
        {
            get
            {
                if( !m_TouchArea )
                {
                    m_TouchArea = gameObject.AddComponent<TouchArea>();
                    m_TouchArea.Camera = Camera.main;
                    m_TouchArea.TouchAnywhere = true;
                    m_TouchArea.UseRendererBounds = true;
                    m_TouchArea.UseUnboundTouches = true;
                    gameObject.AddComponent<TouchAreaObserver>().TouchDownDelegate = OnTouchDown;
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
        Returns a bubble to its pool, with a "Pop" from the wand's SoundSet unless silent.
        */
        public void DestroyBubble( Bubble bubble, GameObjectPool pool, bool silent )
        {
            if( !silent && SoundSet )
                SoundSet.Play( "Pop" );
            if( bubble == Bubble )
                Bubble = null;
            ActiveBubbles.Remove( bubble );
            pool.Release( bubble.gameObject );
        }

        public void DestroyAllBubbles()
        {
            foreach( var bubble in ActiveBubbles.ToArray() )
                DestroyBubble( bubble, bubble.GameObjectPool, true );
        }

        protected virtual void OnEnable()
        {
            Current = this;
        }

        protected virtual void OnDisable()
        {
            if( Current == this )
                Current = null;
        }

        protected virtual void Start()
        {
            TouchArea.enabled = true;
            StartPosition = Transform.position;
        }

        protected virtual void Update()
        {
            if( Touch != null && Touch.IsCancelledOrEnded )
                Touch = null;
            // Let go: the bubble leaves with the finger's last velocity, before the wand heads back.
            if( Touch == null && Bubble )
                BreakOff( Velocity / Time.deltaTime );

            // Per frame the wand closes a fifth of the gap to its target, like the watering can.
            var target = ( Touch != null ) ? TouchToWorldPoint( Touch ) : StartPosition;
            Velocity = 0.2f * ( target - Transform.position );
            Transform.position += Velocity;

            var fast = Velocity.magnitude / Time.deltaTime > BreakOffSpeed;
            if( Bubble )
            {
                Bubble.Transform.position = LoopCenter.position;
                if( fast )
                    BreakOff( Velocity / Time.deltaTime );
                else
                    UpdateBlow();
            }
            else if( Touch != null && !fast )
            {
                CreateBubble();
            }

            // A blow cut short (the bubble gone or off the mouth) ends; from the hold through BlowOut.
            var scene = BubbleSceneController.Current;
            foreach( var friend in new[] { scene.Guest, scene.Host } )
                if( friend.State == BubbleCharacter.BubbleCharacterState.Blow && friend.CurrentAnimator != friend.BlowOutAnimator && !( Bubble && AtMouth( friend ) ) )
                    friend.Idle();
        }

        protected void OnTouchDown( TouchArea touchArea, Touch touch )
        {
            Touch = touch;
        }

        // World units per second.
        protected float BreakOffSpeed { get { return 8f; } }

        protected float BlowSpeed { get { return 2f; } }

        protected SoundSet SoundSet { get { return GetComponentInChildren<SoundSet>(); } }

        protected Vector3 StartPosition { get; set; }

        // World units per frame.
        protected Vector3 Velocity { get; set; }

        private void CreateBubble()
        {
            Bubble = m_BubblePool.Get().GetComponent<Bubble>();
            Bubble.Transform.position = LoopCenter.position;
            Bubble.Reinitialize( m_BubbleRadius, Color.white );
            ActiveBubbles.Add( Bubble );

            BubbleSceneController.Current.Guest.BubbleCreated( Bubble );
            BubbleSceneController.Current.Host.BubbleCreated( Bubble );
        }

        private void BreakOff( Vector2 velocity )
        {
            Bubble.BreakOff( velocity );
            Bubble = null;
        }

        /**
        The first friend whose blow position lies inside the bubble blows: once it is in its blow
        hold, the bubble breaks off away from its mouth and both friends are told.
        */
        private void UpdateBlow()
        {
            var scene = BubbleSceneController.Current;
            foreach( var friend in new[] { scene.Guest, scene.Host } )
            {
                if( !AtMouth( friend ) )
                    continue;

                if( friend.IsBlowing )
                {
                    var bubble = Bubble;
                    BreakOff( BlowSpeed * ( (Vector2)( LoopCenter.position - friend.MouthTransform.position ) ).normalized );
                    scene.Guest.BubbleBlown( friend, bubble );
                    scene.Host.BubbleBlown( friend, bubble );
                }
                else if( friend.State != BubbleCharacter.BubbleCharacterState.Blow )
                {
                    friend.Blow();
                }
                return;
            }
        }

        private bool AtMouth( BubbleCharacter friend )
        {
            return ( (Vector2)( LoopCenter.position - friend.MouthBlowTransform.position ) ).magnitude <= Bubble.Radius;
        }

        private Vector3 TouchToWorldPoint( Touch touch )
        {
            var camera = TouchArea.Camera;
            return camera.ScreenToWorldPoint( (Vector3)touch.Position + ( Transform.position.z - camera.transform.position.z ) * Vector3.forward );
        }
    }
}
