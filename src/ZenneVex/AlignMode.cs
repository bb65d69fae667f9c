/*
 * Nine alignment points, rows top to bottom, plus the default None.
 */
namespace ZenneVex {
    public enum AlignMode {
        None,
        TopLeft,
        TopCenter,
        TopRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        BottomLeft,
        BottomCenter,
        BottomRight
    }
}
