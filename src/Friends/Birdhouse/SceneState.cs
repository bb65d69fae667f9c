/*
 * Birdhouse scene phases; Running, the first member, is the zero default.
 */
namespace Friends.Birdhouse {
    public enum SceneState {
        Running,
        Timeout,
        Goodbye,
        Complete
    }
}
