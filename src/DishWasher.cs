/*
 * Runs one dish-washing character as a state machine in which each state names a mesh animation.
 * Update polls the nozzle, the current dish and spray timing, while LookAtDish, ReactToWaterDrop,
 * DryDish and HighFive request states from outside. Every change goes through ActivateState, which
 * swaps the active animation by the state's name and then sets colliders, face tracking, giggles
 * and the high-five target. When an animation stops, OnMeshAnimatorStop moves the short states on
 * to their follow-up states. Collaborators are looked up by hierarchy path or scene search on
 * first use and cached.
 */
using UnityEngine;
using CalterelEngine;

public class DishWasher : MonoBehaviour, IMeshAnimatorDelegate
{
    /// <summary>
    /// Each value's name is the key passed to MeshSet.Activate, so renaming a value changes which
    /// animation it plays.
    /// </summary>
    public enum States
    {
        Idle,
        ShowDish,
        LookIn,
        Look,
        LookOut,
        SprayIn,
        Spray,
        SprayOut,
        DryDish,
        HighFive
    }

    // Configuration.

    private TargetTrackingFace m_Face;
    /// <summary>
    /// The other DishWasher in the scene, used as the high-five partner.
    /// </summary>
    private DishWasher m_Friend;
    private MeshAnimator m_HighFiveBurst;
    private Transform m_HighFiveMarker;
    private MeshSet m_MeshSet;
    private FaucetNozzle m_Nozzle;
    private Transform m_Transform;

    // State.

    private DishWasher.States m_State;

    private Transform m_DefaultColliderTransform;
    private CircleCollider2D m_DefaultCollider;
    private CircleCollider2D m_SprayCollider;

    private SoundSet m_SoundSet;

    // Public

    public void DryDish(Dish dish)
    {
        // The dish is stored before the state changes so CheckDishDry has a dish to mark while the
        // drying animation runs.
        Dish = dish;
        State = States.DryDish;
    }

    public void HighFive()
    {
        State = States.HighFive;
    }

    public void LookAtDish(Dish dish)
    {
        // The look counter is kept only when the same dish is seen again, so repeated calls do not
        // restart the 300-frame limit in UpdateLookTarget; a different dish starts it again at 0.
        DishLookFrameCount = (Dish == dish) ? (DishLookFrameCount) : (0);
        State = ShouldPlayLookIn ? (States.LookIn) : (State);
        Dish = dish;
    }

    public void ReactToWaterDrop(WaterDrop drop)
    {
        // Resetting the counter keeps Spray from timing out in UpdateSpray. The state moves to
        // SprayIn only when not already spraying or drying.
        FramesSinceLastSprayed = 0;
        State = ShouldPlaySprayIn ? (States.SprayIn) : (State);
    }

    public MeshAnimator Animator
    {
        get { return MeshSet.ActiveElement.Animator; }
    }

    public CircleCollider2D CurrentCollider
    {
        get
        {
            // SprayIn and Spray use the spray collider, and every other state uses the default
            // one. OnActivateState reads this after m_State has been updated.
            switch (State)
            {
                case States.SprayIn:
                case States.Spray: return SprayCollider;
                default: return DefaultCollider;
            }
        }
    }

    public Dish Dish { get; set; }

    public TargetTrackingFace Face
    {
        get
        {
            m_Face = m_Face ?? (GetComponentInChildren<TargetTrackingFace>());
            return m_Face;
        }
    }

    public DishWasher Friend
    {
        get
        {
            // Takes the first other DishWasher found and caches it. With no other instance it
            // stays null, and the search repeats on every read.
            if (m_Friend == null)
            {
                DishWasher[] dishWashers = FindObjectsOfType<DishWasher>();
                foreach (DishWasher dishWasher in dishWashers)
                {
                    if (dishWasher != this)
                    {
                        m_Friend = dishWasher;
                        break;
                    }
                }
            }

            return m_Friend;
        }
    }

    public MeshAnimator HighFiveBurst
    {
        get
        {
            // Searched by name across the whole scene, not under this object.
            m_HighFiveBurst = m_HighFiveBurst ?? (GameObject.Find("HighFiveBurst").GetComponent<MeshAnimator>());
            return m_HighFiveBurst;
        }
    }

    public Transform HighFiveMarker
    {
        get
        {
            m_HighFiveMarker = m_HighFiveMarker ?? (Transform.Find("HighFiveMarker"));
            return m_HighFiveMarker;
        }
    }

    public Vector3 HighFiveTargetPosition { get; private set; }

    public Vector3 StartPosition { get; private set; }

    public bool IsGuest
    {
        // The role comes only from the parent's name: a parent named Guests makes a guest, and any
        // other name makes a host. Only the host owns and plays the burst effect.
        get { return (Transform.parent.name == "Guests"); }
    }

    public bool IsHost
    {
        get { return !IsGuest; }
    }

    public MeshSet MeshSet
    {
        get
        {
            m_MeshSet = m_MeshSet ?? (GetComponentInChildren<MeshSet>());
            return m_MeshSet;
        }
    }

    public FaucetNozzle Nozzle
    {
        get
        {
            m_Nozzle = m_Nozzle ?? (FindObjectOfType<FaucetNozzle>());
            return m_Nozzle;
        }
    }

    public DishWasher.States State
    {
        get { return m_State; }
        // Assigning the current state does nothing, because force is false.
        set { ActivateState(value, false); }
    }

    public Transform Transform
    {
        get
        {
            m_Transform = m_Transform ?? (GetComponent<Transform>());
            return m_Transform;
        }
    }

    public Transform DefaultColliderTransform
    {
        get
        {
            m_DefaultColliderTransform = m_DefaultColliderTransform ?? (DefaultCollider.GetComponent<Transform>());
            return m_DefaultColliderTransform;
        }
    }

    public CircleCollider2D DefaultCollider
    {
        get
        {
            if (m_DefaultCollider == null)
            {
                // On first access the collider object gets a DishWasherReference pointing back
                // here, so code that holds only the collider can reach this instance. The spray
                // collider below is set up the same way.
                m_DefaultCollider = Transform.Find("Colliders/Default").GetComponent<CircleCollider2D>();
                m_DefaultCollider.gameObject.AddComponent<DishWasherReference>().DishWasher = this;
            }

            return m_DefaultCollider;
        }
    }

    public CircleCollider2D SprayCollider
    {
        get
        {
            if (m_SprayCollider == null)
            {
                m_SprayCollider = Transform.Find("Colliders/Spray").GetComponent<CircleCollider2D>();
                m_SprayCollider.gameObject.AddComponent<DishWasherReference>().DishWasher = this;
            }

            return m_SprayCollider;
        }
    }

    public SoundSet SoundSet
    {
        get
        {
            m_SoundSet = m_SoundSet ?? (GetComponentInChildren<SoundSet>());
            return m_SoundSet;
        }
    }

    // Init

    void Start()
    {
        // Idle is forced because m_State already defaults to Idle, the enum's first value. A
        // normal set would be skipped, and the idle animation and collider setup would never run.
        DefaultCollider.enabled = true;

        // Recorded before any movement. UpdateHighFive interpolates from this point.
        StartPosition = Transform.position;

        ActivateState(States.Idle, true);
        InitDryDish();
        InitHighFiveBurst();
    }

    // Update

    void Update()
    {
        UpdateLookTarget();
        UpdateSpray();
        UpdateGiggles();
        UpdateHighFive();
    }

    // IMeshAnimatorDelegate

    public void OnMeshAnimatorFrame(MeshAnimator animator)
    {
        // Runs only for animators whose Delegate was set to this instance by ActivateState.
        PlayMeshAudio(animator);
        CheckDishDry(animator);
    }

    public void OnMeshAnimatorPlay(MeshAnimator animator) { }

    public void OnMeshAnimatorStop(MeshAnimator animator)
    {
        // Only the short states move on here. Idle, Look, Spray and HighFive stay as they are when
        // their animation stops.
        switch (State)
        {
            case States.ShowDish: OnShowDishComplete(); break;
            case States.DryDish: OnDryDishComplete(); break;
            case States.LookIn: State = States.Look; break;
            case States.LookOut: State = States.Idle; break;
            case States.SprayIn: State = States.Spray; break;
            case States.SprayOut: OnSprayOutComplete(); break;
        }
    }

    // Private.

    private void PlayMeshAudio(MeshAnimator animator)
    {
        AudioClip[] clips = null;
        if (animator.Animation != null && animator.Animation.Audio != null)
        {
            // Plays every clip attached to the current frame index, positioned at this object.
            clips = animator.Animation.Audio.GetAudioClips(animator.CurrentIndex);
        }

        if (clips != null)
        {
            foreach (AudioClip clip in clips)
            {
                CalterelAudio.AudioManager.Instance.Play(clip, transform);
            }
        }
    }

    private void UpdateGiggles()
    {
        if (State == States.SprayIn || State == States.Spray)
        {
            // While spraying, giggles repeat at most once every 3 seconds. Entering SprayIn plays
            // one at once and stamps the time.
            if (Time.time - GiggleTimestamp > GiggleInterval)
            {
                PlayRandomGiggle();
            }
        }
    }

    private void PlayRandomGiggle()
    {
        // The integer overload excludes the upper bound, so keys run from Giggle1 to Giggle5.
        PlaySound("Giggle" + Random.Range(1, 6));
        GiggleTimestamp = Time.time;
    }

    private float GiggleTimestamp { get; set; }

    private float GiggleInterval
    {
        get { return 3f; }
    }

    private void PlaySound(string key)
    {
        // With no SoundSet, the request is dropped.
        if (SoundSet)
        {
            SoundSet.Play(key);
        }
    }

    private void OnActivateState(States state)
    {
        // The spray collider's object is active only in SprayIn and Spray.
        SprayCollider.gameObject.SetActive(CurrentCollider == SprayCollider);

        // While spraying, the default collider is scaled up by 25 percent. It returns to scale 1
        // in every other state.
        DefaultColliderTransform.localScale = ((CurrentCollider == DefaultCollider) ? (1f) : (1.25f)) * Vector3.one;

        // Face tracking runs only in Look.
        Face.Enabled = (state == States.Look);

        if (state == States.SprayIn)
        {
            PlayRandomGiggle();
        }

        if (state == States.HighFive)
        {
            // The target is computed once, on entry, from the positions at that moment.
            CalculateHighFiveTargetPosition();
        }
    }

    // Private - Activation

    private void ActivateState(States state, bool force)
    {
        // The force flag lets Start activate the state it is already in.
        if (State != state || force)
        {
            MeshSet.Block blockOn = (MeshSetElement element) =>
            {
                element.Renderer.gameObject.SetActive(true);
                // Setting the delegate is what routes this animator's frame and stop callbacks to
                // this instance. Play(0) restarts the animation from its first frame.
                element.Animator.Delegate = this;
                element.Animator.Play(0);
            };

            MeshSet.Block blockOff = (MeshSetElement element) =>
            {
                element.Renderer.gameObject.SetActive(false);
            };

            // The key is the enum name; for example, States.SprayIn gives "SprayIn".
            MeshSet.Activate(state.ToString(), blockOn, blockOff);

            // m_State must be set before OnActivateState, because CurrentCollider reads State.
            m_State = state;

            OnActivateState(state);
        }
    }

    // Private - ShowDish/Idle

    private void OnShowDishComplete()
    {
        State = States.Idle;
    }

    // Private - DryDish

    private void InitDryDish()
    {
        // When present, the drying animation gets a DishWasherDryDish, which keeps its Slave child
        // on the same frame.
        Transform dryDish = Transform.Find("Animations/DryDish");
        if (dryDish)
        {
            dryDish.gameObject.AddComponent<DishWasherDryDish>();
        }
    }

    private void CheckDishDry(MeshAnimator animator)
    {
        // The dish is marked dry once, on the first frame past 18 of the drying animation. The Dry
        // check stops it being set again.
        if (State == States.DryDish && Dish.State != global::Dish.States.Dry && animator.CurrentFrame > 18)
        {
            OnDishDry();
        }
    }

    private void OnDishDry()
    {
        Dish.State = global::Dish.States.Dry;
    }

    private void OnDryDishComplete()
    {
        State = States.Idle;
    }

    // Private - Spray

    private void UpdateSpray()
    {
        // ReactToWaterDrop sets this back to 0. With the limit of 10, Spray ends once more than 10
        // frames pass without a drop.
        FramesSinceLastSprayed++;

        if (ShouldPlaySprayOut)
        {
            State = States.SprayOut;
        }
    }

    private void OnSprayOutComplete()
    {
        // If the nozzle is still held, the character returns straight to Look and skips LookIn.
        // Otherwise it winds down through LookOut.
        State = Nozzle.IsGrabbed ? States.Look : States.LookOut;
    }

    private bool ShouldPlaySprayIn
    {
        get
        {
            // A drop does not interrupt drying. In any other non-spraying state, including
            // SprayOut and HighFive, it starts SprayIn.
            switch (State)
            {
                case States.SprayIn:
                case States.Spray:
                case States.DryDish: return false;
                default: return true;
            }
        }
    }

    private bool ShouldPlaySprayOut
    {
        get { return State == States.Spray && FramesSinceLastSprayed > FramesBeforeSprayOut; }
    }

    private int FramesSinceLastSprayed { get; set; }

    private int FramesBeforeSprayOut
    {
        get { return 10; }
    }

    // Private - Look

    private void UpdateLookTarget()
    {
        // Checks run in priority order, and each branch returns: first a nozzle that was let go
        // while watched, then a held nozzle, then the dish.
        if (ShouldStopLookingAtNozzle)
        {
            Face.Target = null;
            State = ShouldPlayLookOut ? (States.LookOut) : (State);
            return;
        }

        if (Nozzle.IsGrabbed)
        {
            Face.Target = Nozzle.Transform;
            State = ShouldPlayLookIn ? (States.LookIn) : (State);
            return;
        }

        if (Dish)
        {
            bool loseInterest;
            // The counter keeps rising past the limit, and Dish is never cleared. Interest returns
            // only when LookAtDish is given a different dish.
            ++DishLookFrameCount;
            loseInterest = DishLookFrameCount > DishLookFrameLimit;

            // The face follows the dish through frame 300 and lets it go from frame 301.
            Face.Target = !loseInterest ? Dish.Transform : null;
            State = (loseInterest && ShouldPlayLookOut) ? (States.LookOut) : (State);
            return;
        }
    }

    private bool ShouldStopLookingAtNozzle
    {
        get { return (Face.Target == Nozzle.Transform) && !Nozzle.IsGrabbed; }
    }

    private bool ShouldPlayLookIn
    {
        get
        {
            // Looking and spraying states block LookIn. Idle, ShowDish, LookOut, DryDish and
            // HighFive allow it.
            switch (State)
            {
                case States.LookIn:
                case States.Look:
                case States.SprayIn:
                case States.Spray:
                case States.SprayOut: return false;
                default: return true;
            }
        }
    }

    private bool ShouldPlayLookOut
    {
        // LookOut is chosen only from LookIn or Look.
        get { return (State == States.LookIn || State == States.Look); }
    }

    private int DishLookFrameCount { get; set; }

    private int DishLookFrameLimit
    {
        get { return 300; }
    }

    // Private - HighFive

    private void InitHighFiveBurst()
    {
        if (IsHost)
        {
            // The host hides the burst until its high five lands.
            HighFiveBurst.gameObject.SetActive(false);
        }
    }

    private void UpdateHighFive()
    {
        if (State == States.HighFive)
        {
            float duration = 11f;
            // Progress follows the animation frame: t is the frame divided by 11, capped at 1. For
            // example, frame 5 gives t of about 0.45, which eases to about 0.43.
            float t = Mathf.Min(Animator.CurrentFrame / duration, 1f);

            Transform.position = Vector3.Lerp(StartPosition, HighFiveTargetPosition, EaseInOut(t));

            // The burst fires once, when the host reaches its target. The activeSelf check stops
            // it replaying on later frames.
            if (t == 1f && IsHost && !HighFiveBurst.gameObject.activeSelf)
            {
                HighFiveBurst.gameObject.SetActive(true);
                HighFiveBurst.Play();
            }
        }
    }

    private void CalculateHighFiveTargetPosition()
    {
        // Midpoint between the two markers. This body moves by its own marker's offset to that
        // point, so the markers meet when both instances arrive. For example, markers at x 0 and
        // 10 meet at 5: this body shifts by +5 and the friend by -5.
        Vector3 fromMarker = Vector3.Lerp(HighFiveMarker.position, Friend.HighFiveMarker.position, 0.5f);
        Vector3 delta = fromMarker - HighFiveMarker.position;

        HighFiveTargetPosition = Transform.position + delta;

        if (IsHost)
        {
            Transform highFiveTransform = HighFiveBurst.GetComponent<Transform>();
            // The burst moves to the midpoint in x and y only; casting through Vector2 zeroes the
            // z offset, so its depth is kept.
            highFiveTransform.position += (Vector3)(Vector2)(fromMarker - highFiveTransform.position);
        }
    }

    private float EaseInOut(float t)
    {
        // Cosine ease: 0 maps to 0, 0.5 to 0.5 and 1 to 1, with slow motion near both ends.
        return 0.5f * (1f - Mathf.Cos(Mathf.PI * t));
    }
}
