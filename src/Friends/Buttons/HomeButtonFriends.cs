using UnityEngine;

namespace Friends.Buttons {
    /// <summary>
    /// Leaves the activity: Action draws the scene's curtain to WorldScene, where the activities
    /// are chosen.
    /// </summary>
    public class HomeButtonFriends : MonoBehaviour {
        public void Action() {
            FindObjectOfType<CurtainCallToScene>().DrawCurtain("WorldScene");
        }
    }
}
