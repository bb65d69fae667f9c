/*
 * Runs a callback over the characters under the enclosing SceneController. EachHero calls it for
 * all of them, and EachHeroLookingAtThis only for those whose face currently tracks this object's
 * transform. With no SceneController above this object, neither method calls the callback.
 */
using UnityEngine;

namespace Friends.Birdhouse {
    public class HeroHelper : MonoBehaviour {

        public delegate void HeroBlock(HeroController hero);
        
        public void EachHero(HeroBlock block) {
            SceneController scene = GetComponentInParent<SceneController>();

            if (scene != null) {
                HeroController[] heroes = scene.GetComponentsInChildren<HeroController>();

                foreach (HeroController hero in heroes) {
                    if (hero != null) {
                        block(hero);
                    }
                }
            }
        }

        public void EachHeroLookingAtThis(HeroBlock block) {
            SceneController scene = GetComponentInParent<SceneController>();

            if (scene != null) {
                HeroController[] heroes = scene.GetComponentsInChildren<HeroController>();

                foreach (HeroController hero in heroes) {
                    // Heroes without a face are skipped, and the target is matched by Transform
                    // identity.
                    if (hero != null &&
                        hero.Face != null &&
                        hero.Face.Target == GetComponent<Transform>()) {
                            block(hero);
                    }
                }
            }
        }
    }
}
