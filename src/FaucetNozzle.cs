/*
 * Faucet nozzle that, while held, is pulled toward the touch point and sprays water drops, and
 * otherwise is moved by FaucetHose through Position and Velocity. A touch-down on its TouchArea
 * grabs it. Each Update it follows or releases the touch, moves by its velocity, tilts by its x
 * offset and fades its looping sound. A grab ends only after more than 20 drops, and MinY records
 * the lowest point since the grab for the hose's grab height.
 */
using UnityEngine;
using CalterelTouch;
using Touch = CalterelTouch.Touch;

public class FaucetNozzle : MonoBehaviour
{
    // State
    TouchArea m_TouchArea;
    Transform m_Transform;
    Transform m_Left;
    Transform m_Center;
    Transform m_Right;

    WaterDropManager m_WaterDropManager;

    // Public
    public Bounds Bounds
    {
        get { return TouchArea.Bounds; }
    }

    public Camera Camera
    {
        get { return TouchArea.Camera; }
    }

    public bool IsGrabbed
    {
        get { return (Touch != null); }
    }

    public float MinY { get; private set; }

    public Touch Touch { get; private set; }

    public TouchArea TouchArea
    {
        get
        {
            // Built on first access together with an observer that routes touch-downs to
            // OnTouchDown, so reading this property is what makes the nozzle grabbable. Start and
            // FaucetHose then switch it on and off.
            if (!m_TouchArea)
            {
                m_TouchArea = this.gameObject.AddComponent<TouchArea>();
                m_TouchArea.Camera = Camera.main;
                m_TouchArea.TouchAnywhere = true;
                m_TouchArea.UseRendererBounds = true;
                m_TouchArea.UseUnboundTouches = true;

                this.gameObject.AddComponent<TouchAreaObserver>().TouchDownDelegate = OnTouchDown;
            }

            return m_TouchArea;
        }
    }

    public Vector3 Position
    {
        get { return Transform.position; }
        set { Transform.position = value; }
    }

    public float Rotation
    {
        get { return Transform.eulerAngles.z; }
        set
        {
            Transform.eulerAngles = value * Vector3.forward;
        }
    }

    public Vector3 Velocity { get; set; }

    public Transform Transform
    {
        get
        {
            m_Transform = m_Transform ?? (GetComponent<Transform>());
            return m_Transform;
        }
    }

    // Private
    int DropsSpawnedSinceGrab { get; set; }

    bool HasSpawnedEnoughDrops
    {
        // More than 20 drops means at least 21; at three drops per burst, that takes 7 bursts.
        get { return DropsSpawnedSinceGrab > MinDropsPerGrab; }
    }

    int MinDropsPerGrab
    {
        get { return 20; }
    }

    int FramesBeforeNextWaterDrop { get; set; }

    WaterDropManager WaterDropManager
    {
        get
        {
            m_WaterDropManager = m_WaterDropManager ?? (FindObjectOfType<WaterDropManager>());
            return m_WaterDropManager;
        }
    }

    Vector3 Left
    {
        get { m_Left = m_Left ?? Transform.Find("Left"); return m_Left.position; }
    }

    Vector3 Center
    {
        get { m_Center = m_Center ?? Transform.Find("Center"); return m_Center.position; }
    }

    Vector3 Right
    {
        get { m_Right = m_Right ?? Transform.Find("Right"); return m_Right.position; }
    }

    // Init

    void Start()
    {
        TouchArea.enabled = false;
    }

    // Update

    void Update()
    {
        UpdateGrabbed();
        ApplyVelocity();
        UpdateRotation();
        UpdateSound();
    }

    // Private - Touch

    void OnTouchDown(TouchArea touchArea, Touch touch)
    {
        Grab(touch);
    }

    void Grab(Touch touch)
    {
        // Only a new grab resets the drop count and MinY. A touch-down while already held just
        // replaces the touch.
        if (!IsGrabbed)
        {
            DropsSpawnedSinceGrab = 0;
            MinY = Position.y;
        }

        Touch = touch;
    }

    void Release()
    {
        Touch = null;
    }

    // Private - Update

    void UpdateGrabbed()
    {
        if (IsGrabbed)
        {
            // An ended touch is kept until enough drops have sprayed, so even a quick tap sprays
            // at least 21. Meanwhile Drag keeps reading the ended touch.
            if (Touch.IsCancelledOrEnded && HasSpawnedEnoughDrops)
            {
                Release();
            }
            else
            {
                Drag();
                Spray();
            }
        }
    }

    void Drag()
    {
        Vector3 targetPosition = TouchToWorldPoint(Touch);
        // The target sits 1.5 nozzle heights above the touch point.
        Vector3 offset = 1.5f * Bounds.size.y * Vector3.up;
        // Velocity is 20 percent of the remaining gap; for example, a gap of 100 moves the nozzle
        // 20 in one frame.
        Velocity = 0.2f * (targetPosition + offset - Position);
    }

    void ApplyVelocity()
    {
        Position += Velocity;
        // Also runs while the nozzle is not held. MinY is reset only at the next grab.
        MinY = Mathf.Min(Position.y, MinY);
    }

    void UpdateRotation()
    {
        Vector2 localPosition = Transform.localPosition;
        // The tilt comes from the x offset against a depth of at least 800; for example, local
        // (100, -200) gives atan2(100, 800), about 7.1 degrees.
        Rotation = Mathf.Atan2(localPosition.x, Mathf.Max(800f, -localPosition.y)) * Mathf.Rad2Deg;
    }

    // Private - Spray

    void Spray()
    {
        // Decremented only on held frames. When it drops below 1, three drops spawn and the
        // counter resets to 6, giving one burst every 6 held frames.
        if (--FramesBeforeNextWaterDrop < 1)
        {
            SprayWaterDrop();
            SprayWaterDrop();
            SprayWaterDrop();
        }
    }

    void SprayWaterDrop()
    {
        // Spawns at a random point between the Left and Right markers, pushed one unit along z.
        Vector3 position = (Vector3.Lerp(Left, Right, Random.value) + Vector3.forward);
        Vector3 direction = (Center - Position).normalized;
        // Speed is 3 to 6 plus the nozzle's velocity along the spray direction, clamped so it is
        // never negative.
        float magnitude = 3f + 3f * Random.value + Vector3.Dot(Velocity, direction);
        magnitude = Mathf.Max(0, magnitude);
        Vector3 force = magnitude * direction;
        DropsSpawnedSinceGrab++;
        WaterDropManager.SpawnWaterDrop(position, force);
        FramesBeforeNextWaterDrop = 6;
    }

    void UpdateSound()
    {
        // Without an AudioSource, the nozzle stays silent.
        if (!GetComponent<AudioSource>()) return;

        float targetVolume = IsGrabbed ? 0.5f : 0f;
        if (IsGrabbed && !GetComponent<AudioSource>().isPlaying)
        {
            GetComponent<AudioSource>().volume = 0f;
            GetComponent<AudioSource>().Play();
        }

        float delta = targetVolume - GetComponent<AudioSource>().volume;
        float maxDelta = 0.05f;
        // Volume moves at most 0.05 per frame, so fading from 0 to 0.5 takes 10 frames.
        float clampedDelta = Mathf.Sign(delta) * Mathf.Min(Mathf.Abs(delta), maxDelta);
        GetComponent<AudioSource>().volume += clampedDelta;

        // Stops once faded out; the next grab restarts playback from zero volume.
        if (GetComponent<AudioSource>().volume == 0)
        {
            GetComponent<AudioSource>().Stop();
        }
    }

    Vector3 ScreenToWorldPoint(Vector2 screenPoint)
    {
        // The screen point gets the z distance between the nozzle and the camera, so the world
        // point lands on the nozzle's depth.
        return Camera.ScreenToWorldPoint((Vector3)screenPoint + ((Position.z - Camera.transform.position.z) * Vector3.forward));
    }

    Vector3 TouchToWorldPoint(Touch touch)
    {
        return ScreenToWorldPoint(touch.Position);
    }
}
