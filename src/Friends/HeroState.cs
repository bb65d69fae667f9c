/*
 * Names a hero's states; an unset value defaults to Unknown.
 */
namespace Friends {
    public enum HeroState {
        Unknown,
        Celebrate,
        Goodbye,
        HighFive,
        Idle,
        Laugh,
        Ooh,
        Puppet
    }
}
