/*
 * Sparkle phases; Stopped, the first member, is the zero default.
 */
namespace Friends.Birdhouse {
    public enum SparkleState {
        Stopped,
        Running,
        Stopping
    }
}
