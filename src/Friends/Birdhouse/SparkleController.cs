/*
 * Shows a looping sparkle animation for a given number of seconds. StartSparkling shows and plays
 * it, Update counts elapsed time and switches to Stopping, and the animator frame callback hides
 * it only when the loop is back at frame 0, so a sparkle is never cut off mid-cycle. Start
 * registers this as the animator's delegate, which the stopping step depends on.
 */
using UnityEngine;
using CalterelEngine;

namespace Friends.Birdhouse {
    public class SparkleController : MonoBehaviour, IMeshAnimatorDelegate {
        protected SparkleState m_State = default(SparkleState);

        public float Duration {get; protected set;}

        public float Elapsed {get; protected set;}

        public SparkleState State {
            get {
                return m_State;
            }

            set {
                SparkleState oldValue = m_State;
                SparkleState newValue = value;

                // Callbacks run only on a change. Stopping has no case in OnStateDidChange, so
                // entering it leaves the clip playing.
                if (oldValue != newValue) {
                    OnStateWillChange(oldValue, newValue);
                    m_State = value;
                    OnStateDidChange(oldValue, newValue);
                }
            }
        }

        private void Start() {
            GetComponent<MeshAnimator>().Delegate = this;
            StopSparkling();
        }

        private void Update() {
            if (State == SparkleState.Running) {
                if (Elapsed < Duration) {
                    Elapsed = Elapsed + Time.deltaTime;
                } else {
                    State = SparkleState.Stopping;
                }
            }
        }

        /// <summary>
        /// Calling this while Running restarts the clip and the timer. Calling it while Stopping
        /// returns to Running, which cancels the pending stop.
        /// </summary>
        public void StartSparkling(float duration) {
            Elapsed = 0.0f;
            Duration = duration;
            GetComponent<MeshAnimator>().Play(0);
            GetComponent<Renderer>().enabled = true;
            State = SparkleState.Running;
        }

        public void StopSparkling() {
            GetComponent<MeshAnimator>().Stop();
            GetComponent<Renderer>().enabled = false;
            State = SparkleState.Stopped;
        }

        public void OnMeshAnimatorPlay(MeshAnimator animator) {
        }

        public void OnMeshAnimatorFrame(MeshAnimator animator) {
            // Stopping waits for the loop to wrap to frame 0 before hiding.
            if (State == SparkleState.Stopping && animator.CurrentIndex == 0) {
                StopSparkling();
            }
        }

        public void OnMeshAnimatorStop(MeshAnimator animator) {
        }

        private void OnStateWillChange(SparkleState oldState, SparkleState newState) {
        }

        private void OnStateDidChange(SparkleState oldState, SparkleState newState) {
            switch (newState) {
                case SparkleState.Running:
                    GetComponent<MeshAnimator>().Play(0);
                    GetComponent<Renderer>().enabled = true;
                    break;
                case SparkleState.Stopped:
                    GetComponent<MeshAnimator>().Stop();
                    GetComponent<Renderer>().enabled = false;
                    break;
            }
        }
    }
}
