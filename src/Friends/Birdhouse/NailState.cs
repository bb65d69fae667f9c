/*
 * Nail phases; HammerItem strikes only Idle nails, and the birdhouse waits for Complete.
 */
namespace Friends.Birdhouse {
    public enum NailState {
        Idle,
        Drive,
        Complete
    }
}
