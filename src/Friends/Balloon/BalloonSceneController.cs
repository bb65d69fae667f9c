/*
 * Runs the balloon scene. Each LateUpdate it spreads the child balloons in z by their last touch
 * time. The Start coroutine waits until no balloon remains and both heroes are idle, has both say
 * goodbye, and draws the curtain to "WorldScene" once both are looping their goodbye animation.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Friends.Balloon
{
    public class BalloonSceneController : MonoBehaviour
    {
        private bool BalloonsComplete
        {
            get
            {
                return GetComponentsInChildren<BalloonController>().Length == 0 &&
                       Guest.State == HeroState.Idle && Host.State == HeroState.Idle;
            }
        }

        private bool GoodbyeComplete
        {
            get { return Guest.CurrentAnimator == Guest.GoodbyeLoopAnimator && Host.CurrentAnimator == Host.GoodbyeLoopAnimator; }
        }

        /// <summary>
        /// Guest and Host are the first HeroController found under the "Guests" and "Hosts"
        /// children.
        /// </summary>
        private HeroController Guest { get; set; }
        private HeroController Host { get; set; }

        private void Awake()
        {
            Guest = this.transform.Find("Guests").GetComponentInChildren<HeroController>();
            Host = this.transform.Find("Hosts").GetComponentInChildren<HeroController>();
        }

        private void LateUpdate()
        {
            List<BalloonController> balloons = new List<BalloonController>(GetComponentsInChildren<BalloonController>());
            // The descending sort gives the most recently touched balloon z 0, with each older one
            // 0.1 further along z.
            balloons.Sort((BalloonController a, BalloonController b) =>
                              {
                                  return b.TouchTimestamp.CompareTo(a.TouchTimestamp);
                              });

            for (int i = 0; i < balloons.Count; i++)
            {
                Transform t = balloons[i].GetComponent<Transform>();
                Vector3 p = t.position;
                p.z = i * 0.1f;
                t.position = p;
            }
        }

        private System.Collections.IEnumerator Start()
        {
            while (!BalloonsComplete)
                yield return null;

            Guest.Goodbye();
            // Invoke calls the host's Goodbye by name after a one-second delay.
            Host.Invoke("Goodbye", 1f);

            while (!GoodbyeComplete)
                yield return null;

            GameObject.FindObjectOfType<CurtainCallToScene>().DrawCurtain("WorldScene");
        }
    }
}
