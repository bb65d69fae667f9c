/*
 * A watcher character driven by a state machine with one mesh element per state. Each Update turns
 * its face toward the plant or the grabbed can, ends spraying ten frames after the last drop,
 * repeats giggles while sprayed, and starts a goodbye once the plant has grown. Transitional
 * states (LookIn, SprayIn, LookOut, SprayOut, Ooh, GoodbyeIn, Goodbye) advance in
 * OnMeshAnimatorStop when their animation ends. Plant.Water reaches it through ReactToPlant, and
 * ReactToWaterDrop starts spraying. Two watchers pair up as Friends and share a goodbye timestamp.
 * When the goodbye ends, only the host disables the can's touch area and fires the home button
 * action.
 */
using UnityEngine;
using CalterelEngine;

public class PlantWatcher : MonoBehaviour, IMeshAnimatorDelegate
{
    /// <summary>
    /// Frame the Ooh animation jumps to when that state starts.
    /// </summary>
    public int OohStartFrame;

    #region States

    public enum States
    {
        Idle,
        LookIn,
        Look,
        LookOut,
        SprayIn,
        Spray,
        SprayOut,
        Ooh,
        GoodbyeIn,
        Goodbye
    }

    #endregion

    #region Park
    
    public CalterelEngine.MeshAnimator Animator { get { return MeshSet.ActiveElement.Animator; } }
    
    private TargetTrackingFace m_Face;
    public  TargetTrackingFace Face { get { return m_Face = m_Face ?? GetComponentInChildren<TargetTrackingFace>(); } }

    private PlantWatcher m_Friend;
    public  PlantWatcher Friend
    {
        get
        {
            // Takes the first other PlantWatcher the scene search returns. It searches again on
            // each access while none is cached, and stays null if this is the only watcher.
            if (!m_Friend) {
                var watchers = FindObjectsOfType<PlantWatcher>();
                foreach (var watcher in watchers) {
                    if (watcher != this) {
                        m_Friend = watcher;
                        break;
                    }
                }
            }
            return m_Friend;
        }
    }
    
    /// <summary>
    /// Only a parent named "Guests" makes a guest; any other parent makes a host.
    /// </summary>
    public bool IsGuest { get { return Transform.parent.name == "Guests"; } }
    
    public bool IsHost { get { return !IsGuest; } }

    private CalterelEngine.MeshSet m_MeshSet;
    public  CalterelEngine.MeshSet MeshSet { get { return m_MeshSet = m_MeshSet ?? GetComponentInChildren<CalterelEngine.MeshSet>(); } }

    public Plant Plant { get; set; }
    
    private States m_State;
    public  States State { get { return m_State; } set { ActivateState(value, false); } } 

    private Transform m_Transform;
    public  Transform Transform { get { return m_Transform = m_Transform ?? GetComponent<Transform>(); } }
    
    private Transform m_DefaultColliderTransform;
    public  Transform DefaultColliderTransform { get { return m_DefaultColliderTransform = m_DefaultColliderTransform ?? DefaultCollider.GetComponent<Transform>(); } }
    
    private CircleCollider2D m_DefaultCollider;
    public  CircleCollider2D DefaultCollider
    {
        get
        {
            if (!m_DefaultCollider) {
                m_DefaultCollider = Transform.Find("Colliders/Default").GetComponent<CircleCollider2D>();
                // The PlantWatcherReference added here lets code that holds only the collider
                // reach this watcher.
                m_DefaultCollider.gameObject.AddComponent<PlantWatcherReference>().PlantWatcher = this;
            }
            return m_DefaultCollider;
        }
    }
    
    private CircleCollider2D m_SprayCollider;
    public  CircleCollider2D SprayCollider
    {
        get
        {
            if (!m_SprayCollider) {
                m_SprayCollider = Transform.Find("Colliders/Spray").GetComponent<CircleCollider2D>();
                m_SprayCollider.gameObject.AddComponent<PlantWatcherReference>().PlantWatcher = this;
            }
            return m_SprayCollider;
        }
    }
    
    private PlantWaterCan m_WaterCan;
    public  PlantWaterCan WaterCan { get { return m_WaterCan = m_WaterCan ?? FindObjectOfType<PlantWaterCan>(); } }
    
    private SoundSet m_SoundSet;
    public  SoundSet SoundSet { get { return m_SoundSet = m_SoundSet ?? GetComponentInChildren<SoundSet>(); } }

    #endregion
    
    #region State Logic

    public CircleCollider2D CurrentCollider
    {
        get
        {
            // SprayIn and Spray use the spray collider; every other state uses the default.
            switch (State) {
                case States.SprayIn:
                case States.Spray:
                    return SprayCollider;
                default:
                    return DefaultCollider;
            }
        }
    }
    
    #endregion

    #region Sound
    
    private float GiggleTimestamp { get; set; }

    private float GiggleInterval { get { return 3f; } }
    
    private void PlayRandomGiggle()
    {
        // The integer Random.Range excludes its upper bound, so the keys run Giggle1 to Giggle5.
        PlaySound("Giggle" + Random.Range(1, 6));
        GiggleTimestamp = Time.time;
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
    
    #region State Activation
    
    private void OnActivateState(States state)
    {
        // The spray collider is active only while current. The default collider grows to 1.25
        // scale during SprayIn and Spray and returns to 1 otherwise.
        SprayCollider.gameObject.SetActive(CurrentCollider == SprayCollider);
        DefaultColliderTransform.localScale = (CurrentCollider == DefaultCollider ? 1f : 1.25f) * Vector3.one;
        // The face tracks its target only in Look.
        Face.Enabled = state == States.Look;
        // Runs after m_State is updated, so entering Idle with the goodbye conditions met resets
        // both watchers' timestamps to now. Each one's delay is then measured from this moment.
        if (GoodbyeEnabled) Friend.GoodbyeTimestamp = GoodbyeTimestamp = Time.time;
        if (state == States.SprayIn) PlayRandomGiggle();
        // blockOn already restarted the Ooh animation at frame 0; this moves it to OohStartFrame.
        if (state == States.Ooh) { Animator.Jump(OohStartFrame); Animator.Play(); }
    }
    
    private void ActivateState(States state, bool force)
    {
        if (State != state || force) {
            // Play(0) starts every newly shown state's animation from its first frame.
            var blockOn  = new MeshSet.Block(element => { element.Renderer.gameObject.SetActive(true); element.Animator.Delegate = this; element.Animator.Play(0); });
            var blockOff = new MeshSet.Block(element => { element.Renderer.gameObject.SetActive(false); });

            MeshSet.Activate(state.ToString(), blockOn, blockOff);
            m_State = state;

            OnActivateState(state);
        }
    }
    
    #endregion

    #region System
    
    void Start()
    {
        DefaultCollider.enabled = true;

        // Forced because m_State defaults to Idle, the first enum member.
        ActivateState(States.Idle, true);
    }

    void Update()
    {
        // Look targeting runs first and may change State before spray, giggle and goodbye checks
        // see it in the same frame.
        UpdateLookTarget();
        UpdateSpray();
        UpdateGiggles();
        UpdateGoodbye();
    }
    
    #endregion
    
    #region IMeshAnimatorDelegate
    
    public void OnMeshAnimatorFrame(MeshAnimator animator)
    {
        PlayMeshAudio(animator);
    }
    
    public void OnMeshAnimatorPlay(MeshAnimator animator)
    {
        
    }

    public void OnMeshAnimatorStop(MeshAnimator animator)
    {
        // States not listed (Idle, Look, Spray) stay put when their animation ends. SprayOut goes
        // to Look or LookOut depending on whether the can is held.
        switch (State) {
            case States.LookIn: State = States.Look; break;
            case States.LookOut: case States.Ooh: State = States.Idle; break;
            case States.SprayIn: State = States.Spray; break;
            case States.SprayOut: OnSprayOutComplete(); break;
            case States.GoodbyeIn: State = States.Goodbye; break;
            case States.Goodbye: OnGoodbyeComplete(); break;
        }
    }
    
    #endregion

    #region Sound
    
    private void PlayMeshAudio(MeshAnimator animator)
    {
        AudioClip[] audio = null;
        if (animator.Animation != null && animator.Animation.Audio != null) audio = animator.Animation.Audio.GetAudioClips(animator.CurrentIndex);
        if (audio != null) foreach (var clip in audio) CalterelAudio.AudioManager.Instance.Play(clip, transform);
    }

    private void UpdateGiggles()
    {
        if (State != States.SprayIn && State != States.Spray) return;
        // Example: a giggle on entering SprayIn at t=10 is followed by the next on the first frame
        // after t=13, for as long as SprayIn or Spray lasts.
        if (Time.time - GiggleTimestamp > GiggleInterval) PlayRandomGiggle();
    }
    
    #endregion

    #region Plant
    
    public void ReactToPlant(Plant plant)
    {
        // A Large plant makes the watcher say Ooh and marks the plant grown, which enables
        // goodbyes. Otherwise the look counter resets and the plant becomes the look target for up
        // to 90 frames in Look.
        if (plant.State == Plant.States.Large) {
            State = States.Ooh;
            PlantHasGrown = true;
        } else {
            PlantLookFrameCount = 0;
            Plant = plant;
        }
    }
    
    #endregion

    #region Goodbye

    public float GoodbyeTimestamp { get; set; }

    /// <summary>
    /// The shorter guest delay makes the guest start its goodbye half a second before the host when
    /// both share a timestamp.
    /// </summary>
    private float GoodbyeDelay { get { return IsGuest ? 2f : 2.5f; } }

    private bool PlantHasGrown { get; set; }

    private bool GoodbyeEnabled
    {
        get
        {
            // Needs the grown flag, this watcher idle, and the friend idle or already saying
            // goodbye.
            return PlantHasGrown && State == States.Idle && (Friend.State == States.Idle || Friend.State == States.GoodbyeIn || Friend.State == States.Goodbye);
        }
    }
    
    private void UpdateGoodbye()
    {
        // Example: both watchers enter Idle at t=5, so the guest switches to GoodbyeIn after t=7
        // and the host after t=7.5.
        if (GoodbyeEnabled && Time.time - GoodbyeTimestamp > GoodbyeDelay) State = States.GoodbyeIn;
    }
    
    private void OnGoodbyeComplete()
    {
        if (IsHost) {
            // Turning off the touch area stops further grabs of the can before the home action
            // runs.
            WaterCan.TouchArea.enabled = false;
            HomeButtonFriends.Action();
        }
    }
    
    private Friends.Buttons.HomeButtonFriends HomeButtonFriends { get { return FindObjectOfType<Friends.Buttons.HomeButtonFriends>(); } }
    
    #endregion

    #region Spray
    
    public void ReactToWaterDrop(WaterDrop drop)
    {
        FramesSinceLastSprayed = 0;
        // During SprayIn, Spray or Ooh, drops only reset the counter. From any other state,
        // including goodbye states, a drop restarts SprayIn.
        State = ShouldPlaySprayIn ? States.SprayIn : State;
    }
    
    private void UpdateSpray()
    {
        ++FramesSinceLastSprayed;
        // Only Spray leaves: after eleven Updates with no drop (counter above 10), it moves to
        // SprayOut. If drops stop during SprayIn, the counter keeps growing, so SprayOut follows
        // on the first Update in Spray.
        if (ShouldPlaySprayOut) State = States.SprayOut;
    }
    
    private void OnSprayOutComplete()
    {
        State = WaterCan.IsGrabbed ? States.Look : States.LookOut;
    }
    
    private bool ShouldPlaySprayIn
    {
        get
        {
            switch (State) {
                case States.SprayIn: case States.Spray: case States.Ooh: return false;
            }
            return true;
        }
    }
    
    private bool ShouldPlaySprayOut { get { return State == States.Spray && FramesSinceLastSprayed > FramesBeforeSprayOut; } }

    private int FramesSinceLastSprayed { get; set; }
    
    private int FramesBeforeSprayOut { get { return 10; } }
    
    #endregion
    
    #region State Logic

    private void UpdateLookTarget()
    {
        switch (State) {
            // During Ooh the face target and state are left alone.
            case States.Ooh: return;
        }

        UpdateLookAtPlant();
        UpdateLookAtWaterCan();
    }
    
    private void UpdateLookAtPlant()
    {
        // Spraying drops the plant target, so the water can cannot pull the watcher out of
        // spraying through plant logic.
        Plant = (State == States.SprayIn || State == States.Spray) ? null : Plant;
        if (!Plant) return;
        if (State == States.Look) {
            // The counter starts at 0 in ReactToPlant and counts only in Look. Frames 1 to 89 keep
            // the face on the plant. On the 90th frame the plant is dropped and the watcher looks
            // out unless the can is held.
            if (++PlantLookFrameCount < PlantLookFrameLimit) { Face.Target = Plant.Transform; return; }
            Plant = null;
            State = WaterCan.IsGrabbed ? State : States.LookOut;
        } else {
            Face.Target = Plant.Transform;
            // Outside Look the face turns to the plant, and LookIn starts unless already looking
            // or spraying.
            State = ShouldPlayLookIn ? States.LookIn : State;
        }
    }
    
    private void UpdateLookAtWaterCan()
    {
        // A plant target takes priority over the can.
        if (Plant) return;
        if (WaterCan.IsGrabbed) {
            Face.Target = WaterCan.Transform;
            State = ShouldPlayLookIn ? States.LookIn : State;
        } else if (!WaterCan.IsAboveFloor) {
            Face.Target = null;
            State = ShouldPlayLookOut ? States.LookOut : State;
        }
    }
    
    private bool ShouldPlayLookIn
    {
        get
        {
            switch (State) {
                // True from Idle, LookOut, Ooh, GoodbyeIn and Goodbye. Ooh never gets here,
                // because UpdateLookTarget returns early.
                case States.LookIn: case States.Look: case States.SprayIn: case States.Spray: case States.SprayOut: return false;
            }
            return true;
        }
    }
    
    private bool ShouldPlayLookOut { get { return State == States.LookIn || State == States.Look; } }

    private int PlantLookFrameCount { get; set; }

    private int PlantLookFrameLimit { get { return 90; } }
    
    #endregion
}
