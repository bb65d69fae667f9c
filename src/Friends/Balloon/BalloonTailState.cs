/*
 * Whether the balloon tail is attached; Unknown is the zero default.
 */
namespace Friends.Balloon {
    public enum BalloonTailState {
        Unknown,
        Attached,
        Detatched
    }
}
