/// <summary>
/// Marks a curtain delegate that takes the extra notifications; none are sent yet.
/// </summary>
public interface ICurtainCallExtrasNotificationDelegate {
}
