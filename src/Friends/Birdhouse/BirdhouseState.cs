/*
 * Birdhouse progress; Complete once every nail beneath it is Complete.
 */
namespace Friends.Birdhouse {
    public enum BirdhouseState {
        Incomplete,
        Complete
    }
}
