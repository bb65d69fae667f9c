using UnityEngine;

namespace Friends.Bubble
{
    /**
    Marks the friends' branch of the scene as the guest's or the host's.
    */
    public class ActivateChildByHeroName : MonoBehaviour
    {
        public enum HeroTypes
        {
            Guest,
            Host
        }

        [Tooltip("Whose branch this is")]
        public HeroTypes HeroType;
    }
}
