/*
 * Moves a nail in steps. Drive starts a coroutine that slides the nail along its Top-to-Bottom
 * vector, and State (Idle, Drive, Complete) tells callers whether another hit is accepted. Once
 * the nail is fully driven, it hides its renderer.
 */
using UnityEngine;
using System.Collections;
using CalterelApp;

namespace Friends.Birdhouse {

    public class NailController : MonoBehaviour {
        private BounceScaleBehaviour _BounceScale;

        /// <summary>
        /// Added the first time it is read, with fixed bounce settings.
        /// </summary>
        public BounceScaleBehaviour BounceScale { 
            get {
                if (!_BounceScale) {
                    _BounceScale = this.gameObject.AddComponent<BounceScaleBehaviour> (); 
                    _BounceScale.AmplitudeInPercent = 15;
                    _BounceScale.DurationInFrames = 30;
                    _BounceScale.Damping = 0.3f;
                    _BounceScale.Strength = 0.2f;
                }
                return _BounceScale;
            }

        }

        public Transform Bottom {get; protected set;}

        public bool IsCompleting {get; protected set;}

        public Vector3 Offset {get; protected set;}

        public float Radius {
            get {
                return 0.5f;
            }
        }

        public NailState State {get; protected set;}

        public Transform Top {get; protected set;}

        public Vector3 Vector {get; protected set;}

        /// <summary>
        /// Offset is the starting world position, and Vector is the nail's length and direction
        /// from the Top child to the Bottom child; both children must exist.
        /// </summary>
        void Awake() {
            Bottom = GetComponent<Transform>().Find("Bottom");
            Offset = GetComponent<Transform>().position;
            Top = GetComponent<Transform>().Find("Top");
            Vector = Bottom.position - Top.position;
        }

        void Start() {
            State = NailState.Idle;
        }

        /// <summary>
        /// Accepts a hit only while Idle, and returns false during a drive or after completion.
        /// </summary>
        public bool Drive(float amount) {
            if (State == NailState.Idle) {
                State = NailState.Drive;
                BounceScale.Trigger();
                StartCoroutine("DriveImpl", amount);
                return true;
            }

            return false;
        }

        IEnumerator DriveImpl(float amount) {
            Transform t = GetComponent<Transform>();
            // Progress is the distance already travelled divided by the nail length. Example: from
            // 0.2 with amount 0.4, the target is 0.6, delta is 0.4 and duration is 0.4 / 1.5 =
            // 0.27 s. The next hit starts at 0.6, which is at least 0.5, so it finishes the nail.
            float initial = (t.position - Offset).magnitude / Vector.magnitude;
            float final = 1.0f;
            float target = Mathf.Clamp(initial + amount, 0, final);

            if (initial >= 0.5f) {
                target = final;
                IsCompleting = true;
            }

            float delta = target - initial;
            float speed = 1.5f;
            float elapsed = 0.0f;
            float duration = delta / speed;
            Vector3 begin = Offset + (Vector * initial);
            Vector3 end = Offset + (Vector * target);

            // Waits five 60 fps frames' worth of time before moving.
            yield return new WaitForSeconds (5.0f / 60.0f);

            while (elapsed < duration) {
                elapsed = elapsed + Time.deltaTime;
                t.position = BrivaLix.Exponential.EaseOut(begin, end, Mathf.Clamp(elapsed / duration, 0.0f, 1.0f));
                yield return null;
            }

            if (target < final) {
                State = NailState.Idle;
            } else {
                GetComponentInChildren<Renderer>().enabled = false;
                State = NailState.Complete;
            }

            IsCompleting = false;
        }
    }   
}
