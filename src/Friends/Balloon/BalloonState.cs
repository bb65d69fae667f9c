/*
 * Balloon phases; Unknown is zero, the default of an unset field.
 */
namespace Friends.Balloon {
    public enum BalloonState {
        Unknown,
        Idle,
        Inflating,
        Inflated,
        Floating,
        Deflating,
        DeflatingToIdle,
        Deflated,
        Pop
    }
}
