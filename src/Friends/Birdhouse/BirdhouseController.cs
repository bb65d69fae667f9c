/*
 * The birdhouse the heroes build. It is Complete once every nail beneath it is driven in; then its
 * sparkles run for two seconds and it keeps the heroes' attention (IsHeroOwner).
 */
using UnityEngine;

namespace Friends.Birdhouse {
    public class BirdhouseController : MonoBehaviour {
        public BirdController Bird {
            get {
                return GetComponentInChildren<BirdController>();
            }
        }

        public bool IsHeroOwner {
            get {
                return State == BirdhouseState.Complete;
            }
        }

        public BirdhouseState State {get; protected set;}

        void Update() {
            if (State == BirdhouseState.Incomplete && IsEveryNailComplete()) {
                State = BirdhouseState.Complete;
                foreach (SparkleController sparkle in GetComponentsInChildren<SparkleController>()) {
                    sparkle.StartSparkling(2.0f);
                }
            }
        }

        private bool IsEveryNailComplete() {
            foreach (NailController nail in GetComponentsInChildren<NailController>()) {
                if (nail.State != NailState.Complete) {
                    return false;
                }
            }

            return true;
        }
    }
}
