/*
 * Drives a draggable item that, once revealed, falls under per-frame gravity, lands on a table
 * floor and follows a touch while grabbed. Each Update runs the free, grabbed and offscreen steps,
 * but each one acts only in its own State. Reveal moves State from stashed to free, touch down
 * moves it to grabbed, and Release moves it back to free. Floor height, depth ordering and the
 * grab, release and exit notifications go through the scene's ActivityItemController. Bounce,
 * squish, touch area and sound components are created or found lazily, the first time their
 * properties are read.
 */
using CalterelApp;
using CalterelTouch;
using UnityEngine;
using Touch = CalterelTouch.Touch;

public abstract class ActivityItem : MonoBehaviour {
	#region Constants
	/// <summary>
	/// Values for State: Awake starts at STATE_STASHED, Reveal and Stash switch between it and
	/// STATE_FREE, and Grab and Release switch between STATE_FREE and STATE_GRABBED.
	/// </summary>
	public const int STATE_STASHED = 0;
	public const int STATE_FREE    = 1;
	public const int STATE_GRABBED = 2;
	#endregion

	#region Protected variables
	/// <summary>
	/// Velocities and gravity are world units per frame, because they are applied once per Update
	/// without Time.deltaTime, so motion speed follows frame rate.
	/// </summary>
	protected float BounceAmp           = 15;
	protected int   BounceDurationInFrames = 30;
	protected float BounceDamping       = 0.3f;
	protected float BounceStrength      = 0.2f;
	protected float DragResponse        = 0.2f;
	protected float Friction            = 0.2f;
	protected float Gravity             = 0.5f;
	protected float SquishDamping       = 0.2f;
	protected int   SquishDurationInFrames = 40;
	protected float SquishStrength      = 0.05f;
	protected float SquishMaxAmp        = 40;
	protected float SquishMaxSpeed      = 30;
	/// <summary>
	/// Height above the floor that Release makes sure the item reaches: if its bottom is lower,
	/// TossOntoTableIfBelow gives it enough upward speed.
	/// </summary>
	protected float TableClearance      = 20;
	#endregion

	#region Behaviours
	protected BounceScaleBehaviour m_BounceScale;
	protected ActivityItemController m_ItemController;
	protected Renderer m_Renderer;
	protected TouchArea m_TouchArea;
	protected Transform m_Transform;
	protected SoundSet m_SoundSet;
	protected SquishOnLandBehaviour m_SquishOnLand;
	#endregion

	#region Public fields
	public int DepthGroup;
	public bool RestoreToRestDepth;
	#endregion

	#region Public properties
	public BounceScaleBehaviour BounceScale {
		get {
			if (!m_BounceScale) {
				// The tuning fields are copied only here, on first read, so they must be set
				// before the first grab to take effect.
				m_BounceScale                       = gameObject.AddComponent<BounceScaleBehaviour>();
				m_BounceScale.AmplitudeInPercent    = BounceAmp;
				m_BounceScale.DurationInFrames      = BounceDurationInFrames;
				m_BounceScale.Damping               = BounceDamping;
				m_BounceScale.Strength              = BounceStrength;
			}
			return m_BounceScale;
		}
	}
	public virtual Bounds Bounds {
		get {
			// bounds must be calculated from triggers since renderer bounds are affected by squish effect
			return TouchArea.Bounds;
		}
	}

	public Camera Camera {
		get {
			return TouchArea.Camera;
		}
	}
	public Vector3 GrabPoint {
		get {
			return Transform.TransformPoint(LocalGrabPoint);
		}
		protected set {
			value.z         = Position.z; // position of grab point must not change depth
			// Stored in local space so the point moves with the item; ApplyDragForce pulls this
			// moving point toward the touch.
			LocalGrabPoint  = Transform.InverseTransformPoint(value);
		}
	}
	public ActivityItemController ItemController {
		get {
			m_ItemController = m_ItemController ?? FindObjectOfType<ActivityItemController>();
			return m_ItemController;
		}
	}
	public virtual Bounds LocalBounds {
		get {
			// bounds must be calculated from triggers since renderer bounds are affected by squish effect
			return TouchArea.LocalBounds;
		}
	}
	public Vector3 LocalGrabPoint {
		get;
		protected set;
	}
	public virtual float RestHeightOnTable {
		get {
			return RestPositionOnTable.y;
		}
	}
	public Vector3 RestPositionOnTable {
		get;
		set;
	}
	public Touch Touch {
		get;
		protected set;
	}
	public TouchArea TouchArea {
		get {
			if (!m_TouchArea) {
				// Creating the touch area also adds the observer wired to OnTouchDown, which is
				// how a touch reaches Grab; Awake reads Bounds, so every item is touchable from
				// the start.
				m_TouchArea             = gameObject.AddComponent<TouchArea>();
				m_TouchArea.Camera      = Camera.main;
				m_TouchArea.UseRendererBounds = true;
				m_TouchArea.UseUnboundTouches = true;
				var observer            = gameObject.AddComponent<TouchAreaObserver>();
				observer.TouchDownDelegate = OnTouchDown;
			}
			return m_TouchArea;
		}
	}
	public Transform Transform {
		get {
			m_Transform = m_Transform ?? GetComponent<Transform>();
			return m_Transform;
		}
	}
	public Renderer Renderer {
		get {
			m_Renderer = m_Renderer ?? GetComponentInChildren<Renderer>();
			return m_Renderer;
		}
	}
	public SoundSet SoundSet {
		get {
			m_SoundSet = m_SoundSet ?? GetComponentInChildren<SoundSet>();
			return m_SoundSet;
		}
	}
	public SquishOnLandBehaviour SquishOnLand {
		get {
			if (!m_SquishOnLand) {
				m_SquishOnLand                  = gameObject.AddComponent<SquishOnLandBehaviour>();
				m_SquishOnLand.Damping           = SquishDamping;
				m_SquishOnLand.DurationInFrames  = SquishDurationInFrames;
				m_SquishOnLand.Strength          = SquishStrength;
				m_SquishOnLand.LocalBottom       = LocalBounds.center + LocalBounds.extents.y * Vector3.down; // need this info up front
			}
			return m_SquishOnLand;
		}
	}
	public int State {
		get;
		protected set;
	}
	#endregion

	#region Implicit properties
	public Vector3 Position {
		get {
			return Transform.position;
		}
		set {
			Transform.position = value;
		}
	}
	public Vector3 Velocity {
		get;
		protected set;
	}
	#endregion

	#region Public methods
	public virtual void Reveal() {
		// show if hidden
		if (State == STATE_STASHED) {
			gameObject.SetActive(true);
			State = STATE_FREE;
		}
	}
	public virtual void Stash() {
		// hide if visible
		if (State != STATE_STASHED) {
			gameObject.SetActive(false);
			State = STATE_STASHED;
		}
	}
	#endregion

	#region Implicit methods (messages)
	protected virtual void Awake() {
		// For example, a bounds center y of 2 and extents y of 0.5 give a rest y of 1.5; this
		// value later serves both as floor height and as rest depth.
		RestPositionOnTable = Bounds.center + Bounds.extents.y * Vector3.down; // need this info up front
		gameObject.SetActive(false); // hide item on awake to wait until theatre has initialized
		State = STATE_STASHED;
	}
	protected virtual void Reset() {}
	protected virtual void Start() {}
	/// <summary>
	/// A release in UpdateGrabbed sets STATE_FREE after UpdateFree has run, so free physics starts
	/// on the next frame.
	/// </summary>
	protected virtual void Update() {
		UpdateFree();
		UpdateGrabbed();
		UpdateInvisible();
	}
	protected virtual void UpdateFree() {
		if (State == STATE_FREE) {
			// The order matters: ApplyFloor must see the item after it moved so it can lift it
			// back onto the floor.
			ApplyGravity();
			ApplyVelocity();
			ApplyFloor();
		}
	}
	protected virtual void UpdateGrabbed() {
		if (State == STATE_GRABBED) {
			// The touch is polled each frame, so a lifted finger is noticed on the next Update.
			if (Touch.IsCancelledOrEnded) {
				Release();
			} else {
				ApplyDragForce();
				ApplyVelocity();
			}
		}
	}
	protected virtual void UpdateInvisible() {
		if (!Renderer.isVisible) {
			// HACK disable items as they roll offscreen
			if (State == STATE_FREE && !IsOnOrAboveScreen) {
				gameObject.SetActive(false);
				ItemController.OnItemExitScreen(this);
			}
		}
	}
	protected virtual void OnTouchDown(TouchArea touchArea, Touch touch) {
		Grab(touch);
	}
	#endregion

	#region Protected methods
	protected virtual void Grab(Touch touch) {
		// Ignored while already grabbed, so a second touch can't take over the item.
		if (State != STATE_GRABBED) {
			GrabPoint = TouchToWorldPoint(touch);
			Touch = touch;
			State = STATE_GRABBED;
			ItemController.OnItemGrabbed(this);
			TriggerBounceScale();
			PlaySound("Grab");
		}
	}
	protected virtual void Release() {
		// Runs while State is still grabbed, so an item released below the floor skips
		// RestoreDepth here and gets its depth back from OnHitTable on landing.
		RestoreDepth();
		TossOntoTableIfBelow(TableClearance);
		Touch = null;
		State = STATE_FREE;
		ItemController.OnItemReleased(this);
	}
	protected virtual void ApplyDragForce() {
		Vector3 target = TouchToWorldPoint(Touch);
		Vector3 delta = target - GrabPoint;
		// Replaces the velocity rather than adding to it, so the item closes a fixed fraction of
		// the gap each frame; for example, a 10-unit gap with 0.2 response gives a 2-unit step.
		Velocity = delta * DragResponse;
	}
	protected virtual void ApplyFloor() {
		if (!IsMovingUp && !IsAboveFloor) {
			// location
			Vector3 previousVelocity = Velocity;
			// Adding |y| to a non-positive y cancels it, e.g. -3 becomes 0, so downward motion
			// stops at the floor.
			Velocity += Mathf.Abs(Velocity.y) * Vector3.up; // bounce
			// DeltaFloor.y is zero or negative here, so this puts the bottom exactly on the floor.
			Position += Mathf.Abs(DeltaFloor.y) * Vector3.up; // correct position to floor
			// velocity
			ApplyFriction();
			// hit
			if (previousVelocity.y + Gravity < 0) { // with prediction for next frame's update
				OnHitTable(previousVelocity); // note: use velocity before bounce was applied
			}
		}
	}
	protected virtual void OnHitTable(Vector3 velocity) {
		RestoreDepth();
		TriggerSquishOnLand(velocity);
		PlaySound("Land");
	}
	protected void RestoreDepth() {
		// Returns early if already at rest depth, or while grabbed below the floor; otherwise the
		// controller sets the rest z and reorders touch priorities.
		if (RestoreToRestDepth) {
			if (Position.z == RestPositionOnTable.z) {
				return;
			}
			if (State == STATE_GRABBED && !IsAboveFloor) {
				// dragged slowly until below floor, causing item not to level
				return;
			}
			ItemController.RestoreItemToRestDepth(this);
		}
	}
	protected void TossOntoTableIfBelow(float clearance) {
		// DeltaFloor.y is the bottom's height above the floor, e.g. 5 with clearance 20 triggers a
		// toss; with no floor it is +Infinity and no toss happens.
		if (DeltaFloor.y < clearance) {
			TossOntoTable(clearance);
		}
	}
	protected void TossOntoTable(float clearance) {
		// collect info
		var currentOffset = DeltaFloor.y;
		var deltaOffset   = clearance - currentOffset;
		// sqrt(2gh) is the launch speed whose peak climbs h under per-frame gravity g, e.g. g 0.5
		// and bottom 5 with clearance 20 (h 15) gives about 3.87.
		var Vy = Mathf.Sqrt(2 * Gravity * deltaOffset);
		// fling upward with parabola constrained to table
		var velocity = Velocity;
		velocity.x *= 0.2f; // reduce force in X
		// Max keeps a faster upward throw instead of slowing it down.
		velocity.y = Mathf.Max(Vy, velocity.y); // fling upward
		Velocity = velocity;
	}
	protected void TossOntoTable(float clearance, float dx) {
		// collect info
		Position += Vector3.right * dx;
		var d = DeltaFloor.y;
		Position -= Vector3.right * dx;
		var h = clearance - d;
		var Vy = Mathf.Sqrt(2 * Gravity * h);
		// Flight time is the rise to the peak (Vy/g) plus the fall through clearance; e.g. h 20,
		// clearance 20 and g 0.5 give about 8.9 + 8.9 = 17.9 frames, so dx 36 gives vx of about 2.
		var Tr = Vy / Gravity + Mathf.Sqrt(2 * clearance / Gravity);
		// fall over to the right
		var velocity = Vector3.zero;
		velocity.x = dx / Tr;
		velocity.y = Vy;
		Velocity = velocity;
	}
	protected virtual void TriggerBounceScale() {
		// Cancels an active squish and resets its starting scale, so the bounce starts from the
		// unsquished size.
		if (IsSquishing) {
			Transform.localScale = SquishOnLand.InitialScale;
			SquishOnLand.enabled = false; // override squish when grabbed
		}
		BounceScale.Trigger();
	}
	protected virtual void TriggerSquishOnLand(Vector3 velocity) {
		if (IsBouncing) {
			Transform.localScale = BounceScale.InitialScale;
			BounceScale.enabled = false; // override bounce when released
		}
		// Amplitude grows linearly with landing speed up to SquishMaxAmp, e.g. speed 15 with max
		// speed 30 and max amp 40 gives 20, and speed 45 gives 40.
		SquishOnLand.AmplitudeInPercent = Mathf.Min(SquishMaxAmp * Mathf.Abs(velocity.y) / SquishMaxSpeed, SquishMaxAmp);
		SquishOnLand.Trigger();
	}
	protected void ApplyFriction() {
		// The clamp keeps the factor in [0,1], so a Friction above 1 stops the item rather than
		// reversing it.
		Velocity *= Mathf.Clamp(1 - Friction, 0, 1);
	}
	protected void ApplyGravity() {
		Velocity += Gravity * Vector3.down;
	}
	protected void ApplyVelocity() {
		Position += Velocity;
	}
	protected void PlaySound(string key) {
		// Does nothing when the item has no SoundSet in its children.
		if (SoundSet) {
			SoundSet.Play(key);
		}
	}
	protected void PlaySound(string key, float delay) {
		if (SoundSet) {
			SoundSet.PlayDelayed(key, delay);
		}
	}
	#endregion

	#region Implicit properties
	protected Vector3 Bottom {
		get {
			var bounds = Bounds;
			return bounds.center + bounds.extents.y * Vector3.down;
		}
	}
	protected Vector3 DeltaFloor {
		get {
			// Positive when the bottom is above the floor, and +Infinity when the controller
			// reports no floor.
			return Bottom - Floor;
		}
	}
	protected virtual Vector3 Floor {
		get {
			return ItemController.Floor(this);
		}
	}
	protected bool IsAboveFloor {
		get {
			return DeltaFloor.y > 0;
		}
	}
	public bool IsBouncingOrSquishing {
		get {
			return IsBouncing || IsSquishing;
		}
	}
	public bool IsBouncing {
		get {
			// Reads the component without creating it, unlike the BounceScale property.
			var scale = GetComponent<BounceScaleBehaviour>();
			return scale && scale.enabled;
		}
	}
	public bool IsSquishing {
		get {
			var scale = GetComponent<SquishOnLandBehaviour>();
			return scale && scale.enabled;
		}
	}
	protected bool IsMovingUp {
		get {
			return Velocity.y > 0;
		}
	}
	protected bool IsOnOrAboveScreen {
		get {
			var bounds = Bounds; // calculate from current position (we've just moved)
			var min = ScreenToWorldPoint(Vector2.zero);
			var max = ScreenToWorldPoint(new Vector2(Screen.width, Screen.height));
			// Measured at the item's depth plane; items above the top edge still count as on
			// screen.
			return !IsBelowScreen && bounds.max.x > min.x && bounds.min.x < max.x;
		}
	}
	protected bool IsBelowScreen {
		get {
			return Bounds.max.y <= ScreenToWorldPoint(Vector2.zero).y;
		}
	}
	#endregion

	#region Convenience methods
	protected Vector3 ScreenToWorldPoint(Vector2 screenPoint) {
		// The z offset is the item's distance from the camera along world z, which
		// ScreenToWorldPoint takes as depth, so the point lands at the item's depth.
		return Camera.ScreenToWorldPoint((Vector3)screenPoint + (Position.z - Camera.transform.position.z) * Vector3.forward);
	}
	protected Vector3 TouchToWorldPoint(Touch touch) {
		return ScreenToWorldPoint(touch.Position);
	}
	#endregion
}
