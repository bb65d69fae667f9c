/*
 * The bird of the birdhouse above it. Once the birdhouse is complete the bird plays its animation
 * once (it moves in) and is Complete when that animation is.
 */
using UnityEngine;
using CalterelEngine;

namespace Friends.Birdhouse {
    public class BirdController : MonoBehaviour {
        private MeshAnimator Animator {
            get {
                return GetComponentInChildren<MeshAnimator>();
            }
        }

        private BirdhouseController Birdhouse {
            get {
                return GetComponentInParent<BirdhouseController>();
            }
        }

        private bool IsMovingIn {get; set;}

        public BirdState State {get; protected set;}

        void Update() {
            if (!IsMovingIn && Birdhouse.State == BirdhouseState.Complete) {
                IsMovingIn = true;
                Animator.Play(0);
            } else if (IsMovingIn && State == BirdState.Incomplete && Animator.IsComplete) {
                State = BirdState.Complete;
            }
        }
    }
}
