/*
 * Bird progress; BirdController sets Complete once its move-in animation ends.
 */
namespace Friends.Birdhouse {
    public enum BirdState {
        Incomplete,
        Complete
    }
}
