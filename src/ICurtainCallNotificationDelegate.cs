/// <summary>
/// Told when the curtain starts and finishes opening (In) and closing (Out).
/// </summary>
public interface ICurtainCallNotificationDelegate {
	void TransitionInStart();
	void TransitionInComplete();
	void TransitionOutStart();
	void TransitionOutComplete();
}
