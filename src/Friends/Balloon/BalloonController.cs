/*
 * Drives one touch-controlled balloon through a state machine. Each frame, UpdatePhysics turns the
 * current State and any held touch into Velocity and AngularVelocity and applies them to the
 * transform. UpdateState then advances the inflate and deflate timers and changes State. Every
 * State change goes through the setter to OnStateDidChange, which seeds the timers and spiral
 * parameters, switches which MeshAnimator children are active, and plays or stops sounds. Touch
 * callbacks only set or clear Touch and TouchOffset, and the next frame acts on them. Heroes under
 * the parent BalloonSceneController are puppeted on a grab and react when the balloon pops, floats
 * away or falls out of view.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace Friends.Balloon
{
    /// <summary>
    /// Registers with the touch dispatcher while enabled and receives both bound and unbound
    /// single-touch callbacks. At most one touch controls it at a time, and that touch is held in
    /// Touch.
    /// </summary>
    public class BalloonController : MonoBehaviour, CalterelTouch.ISingleTouchObserver, CalterelTouch.IUnboundSingleTouchObserver
    {
        /// <summary>
        /// Cache filled lazily by the SoundSet property.
        /// </summary>
        [System.NonSerialized] private SoundSet m_SoundSet;
        /// <summary>
        /// Backing field for State. Writes must go through the setter so the change hooks run.
        /// </summary>
        [System.NonSerialized] private BalloonState m_State;

        /// <summary>
        /// Callback type passed to EachHero and EachHeroFollowingBalloon.
        /// </summary>
        private delegate void HeroBlock(HeroController hero);

        #region Properties

        /// <summary>
        /// Climbs to the hierarchy root and returns the first Camera found under it, so the balloon
        /// must share a root with the scene camera. The lookup is repeated on every access, and
        /// ScreenToWorld reads it twice.
        /// </summary>
        private Camera Camera
        {
            get
            {
                Transform t = GetComponent<Transform>();
                while (t.parent != null)
                {
                    t = t.parent;
                }
                return t.GetComponentInChildren<Camera>();
            }
        }

        /// <summary>
        /// Spiral path followed while Deflating. DeflateAngle advances by DeflateSpeed degrees per
        /// frame, DeflateRadius shrinks, DeflateCenter drifts toward DeflateTarget, and
        /// DeflateDirection is +1 or -1. All of these are seeded by InitDeflateParameters.
        /// </summary>
        private float DeflateAngle { get; set; }
        private Vector3 DeflateCenter { get; set; }
        private int DeflateDirection { get; set; }
        private float DeflateRadius { get; set; }
        private float DeflateSpeed { get; set; }
        private Vector3 DeflateTarget { get; set; }

        /// <summary>
        /// Seconds of holding needed to grow from empty to full.
        /// </summary>
        private float InflateDuration
        {
            get { return 4f; }
        }

        private float InflateElapsed { get; set; }

        /// <summary>
        /// Fraction from 0 to 1, for example 2 s elapsed out of 4 gives 0.5.
        /// </summary>
        private float InflateProgress
        {
            get { return Mathf.Clamp(InflateElapsed / InflateDuration, 0f, 1f); }
        }

        /// <summary>
        /// Progress below which a release sends the balloon back to Idle instead of into the
        /// spiral, and below which physics stays off. 0.05 × 4 s means roughly the first 0.2 s of
        /// holding.
        /// </summary>
        private float InflateThreshold
        {
            get { return 0.05f; }
        }

        private float DeflateDuration
        {
            get { return 6f; }
        }

        /// <summary>
        /// Counts down toward 0 during deflation, so DeflateProgress falls from its starting value
        /// to 0.
        /// </summary>
        private float DeflateElapsed { get; set; }

        private float DeflateProgress
        {
            get { return Mathf.Clamp(DeflateElapsed / DeflateDuration, 0f, 1f); }
        }

        private bool IsPlayingAudio
        {
            get
            {
                foreach (AudioSource source in GetComponentsInChildren<AudioSource>())
                {
                    if (source.isPlaying)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// A balloon that is still making sound counts as visible, so it is never destroyed
        /// mid-sound. Otherwise Renderer.isVisible is true while any camera renders a child
        /// renderer.
        /// </summary>
        private bool IsVisible
        {
            get
            {
                if (IsPlayingAudio)
                    return true;
                foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
                {
                    if (renderer.isVisible)
                        return true;
                }
                return false;
            }
        }

        private Vector3 IdlePosition { get; set; }
        /// <summary>
        /// Rest orientation. Its z angle is what UpdatePhysics eases the balloon back toward when
        /// it is untouched in Idle or DeflatingToIdle.
        /// </summary>
        private Quaternion IdleRotation { get; set; }

        /// <summary>
        /// Assigning the current value does nothing. OnStateDidChange runs after m_State is
        /// updated, so reading State inside it gives the new value.
        /// </summary>
        private BalloonState State
        {
            get { return m_State; }
            set
            {
                BalloonState oldState = m_State;
                BalloonState newState = value;
                if (oldState != newState)
                {
                    OnStateWillChange(oldState, newState);
                    m_State = value;
                        
                    OnStateDidChange(oldState, newState);
                }
            }
        }

        /// <summary>
        /// Optional. It is cleared when the balloon pops.
        /// </summary>
        private BalloonTail Tail { get; set; }
        /// <summary>
        /// The controlling touch, or null when the balloon is not held. OnTouchBegan sets it and
        /// OnTouchEnded clears it.
        /// </summary>
        private CalterelTouch.Touch Touch { get; set; }
        /// <summary>
        /// Grab point in the balloon's local space. Each held frame it moves 20% of the way toward
        /// TargetOffset.
        /// </summary>
        private Vector3 TouchOffset { get; set; }

        /// <summary>
        /// Local point the grab drifts toward: 0.1 below the centre while Inflating, and 0.1 above
        /// in every other state.
        /// </summary>
        private Vector3 TargetOffset
        {
            get
            {
                var offset = State == BalloonState.Inflating
                                 ? Vector3.down * 0.1f
                                 : Vector3.up * 0.1f;
                return offset;
            }
        }

        /// <summary>
        /// Time.time of the last successful grab. BalloonSceneController sorts balloons by this
        /// value to layer them in z.
        /// </summary>
        public float TouchTimestamp { get; protected set; }

        /// <summary>
        /// Child animators under "Animators". OnStateDidChange keeps one set active per state, and
        /// TopAnimator's transform is the one that inflate, deflate and Bounce scale.
        /// </summary>
        private CalterelEngine.MeshAnimator BaseAnimator { get; set; }
        private CalterelEngine.MeshAnimator BaseDeflatingAnimator { get; set; }
        private CalterelEngine.MeshAnimator DeflatedAnimator { get; set; }
        private CalterelEngine.MeshAnimator PopAnimator { get; set; }
        private CalterelEngine.MeshAnimator TopAnimator { get; set; }

        private SoundSet SoundSet
        {
            get
            {
                if (m_SoundSet == null)
                {
                    m_SoundSet = GetComponentInChildren<SoundSet>();
                }
                return m_SoundSet;
            }
        }

        /// <summary>
        /// AngularVelocity is in degrees per second about z and Velocity is in world units per
        /// second. UpdatePhysics rebuilds or adjusts both each frame before applying them.
        /// DragResponse is the fraction of the gap to the finger closed per frame.
        /// </summary>
        private float AngularVelocity { get; set; }
        private Vector3 Velocity { get; set; }
        private float DragResponse { get; set; }
        private float DragResponseMin { get; set; }
        private float DragResponseMax { get; set; }

        #endregion

        #region Init & Cleanup

        /// <summary>
        /// InitAnimators must run before the State assignment, because the state hooks switch those
        /// animators on and off.
        /// </summary>
        private void Awake()
        {
            InitAnimators();
            InitDrag();
            InitIdle();
            InitTail();

            State = BalloonState.Idle;
        }

        /// <summary>
        /// Registers only if a dispatcher instance already exists when the balloon is enabled.
        /// </summary>
        private void OnEnable()
        {
            if (CalterelTouch.TouchDispatcher.Instance)
            {
                CalterelTouch.TouchDispatcher.Instance.Add(this, 0, true);
            }
        }

        private void OnDisable()
        {
            if (CalterelTouch.TouchDispatcher.Instance)
            {
                CalterelTouch.TouchDispatcher.Instance.Remove(this);
            }
        }

        /// <summary>
        /// Releases heroes still looking at this balloon: their face target is cleared, and any
        /// still in Puppet state return to idle.
        /// </summary>
        private void OnDestroy()
        {
            EachHeroFollowingBalloon(hero =>
                                         {
                                             hero.Face.Target = null;
                                             if (hero.State == HeroState.Puppet)
                                             {
                                                 hero.Idle();
                                             }
                                         });
        }

        #endregion

        #region Update

        /// <summary>
        /// Physics runs first, on the state left by the previous frame. A transition made in
        /// UpdateState therefore moves the balloon only from the next frame.
        /// </summary>
        private void Update()
        {
            UpdatePhysics();
            UpdateState();
        }

        /// <summary>
        /// Each path must exist under the balloon's transform.
        /// </summary>
        private void InitAnimators()
        {
            BaseAnimator = transform.Find("Animators/Base").GetComponent<CalterelEngine.MeshAnimator>();
            BaseDeflatingAnimator = transform.Find("Animators/BaseDeflating").GetComponent<CalterelEngine.MeshAnimator>();
            DeflatedAnimator = transform.Find("Animators/Deflated").GetComponent<CalterelEngine.MeshAnimator>();
            PopAnimator = transform.Find("Animators/Pop").GetComponent<CalterelEngine.MeshAnimator>();
            TopAnimator = transform.Find("Animators/Top").GetComponent<CalterelEngine.MeshAnimator>();
        }

        /// <summary>
        /// Measures the screen's world-space size at the balloon's depth from the two screen
        /// corners, then randomises the spiral. Direction is ±1, the starting radius is 25–50% of
        /// the shorter side, the speed is 10–15 degrees per frame, and the target is a screen point
        /// at least 100 px from the left and bottom edges.
        /// </summary>
        private void InitDeflateParameters()
        {
            Transform t = GetComponent<Transform>();

            Vector3 screenSize = Vector3.zero;
            screenSize = ScreenToWorld(screenSize);

            Vector3 screenSizeFar = new Vector3(Screen.width, Screen.height, 0f);
            screenSizeFar = ScreenToWorld(screenSizeFar);

            Vector3 worldSize = screenSizeFar - screenSize;

            // Mathf.Sign returns 1 for 0, so the direction is never 0.
            var direction = Mathf.Sign(Random.Range(-1f, 1f));
            var startRadius = Mathf.Min(worldSize.x, worldSize.y) * Random.Range(0.25f, 0.5f);
            var speed = Random.Range(20f, 30f) * 0.5f;

            var x = (float) Random.Range(100, Screen.width - 100);
            var y = (float) Random.Range(100, Screen.height - 100);
            var p = new Vector2(x, y);

            DeflateDirection = (int) direction;
            DeflateAngle = 0f;
            DeflateRadius = startRadius;
            // Puts the balloon on the circle at angle 0. With direction 1 and radius R the centre
            // is R to the left, and r = (R,0) lands back on the balloon. With direction -1 the
            // centre is R to the right, and r = (-R,0) also lands on it.
            DeflateCenter = t.position - (Vector3.right * startRadius * direction);
            DeflateSpeed = speed * direction;
            DeflateTarget = ScreenToWorld(p);
        }

        /// <summary>
        /// The drag response starts at the minimum and is raised by inflate progress in
        /// UpdatePhysics.
        /// </summary>
        private void InitDrag()
        {
            DragResponseMax = 0.5f;
            DragResponseMin = 0.1f;
            DragResponse = DragResponseMin;
        }

        private void InitIdle()
        {
            Transform t = GetComponent<Transform>();

            IdlePosition = t.position;
            IdleRotation = t.rotation;
        }

        /// <summary>
        /// The tail is optional. When present it is given this controller before being stored.
        /// </summary>
        private void InitTail()
        {
            var tail = GetComponentInChildren<BalloonTail>();

            if (tail != null)
            {
                tail.Init(this);
            }

            Tail = tail;
        }

        /// <summary>
        /// Eases DeflateProgress into a top scale between 0.3 and 1. Once the scale is within 0.05
        /// of the minimum (below 0.35), it snaps to 0.3 and zeroes DeflateElapsed. That makes
        /// DeflateProgress 0, so the next UpdateState ends the deflation.
        /// </summary>
        private void ApplyDeflateScale()
        {
            var minScale = 0.3f;
            var maxScale = 1f;
            var progress = BrivaLix.Exponential.EaseOut(0f, 1f, DeflateProgress);
            var scale = minScale + (maxScale - minScale) * progress;
            var threshold = 0.05f;

            if (scale - minScale < threshold)
            {
                scale = minScale;
                DeflateElapsed = 0f;
            }

            Transform t = TopAnimator.GetComponent<Transform>();
            t.localScale = Vector3.one * scale;
        }

        /// <summary>
        /// Uses the same ease and scale range as deflation, so switching between the two keeps the
        /// size continuous. At a scale of 0.95 or more it snaps to 1 and sets the elapsed time to
        /// the full duration. That makes InflateProgress 1, so the next UpdateState switches to
        /// Inflated.
        /// </summary>
        private void ApplyInflateScale()
        {
            var minScale = 0.3f;
            var maxScale = 1f;
            var progress = BrivaLix.Exponential.EaseOut(0f, 1f, InflateProgress);
            var scale = minScale + (maxScale - minScale) * progress;
            var threshold = 0.05f;

            if (maxScale - scale < threshold)
            {
                scale = maxScale;
                InflateElapsed = InflateDuration;
            }
            Transform t = TopAnimator.GetComponent<Transform>();
            t.localScale = Vector3.one * scale;
        }

        /// <summary>
        /// Builds Velocity and AngularVelocity from the state and touch, then applies both to the
        /// transform at the end.
        /// </summary>
        private void UpdatePhysics()
        {
            Transform t = GetComponent<Transform>();

            var shouldProcessPhysics = false;

            // Physics is off in Idle, DeflatingToIdle and Pop, and in Inflating until the
            // threshold is reached.
            switch (State)
            {
                case BalloonState.Idle:
                case BalloonState.DeflatingToIdle:
                case BalloonState.Pop:
                    shouldProcessPhysics = false;
                    break;

                case BalloonState.Inflating:
                    shouldProcessPhysics = (InflateProgress >= InflateThreshold);
                    break;

                default:
                    shouldProcessPhysics = true;
                    break;
            }

            // This zeroing does not freeze rotation. The Idle/DeflatingToIdle block below still
            // sets AngularVelocity, and the final step applies it.
            if (shouldProcessPhysics == false)
            {
                AngularVelocity = 0f;
                Velocity = Vector3.zero;
            }
            else if (Touch != null)
            {
                var dragMargin = 0.5f;
                var dragMarginThreshold = InflateThreshold;
                // Ramps the drag response from 0.1 at progress 0.05 up to 0.5 at progress 0.5. For
                // example, at progress 0.275 the ratio is 0.225 / 0.45 = 0.5, which gives
                // DragResponse 0.3.
                var dragMarginProgress = Mathf.Clamp((InflateProgress - dragMarginThreshold) /
                                                     (dragMargin - dragMarginThreshold),
                                                     0f, 1f);

                DragResponse = Mathf.Lerp(DragResponseMin, DragResponseMax, dragMarginProgress);

                Vector3 touchOffset = Vector3.Lerp(TouchOffset, TargetOffset, 0.2f);
                Vector3 touchWorldPosition = t.TransformPoint(touchOffset);
                Vector3 p = ScreenToWorld(Touch.Position);
                Vector3 d = p - touchWorldPosition;
                // Dividing by deltaTime means the following integration closes DragResponse of the
                // gap this frame. Going through Vector2 drops z, so dragging never moves the
                // balloon in depth.
                Vector2 v = d * DragResponse / Time.deltaTime;

                TouchOffset = touchOffset;
                Velocity = v;
            }

            if (State == BalloonState.Idle || State == BalloonState.DeflatingToIdle)
            {
                if (Touch == null)
                {
                    // Turns 10% of the shortest angular gap to the rest angle per frame.
                    float a = t.rotation.eulerAngles.z;
                    float b = IdleRotation.eulerAngles.z;
                    float a2b = CalculateAngularVelocity(a, b);
                    AngularVelocity = a2b * 0.1f / Time.deltaTime;
                }
            }

            if (State == BalloonState.Inflating && Touch != null)
            {
                // While held and inflating, turns toward the balloon's right axis pointing along
                // world +x (z angle 0). The sign of the 2D cross product picks the turning
                // direction, and the balloon closes 10% of the angle per frame.
                Vector3 worldDirection = Quaternion.Euler(t.localEulerAngles) * Vector3.right;
                Vector2 localDirection = worldDirection;
                Vector2 targetDirection = Vector3.right;
                float sign = Mathf.Sign(localDirection.x * targetDirection.y -
                                        localDirection.y * targetDirection.x);
                float angle = Vector2.Angle(targetDirection, localDirection) * sign;

                AngularVelocity = angle * 0.1f / Time.deltaTime;
            }

            if (State == BalloonState.Deflating && Touch == null)
            {
                // The speed multiplier goes from 1 at full (progress 1) to 0.75 when empty. Note
                // that the angle step is per frame.
                var easing = DeflateProgress;

                float multiplier = 0.75f + easing * 0.25f;

                DeflateAngle = DeflateAngle + DeflateSpeed * multiplier;
                // The radius shrinks by 0.25 units per second, and the centre closes 1% of its
                // distance to DeflateTarget per frame.
                DeflateRadius = DeflateRadius - 0.25f * Time.deltaTime;
                DeflateCenter = Vector3.Lerp(DeflateCenter, DeflateTarget, 0.01f);

                Vector3 r = DeflateRadius * DeflateDirection * new Vector3(Mathf.Cos(DeflateAngle * Mathf.Deg2Rad),
                                                                           Mathf.Sin(DeflateAngle * Mathf.Deg2Rad), 0f);
                float z;
                // Points the balloon along the tangent of the spiral, with one formula for each
                // spin direction.
                if (DeflateSpeed < 0f)
                {
                    z = Mathf.Atan2(-r.x, r.y) * Mathf.Rad2Deg - 90f;
                }
                else
                {
                    z = Mathf.Atan2(r.x, -r.y) * Mathf.Rad2Deg - 90f;
                }
                Quaternion e = Quaternion.Euler(0f, 0f, z);
                Vector3 p = DeflateCenter + r;

                // Both velocities are chosen so that this frame's integration lands exactly on the
                // computed point and heading.
                AngularVelocity = CalculateAngularVelocity(t.rotation.eulerAngles.z, e.eulerAngles.z) / Time.deltaTime;
                Velocity = (p - t.position) / Time.deltaTime;
            }

            if (State == BalloonState.Floating && Touch == null)
            {
                // Floating accelerates upward by 0.05 per frame and Deflated falls by 0.5 per
                // frame, both capped by the clamp below.
                Velocity += Vector3.up * 0.05f;
            }

            if (State == BalloonState.Deflated && Touch == null)
            {
                Velocity += Vector3.down * 0.5f;
            }

            // The cap of 5 is skipped while Deflating, so the spiral can reach its point, and
            // while held, so the drag can follow the finger.
            if (State != BalloonState.Deflating && Touch == null)
            {
                Velocity = Vector3.ClampMagnitude(Velocity, 5f);
            }

            t.localEulerAngles += Vector3.forward * AngularVelocity * Time.deltaTime;
            t.position += Velocity * Time.deltaTime;
        }

        /// <summary>
        /// The blocks run in order on the state left by earlier blocks. Idle→Inflating takes its
        /// first inflate step in the same frame, while a change made by a later block is acted on
        /// only next frame.
        /// </summary>
        private void UpdateState()
        {
            if (State == BalloonState.Idle && Touch != null)
            {
                InflateElapsed = 0f;
                State = BalloonState.Inflating;
            }

            if (State == BalloonState.Inflating)
            {
                if (Touch == null)
                {
                    // Released within about 0.2 s, the balloon shrinks back in place through
                    // DeflatingToIdle. Otherwise it flies the deflating spiral.
                    State = (InflateProgress < InflateThreshold) ? BalloonState.DeflatingToIdle : BalloonState.Deflating;
                }
                else if (InflateProgress < 1f)
                {
                    InflateElapsed += Time.deltaTime;
                    ApplyInflateScale();
                }
                else
                {
                    State = BalloonState.Inflated;
                }
            }

            if (State == BalloonState.Deflating || State == BalloonState.DeflatingToIdle)
            {
                // Grabbing during deflation resumes inflation. OnStateDidChange converts the
                // remaining fullness into inflate time.
                if (Touch != null)
                {
                    State = BalloonState.Inflating;
                }
                else if (DeflateProgress > 0f)
                {
                    DeflateElapsed -= Time.deltaTime;
                    ApplyDeflateScale();
                }
                else if (State == BalloonState.DeflatingToIdle)
                {
                    State = BalloonState.Idle;
                }
                else
                {
                    State = BalloonState.Deflated;
                }
            }

            // Inflated lasts only while the touch is still held. Releasing it sends the balloon up
            // as Floating.
            if (State == BalloonState.Inflated && Touch == null)
            {
                State = BalloonState.Floating;
            }

            // Setting State to Unknown before Destroy runs the default hook, which turns every
            // animator off, and stops the later checks in this frame from matching.
            if (State == BalloonState.Deflated && !IsPlayingAudio && !IsVisible)
            {
                EachHeroFollowingBalloon(hero => hero.Laugh());
                State = BalloonState.Unknown;
                Destroy(this.gameObject);
            }

            // A floating balloon is removed only once it, any sound, and any tail are all out of
            // view. The tail object is destroyed explicitly as well.
            if (State == BalloonState.Floating && !IsPlayingAudio && !IsVisible && (Tail == null || !Tail.IsVisible))
            {
                EachHeroFollowingBalloon(hero => hero.HighFive());
                State = BalloonState.Unknown;
                if (Tail != null)
                {
                    Destroy(Tail.gameObject);
                }
                Destroy(this.gameObject);
            }

            // Pop already detached and cleared the tail, so only the balloon itself is destroyed
            // here.
            if (State == BalloonState.Pop && PopAnimator.IsComplete && !IsPlayingAudio)
            {
                State = BalloonState.Unknown;
                Destroy(this.gameObject);
            }
        }

        #endregion

        #region Touch Observer Protocol

        // 1. Touch is available.
        // 2. Balloon is currently interactable.
        // 3. Touched object has sufficient touch-area to contain the touch.
        // a. We are now in control of the balloon.
        // b. Acknowledge the touch as handled.

        public bool OnTouchBegan(CalterelTouch.Touch touch)
        {
            // GetComponentsInChildren skips inactive objects, so only the meshes of the current
            // state's active animators can be hit.
            if (Touch == null && State != BalloonState.Pop)
            {
                Vector3 touchPosition = ScreenToWorld(touch.Position);
                foreach (Renderer r in GetComponent<Transform>().Find("Animators").GetComponentsInChildren<Renderer>())
                {
                    Vector3 size = r.bounds.size;
                    // Widens the box depth to 10 so that only x and y decide the hit.
                    size.z = 10f;
                    Bounds bounds = r.bounds;
                    bounds.size = size;

                    if (bounds.Contains(touchPosition))
                    {
                        Touch = touch;
                        TouchOffset = this.gameObject.GetComponent<Transform>().InverseTransformPoint(touchPosition);
                        TouchTimestamp = Time.time;

                        // Grabbing a floating balloon pops it. Otherwise every hero in the scene,
                        // not only those watching, becomes this balloon's puppet.
                        if (State == BalloonState.Floating)
                        {
                            EachHeroFollowingBalloon(hero => hero.Laugh());
                            State = BalloonState.Pop;
                        }
                        else
                        {
                            EachHero(hero => hero.Puppet(this));
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The finger's position is read from Touch.Position in UpdatePhysics each frame, so no
        /// per-move handling is needed.
        /// </summary>
        public void OnTouchMoved(CalterelTouch.Touch touch)
        {
        }

        // 1. Touch has ended.
        // 2. We are in control of the balloon.
        // a. We are no longer in control of the balloon.
        // b. Clamp the velocity to 10.
        // c. Acknowlege the end of the touch.

        public void OnTouchEnded(CalterelTouch.Touch touch)
        {
            Touch = null;
            Velocity = Vector3.ClampMagnitude(Velocity, 10f);
        }

        // 1. Touch has been cancelled.
        // 2. We are in control of the balloon.
        // a. We are no longer in control of the balloon.
        // b. Clamp the veolcity to 10.
        // c. Acknowlege the end of the touch.

        public void OnTouchCancelled(CalterelTouch.Touch touch)
        {
            OnTouchEnded(touch);
        }

        /// <summary>
        /// Lets a touch that began elsewhere grab the balloon, except while it is Deflated or
        /// Deflating.
        /// </summary>
        public bool OnUnboundTouchBegan(CalterelTouch.Touch touch)
        {
            switch (State)
            {
                case BalloonState.Deflated:
                case BalloonState.Deflating:
                    return false;

                default:
                    return OnTouchBegan(touch);
            }
        }

        public bool OnUnboundTouchMoved(CalterelTouch.Touch touch)
        {
            // Each unbound move retries the grab, so sliding a finger onto the balloon picks it
            // up.
            return OnUnboundTouchBegan(touch);
        }

        /// <summary>
        /// Unbound end and cancel events are never claimed.
        /// </summary>
        public bool OnUnboundTouchEnded(CalterelTouch.Touch touch)
        {
            return false;
        }

        public bool OnUnboundTouchCancelled(CalterelTouch.Touch touch)
        {
            return false;
        }

        #endregion

        #region State Protocol

        private void OnStateWillChange(BalloonState oldState, BalloonState newState)
        {
        }

        private void OnStateDidChange(BalloonState oldState, BalloonState newState)
        {
            if (newState == BalloonState.Deflating || newState == BalloonState.DeflatingToIdle)
            {
                if (oldState == BalloonState.Inflating)
                {
                    // Carries the current fullness over. For example, InflateProgress 0.5 gives
                    // DeflateElapsed 3 s of 6, which is DeflateProgress 0.5. Any other entry
                    // starts full.
                    DeflateElapsed = InflateProgress * DeflateDuration;
                }
                else
                {
                    DeflateElapsed = DeflateDuration;
                }
                InitDeflateParameters();
            }

            if (newState == BalloonState.Inflating)
            {
                if (oldState == BalloonState.Deflating)
                {
                    // Only a return from Deflating keeps fullness, for example DeflateProgress 0.5
                    // gives 2 s of 4. A return from DeflatingToIdle restarts at 0.
                    InflateElapsed = DeflateProgress * InflateDuration;
                }
                else
                {
                    InflateElapsed = 0f;
                }
            }

            if (newState == BalloonState.Inflated)
            {
                if (Tail != null)
                {
                    Tail.Attach();
                }
                // Bounce takes over TopAnimator's scale for one second after full inflation.
                StartCoroutine(Bounce());
            }

            // Tail is tested through Unity's object truth check.
            if (newState == BalloonState.Pop && Tail)
            {
                Tail.Detatch();
            }

            // Exactly one set of animators is left active for each state. Every other animator is
            // stopped and disabled.
            switch (newState)
            {
                case BalloonState.Idle:
                case BalloonState.Deflated:
                    Activate(DeflatedAnimator);
                    Deactivate(BaseAnimator);
                    Deactivate(BaseDeflatingAnimator);
                    Deactivate(PopAnimator);
                    Deactivate(TopAnimator);
                    break;

                case BalloonState.Deflating:
                    Activate(BaseDeflatingAnimator);
                    Activate(TopAnimator);
                    Deactivate(BaseAnimator);
                    Deactivate(DeflatedAnimator);
                    Deactivate(PopAnimator);
                    BaseDeflatingAnimator.Play();
                    break;

                case BalloonState.DeflatingToIdle:
                    Activate(BaseAnimator);
                    Activate(TopAnimator);
                    Deactivate(BaseDeflatingAnimator);
                    Deactivate(DeflatedAnimator);
                    Deactivate(PopAnimator);
                    break;

                case BalloonState.Floating:
                case BalloonState.Inflated:
                case BalloonState.Inflating:
                    Activate(BaseAnimator);
                    Activate(TopAnimator);
                    Deactivate(BaseDeflatingAnimator);
                    Deactivate(DeflatedAnimator);
                    Deactivate(PopAnimator);
                    break;

                case BalloonState.Pop:
                    Activate(PopAnimator);
                    Deactivate(BaseAnimator);
                    Deactivate(BaseDeflatingAnimator);
                    Deactivate(DeflatedAnimator);
                    Deactivate(TopAnimator);
                    PopAnimator.Play();
                    AngularVelocity = 0f;
                    // The tail is forgotten after detaching, so later cleanup and destruction do
                    // not touch it.
                    Tail = null;
                    Velocity = Vector3.zero;
                    break;

                default:
                    Deactivate(DeflatedAnimator);
                    Deactivate(BaseAnimator);
                    Deactivate(BaseDeflatingAnimator);
                    Deactivate(PopAnimator);
                    Deactivate(TopAnimator);
                    break;
            }

            // Each name must match an entry in the child SoundSet.
            switch (newState)
            {
                case BalloonState.Deflated:
                    SoundSet.Stop("Deflate");
                    SoundSet.Play("Drop");
                    break;

                case BalloonState.Deflating:
                    SoundSet.Play("Deflate");
                    SoundSet.Stop("Inflate");
                    break;

                case BalloonState.DeflatingToIdle:
                    SoundSet.Stop("Inflate");
                    break;

                case BalloonState.Inflated:
                    SoundSet.Play("Drop");
                    SoundSet.Stop("Inflate");
                    break;

                case BalloonState.Inflating:
                    SoundSet.Play("Inflate");
                    SoundSet.Stop("Deflate");
                    break;

                case BalloonState.Floating:
                    SoundSet.Play("Flight");
                    break;

                case BalloonState.Pop:
                    SoundSet.Stop("Flight");
                    break;
            }
        }

        private void Activate(CalterelEngine.MeshAnimator animator)
        {
            animator.gameObject.SetActive(true);
        }

        /// <summary>
        /// Stops the animation before disabling its object.
        /// </summary>
        private void Deactivate(CalterelEngine.MeshAnimator animator)
        {
            animator.Stop(0);
            animator.gameObject.SetActive(false);
        }

        #endregion

        /// <summary>
        /// Returns the signed shortest angle from previousAngle to currentAngle, which callers
        /// divide by deltaTime. For example, 350 to 10 gives -340, wrapped to +20. Inputs from
        /// eulerAngles lie in 0–360, so one wrap is enough.
        /// </summary>
        private float CalculateAngularVelocity(float previousAngle, float currentAngle)
        {
            float angularDelta = currentAngle - previousAngle;

            if (angularDelta > 180f)
            {
                angularDelta -= 360f;
            }
            if (angularDelta < -180f)
            {
                angularDelta += 360f;
            }
            return angularDelta;
        }

        private Vector3 ScreenToWorld(Vector2 point)
        {
            // Uses the z distance from the camera to the balloon as depth, so for a camera looking
            // along z the point lands in the balloon's plane.
            return Camera.ScreenToWorldPoint(
                new Vector3(point.x, point.y,
                            GetComponent<Transform>().position.z - Camera.GetComponent<Transform>().position.z));
        }

        /// <summary>
        /// Three sine oscillations over one second, with an amplitude of 0.2 that a sine ease fades
        /// to 0. At the end, time 1 gives sin(6π) = 0 and envelope 0, so the scale finishes at
        /// exactly 1.
        /// </summary>
        private System.Collections.IEnumerator Bounce()
        {
            var elapsed = 0f;
            var duration = 1f;
            var time = 0f;
            var amplitude = 0.2f;
            var frequency = 3f;

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                time = Mathf.Clamp(elapsed/duration, 0f, 1f);

                var radians = time*Mathf.PI*2f*frequency;
                var bounce = Mathf.Sin(radians);
                var envelope = BrivaLix.Sine.EaseOut(1f, 0f, time);
                var scale = 1f + bounce*amplitude*envelope;

                var t = TopAnimator.GetComponent<Transform>(); 
                t.localScale = Vector3.one * scale;

                yield return null;
            }
        }

        /// <summary>
        /// Runs the block on every HeroController under the enclosing BalloonSceneController. It
        /// does nothing if the balloon has no such ancestor.
        /// </summary>
        private void EachHero(HeroBlock block)
        {
            var scene = GetComponentInParent<BalloonSceneController>();
            if (scene != null)
            {
                foreach (HeroController hero in scene.GetComponentsInChildren<HeroController>())
                {
                    if (hero != null)
                    {
                        block(hero);
                    }
                }
            }
        }

        /// <summary>
        /// Limits the block to heroes whose face is targeting this balloon's transform.
        /// </summary>
        private void EachHeroFollowingBalloon(HeroBlock block)
        {
            var scene = GetComponentInParent<BalloonSceneController>();
            if (scene != null)
            {
                foreach (HeroController hero in scene.GetComponentsInChildren<HeroController>())
                {
                    if (hero != null && hero.Face != null && hero.Face.Target == GetComponent<Transform>())
                    {
                        block(hero);
                    }
                }
            }
        }
    }
}
