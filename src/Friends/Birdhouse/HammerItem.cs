/*
 * The hammer, dragged like the watering can: a TouchArea anywhere on screen grabs it, it follows
 * the finger while held and goes back to where it started when let go. A grab makes every hero
 * puppet after it. While held, its Head child coming down onto an Idle nail (within the nail's
 * Radius of the nail's Top) drives that nail 0.4 of its length.
 */
using UnityEngine;
using CalterelTouch;
using Touch = CalterelTouch.Touch;

namespace Friends.Birdhouse {
    public class HammerItem : MonoBehaviour {
        private TouchArea m_TouchArea;
        private TouchArea TouchArea {
            get {
                if (!m_TouchArea) {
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

        private HeroHelper m_HeroHelper;
        private HeroHelper HeroHelper {
            get {
                m_HeroHelper = m_HeroHelper ?? GetComponent<HeroHelper>() ?? gameObject.AddComponent<HeroHelper>();
                return m_HeroHelper;
            }
        }

        private Transform m_Head;
        private Transform Head { get { return m_Head = m_Head ?? transform.Find("Head"); } }

        public Touch Touch {get; protected set;}

        private Vector3 Velocity {get; set;}

        private Vector3 StartPosition {get; set;}

        void Start() {
            TouchArea.enabled = true;
            StartPosition = transform.position;
        }

        void Update() {
            if (Touch != null && Touch.IsCancelledOrEnded) {
                Touch = null;
            }

            // Per frame it closes a fifth of the gap to its target, like the watering can.
            Vector3 target = Touch != null ? TouchToWorldPoint(Touch) : StartPosition;
            Velocity = 0.2f * (target - transform.position);
            transform.position += Velocity;

            if (Touch != null) {
                Strike();
            }
        }

        void OnTouchDown(TouchArea touchArea, Touch touch) {
            Touch = touch;
            HeroHelper.EachHero(hero => hero.Puppet(this));
        }

        // The nail the head was on last frame; it is struck again only after the head has left it.
        private NailController Nail {get; set;}

        private void Strike() {
            NailController nail = null;
            foreach (NailController candidate in FindObjectsOfType<NailController>()) {
                if (((Vector2)(Head.position - candidate.Top.position)).magnitude < candidate.Radius) {
                    nail = candidate;
                }
            }

            if (nail && nail != Nail && nail.State == NailState.Idle && Velocity.y < 0) {
                nail.Drive(0.4f);
            }
            Nail = nail;
        }

        private Vector3 TouchToWorldPoint(Touch touch) {
            Camera camera = TouchArea.Camera;
            return camera.ScreenToWorldPoint((Vector3)touch.Position + (transform.position.z - camera.transform.position.z) * Vector3.forward);
        }
    }
}
