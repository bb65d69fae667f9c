/*
 * A draggable watering can with its own per-frame physics. A touch anywhere grabs it: the
 * TouchArea is built lazily, and its observer routes touch-down to Grab. While grabbed, the can
 * eases toward the touch and tilts with height. Once tilted near 80 degrees, it sprays two drops
 * every seven frames through WaterDropManager. It is released only after the touch ends and more
 * than 20 drops are counted. Free, it falls under gravity onto a floor captured in Start and
 * squishes on landing. If it sinks out of view below the floor, it is reset and tossed back up. A
 * looping AudioSource fades with spraying.
 */
using UnityEngine;
using CalterelTouch;
using CalterelApp;

public class PlantWaterCan : MonoBehaviour
{
    #region Park
    
    private TouchArea m_TouchArea;
    public  TouchArea TouchArea
    {
        get
        {
            // Built on first access. Bounds, LocalBounds and Camera below all read from it, and
            // Start touches it first.
            if (!m_TouchArea) {
                m_TouchArea = gameObject.AddComponent<TouchArea>();
                m_TouchArea.Camera = Camera.main;
                m_TouchArea.TouchAnywhere = true;
                m_TouchArea.UseRendererBounds = true;
                m_TouchArea.UseUnboundTouches = true;

                var observer = gameObject.AddComponent<TouchAreaObserver>();
                observer.TouchDownDelegate = OnTouchDown;
            }
            return m_TouchArea;
        }
    }
    
    private Transform m_Transform;
    public  Transform Transform { get { return m_Transform = m_Transform ?? GetComponent<Transform>(); } }
    
    private Renderer m_Renderer;
    public  Renderer Renderer { get { return m_Renderer = m_Renderer ?? GetComponent<Renderer>(); } }
    
    private Transform m_Center;
    private Transform m_Left;
    private Transform m_Right;
    
    private SquishOnLandBehaviour m_SquishOnLand;
    public  SquishOnLandBehaviour SquishOnLand
    {
        get
        {
            if (!m_SquishOnLand) {
                m_SquishOnLand = gameObject.AddComponent<SquishOnLandBehaviour>();
                m_SquishOnLand.Damping = 0.2f;
                m_SquishOnLand.DurationInFrames = 40;
                m_SquishOnLand.Strength = 0.05f;
                // Bottom centre of the can's local bounds: centre moved down by the vertical
                // extent.
                m_SquishOnLand.LocalBottom = LocalBounds.center + LocalBounds.extents.y * Vector3.down;
            }
            return m_SquishOnLand;
        }
    }

    private WaterDropManager m_WaterDropManager;
    private WaterDropManager WaterDropManager { get { return m_WaterDropManager = m_WaterDropManager ?? FindObjectOfType<WaterDropManager>(); } }

    private SoundSet m_SoundSet;
    public  SoundSet SoundSet { get { return m_SoundSet = m_SoundSet ?? GetComponentInChildren<SoundSet>(); } }

    #endregion
    
    #region Runtime
    
    public Vector3 Position { get { return Transform.position; } set { Transform.position = value; } }

    /// <summary>
    /// Only the z angle is kept; setting Rotation zeroes x and y.
    /// </summary>
    public float Rotation { get { return Transform.eulerAngles.z; } set { Transform.eulerAngles = value * Vector3.forward; } }

    /// <summary>
    /// Per-frame displacement in world units; ApplyVelocity adds it each Update without scaling by
    /// frame time.
    /// </summary>
    public Vector3 Velocity { get; set; }
    
    #endregion
    
    #region Touches
    
    public CalterelTouch.Touch Touch { get; private set; }
    
    #endregion

    #region System Messages
    
    void Start()
    {
        TouchArea.enabled = true;
                
        StartPosition = Position;
        // Floor is the can's bottom point at its starting rest, and all floor tests compare
        // against it.
        Floor = Bottom;
    }
    
    void Update()
    {
        // Only one of these acts per frame, since each checks IsGrabbed.
        UpdateFree();
        UpdateGrabbed();
        UpdateInvisible();

        UpdateWaterSound();
    }
    
    #endregion

    #region Touch Handling
    
    void OnTouchDown(TouchArea touchArea, CalterelTouch.Touch touch)
    {
        Grab(touch);
    }
    
    #endregion
    
    #region Free
    
    private void UpdateFree()
    {
        if (IsGrabbed) return;
        
        UpdateRotation();

        ApplyGravity();
        ApplyVelocity();
        ApplyFloor();
    }
    
    #endregion

    #region Grabbed
    
    private void UpdateGrabbed()
    {
        if (!IsGrabbed) return;
        
        // Ending the touch too early keeps the can grabbed, dragging and spraying until more than
        // 20 drops are counted.
        if (Touch.IsCancelledOrEnded && HasSpawnedEnoughDrops) {
            Release();
        }
        else {
            UpdateRotation();
            
            Drag();
            ApplyVelocity();
            
            Spray();
        }
    }
    
    private void Grab(CalterelTouch.Touch touch)
    {
        // The drop count and grab sound reset only on a fresh grab; a touch while held just
        // replaces Touch.
        if (!IsGrabbed) {
            DropsSpawnedSinceGrab = 0;
            PlaySound("Grab"); 
        }
        Touch = touch;
    }
    
    private void Release()
    {
        // A can released at or below the floor is tossed up to 40 units above it.
        if (!IsAboveFloor) TossOntoFloor(40f);
        Touch = null;
    }

    private void Drag()
    {
        // Covers 20% of the remaining gap per frame. Example: 100 units away gives velocity 20.
        Velocity = 0.2f * (TouchToWorldPoint(Touch) + DragOffset - Position);
    }

    private Vector3 DragOffset { get { return Vector3.zero; } }

    private void UpdateRotation()
    {
        // Eases 35% of the way toward the target angle each frame.
        Rotation += 0.35f * (TargetRotation - Rotation);
    }
    
    private float TargetRotation { get { return IsGrabbed ? GrabbedRotation : 0f; } }
    
    private float GrabbedRotation
    {
        get
        {
            var d = Position.y - StartPosition.y;
            var D = WateringHeight - StartPosition.y;
            // Tilt grows with the fraction of the climb from the start height to WateringHeight,
            // clamped to 0..1. Example: start y=-350 and y=-250 give 100/200=0.5, so 40 degrees.
            var a = Mathf.Clamp(d / D, 0f, 1f);
            return WateringRotation * a;
        }
    }
    
    /// <summary>
    /// True between 70 and 90 degrees.
    /// </summary>
    private bool HasReachedWateringRotation { get { return Mathf.Abs(WateringRotation - Rotation) < 10f; } }
    
    private float WateringRotation { get { return 80f; } }
    
    #endregion
    
    #region Physics
    
    private void ApplyGravity() { Velocity += Gravity; }

    private Vector3 Gravity { get { return 0.5f * Vector3.down; } }

    private void ApplyVelocity() { Position += Velocity; }

    private void ApplyFloor()
    {
        // Only a can that is not rising and has its bottom at or below the floor is corrected.
        if (!IsMovingUp && !IsAboveFloor) {
            var velocity = Velocity;

            // Adding |vy| cancels downward speed; it does not bounce. Example: vy=-10 becomes 0.
            Velocity += Mathf.Abs(Velocity.y) * Vector3.up;
            // Lifts the can by its sink depth so its bottom sits on the floor.
            Position += Mathf.Abs(DeltaFloor.y) * Vector3.up;
            
            ApplyFriction();

            // Uses the velocity from before correction. A resting can gets vy=-0.5 from one frame
            // of gravity, and -0.5-(-0.5)=0, so landing fires only when falling faster than that.
            if (velocity.y - Gravity.y < 0f) OnHitFloor(velocity);
        }
    }
    
    private void OnHitFloor(Vector3 velocity)
    {
        Rotation = 0f;
        TriggerSquishOnLand(velocity);
        if (Renderer.isVisible) PlaySound("Land");
    }
    
    private void TriggerSquishOnLand(Vector3 velocity)
    {
        var max = 40f;
        var full = 30f;
        // Scales with fall speed: 30 units per frame gives the full 40%, capped there. Example:
        // vy=-15 gives 20%.
        SquishOnLand.AmplitudeInPercent = Mathf.Min(max * Mathf.Abs(velocity.y) / full, max);
        SquishOnLand.Trigger();
    }

    private void TossOntoFloor(float height)
    {
        var d = height - DeltaFloor.y;
        // From v²=2gh with gravity 0.5 per frame, impact equals sqrt(d). Example: bottom 60 below
        // the floor, height 40, so d=100 and speed 10.
        var impact = Mathf.Sqrt(2f * Mathf.Abs(d * Gravity.y));

        var velocity = Velocity;
        velocity.x *= 0.2f;
        // Horizontal speed drops to 20%, and upward speed is at least the impact value.
        velocity.y = Mathf.Max(impact, velocity.y);
        Velocity = velocity;
        PlaySound("Reappear");
    }

    private void ApplyFriction() { Velocity = Vector3.Scale(Velocity, Friction); }
    
    /// <summary>
    /// Damps x by 10% per floor frame and leaves y and z unchanged.
    /// </summary>
    private Vector3 Friction { get { return (0.9f * Vector3.right) + Vector3.up + Vector3.forward; } }

    private Vector3 Bottom
    {
        get
        {
            var rotation = Rotation;
            // Rotation is zeroed while bounds are read so the tilt does not move the floor contact
            // point, then restored.
            Rotation = 0f;
            var bounds = Bounds;
            Rotation = rotation;
            return bounds.center + bounds.extents.y * Vector3.down;
        }
    }
    
    private Vector3 DeltaFloor { get { return Bottom - Floor; } }

    private bool IsMovingUp { get { return Velocity.y > 0f; } }

    #endregion

    #region Spray
    
    private void Spray()
    {
        // Counts down every grabbed frame; ready once it reaches 0 or below.
        var ready = --FramesBeforeNextWaterDrop < 1;
        if (ready && HasReachedWateringRotation) {
            SprayWaterDrop();
            SprayWaterDrop();
        } else if (ready && !IsAboveWateringHeight) {
            ++DropsSpawnedSinceGrab;
        }
    }
    
    private void SprayWaterDrop()
    {
        // Spawn point is random along the Left–Right line, pushed 1 unit in z. It moves outward
        // from Center at speed 1 to 2.
        var position = Vector3.Lerp(Left, Right, Random.value) + Vector3.forward;
        
        var direction = (position - Center).normalized;
        
        var velocityFactor = 1f + 1f * Random.value;
        
        var velocity = velocityFactor * direction;

        ++DropsSpawnedSinceGrab;
        WaterDropManager.SpawnWaterDrop(position, velocity);
        
        FramesBeforeNextWaterDrop = 7;
    }
    
    private int DropsSpawnedSinceGrab { get; set; }
    
    private bool HasSpawnedEnoughDrops { get { return DropsSpawnedSinceGrab > MinDropsPerGrab; } }

    private int MinDropsPerGrab { get { return 20; } }

    private int FramesBeforeNextWaterDrop { get; set; }
    
    /// <summary>
    /// Each child transform is found by name once, then cached.
    /// </summary>
    private Vector3 Center { get { m_Center = m_Center ?? Transform.Find("Center"); return m_Center.position; } }
    
    private Vector3 Left { get { m_Left = m_Left ?? Transform.Find("Left"); return m_Left.position; } }
    
    private Vector3 Right { get { m_Right = m_Right ?? Transform.Find("Right"); return m_Right.position; } }
    
    #endregion
    
    #region Sound
    
    private bool IsAboveWateringHeight { get { return Position.y > WateringHeight; } }
    
    private float WateringHeight { get { return -150f; } }
    
    private void UpdateWaterSound()
    {
        if (!GetComponent<AudioSource>()) return;
        
        var spraying = IsGrabbed && HasReachedWateringRotation;
        var targetVolume = spraying ? 1f : 0f;

        // Each new playback starts silent, then fades in.
        if (spraying && !GetComponent<AudioSource>().isPlaying) { GetComponent<AudioSource>().volume = 0f; GetComponent<AudioSource>().Play(); }

        var delta = targetVolume - GetComponent<AudioSource>().volume;
        var maxDelta = 0.05f;
        // Volume moves at most 0.05 per frame, so a full fade takes 20 frames. The source stops
        // once volume reaches 0.
        var clampedDelta = Mathf.Sign(delta) * Mathf.Min(Mathf.Abs(delta), maxDelta);
        GetComponent<AudioSource>().volume += clampedDelta;
        
        if (GetComponent<AudioSource>().volume == 0f) GetComponent<AudioSource>().Stop();
    }
    
    private void PlaySound(string key)
    {
        if (this.SoundSet) this.SoundSet.Play(key);
    }
    
    private void PlaySound(string key, float delay)
    {
        if (this.SoundSet) this.SoundSet.PlayDelayed(key, delay);
    }
    #endregion
    
    #region Invisible
    
    private void UpdateInvisible()
    {
        // Resets only when the can is unrendered, outside the screen's horizontal span or below
        // its bottom edge, and at or below the floor.
        if (!Renderer.isVisible && !IsOnOrAboveScreen && !IsAboveFloor) {
            Rotation = 0f;
            Velocity = Vector3.zero;
            // Placed one can height below its start, then tossed 40 units above the floor so it
            // pops back up.
            Position = StartPosition + LocalBounds.size.y * Vector3.down;
            TossOntoFloor(40f);
        }
    }
    
    private bool IsOnOrAboveScreen
    {
        get
        {
            var min = ScreenToWorldPoint(Vector2.zero);
            var max = ScreenToWorldPoint(new Vector2(Screen.width, Screen.height));
            var position = Position;
            // No upper bound on y, so a can above the screen still counts as on screen.
            return position.x > min.x && position.x < max.x && position.y > min.y;
        }
    }
    
    private Vector3 ScreenToWorldPoint(Vector2 screenPoint)
    {
        // The z offset is the can's depth from the camera, so screen points map onto the can's
        // plane.
        return Camera.ScreenToWorldPoint((Vector3)screenPoint + (Position.z - Camera.transform.position.z) * Vector3.forward);
    }
    
    #endregion
    
    #region Bounds
    
    public Bounds Bounds { get { return TouchArea.Bounds; } }
    
    public Bounds LocalBounds { get { return TouchArea.LocalBounds; } }

    public Camera Camera { get { return TouchArea.Camera; } }

    private Vector3 TouchToWorldPoint(CalterelTouch.Touch touch) { return ScreenToWorldPoint(touch.Position); }

    #endregion

    #region State
    
    public bool IsGrabbed { get { return Touch != null; } }

    private Vector3 StartPosition { get; set; }
    
    /// <summary>
    /// Strictly above; resting exactly on the floor counts as not above.
    /// </summary>
    public bool IsAboveFloor { get { return DeltaFloor.y > 0f; } }

    private Vector3 Floor { get; set; }

    #endregion
}
