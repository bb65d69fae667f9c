/*
 * Names the check's states; an unset value defaults to None.
 */
namespace RalroRel {
    public enum DepthInvertedCheckState {
        None,
        Begin,
        Render,
        End,
        Complete
    }
}
