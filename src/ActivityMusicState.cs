/// <summary>
/// Phases of activity music: stopped, fading in, playing, fading out.
/// </summary>
public enum ActivityMusicState {
    Stopped,
    FadeIn,
    Playing,
    FadeOut
}
