/*
 * Runs a character's eating, drinking and reaction state machine. Each state is a mesh animation
 * activated by name, and most transitions happen when that animation stops. Update polls for idle
 * replays, drink start and stop, and food watching, while food and drink items report grabs,
 * releases and discards through the On callbacks. Once all food is gone, burp and laugh states are
 * coordinated with the other eater in the scene. When both have laughed, every touch area is
 * disabled and the home button action runs.
 */
using System;
using System.Collections.Generic;
using Friends.Buttons;
using CalterelAudio;
using CalterelEngine;
using CalterelTouch;
using UnityEngine;

public class FoodEater : MonoBehaviour, IMeshAnimatorDelegate
{
    public enum States
    {
        Idle,
        IdleExtra,
        DrinkIn,
        Drink,
        DrinkOut,
        EatIn,
        Eat,
        WatchFoodIn,
        WatchFood,
        WatchFoodOut,
        Burp,
        Laugh,
    }

    private TargetTrackingFace m_Face;
    /// <summary>
    /// Holds food that has been grabbed and not yet removed; the last entry is the one watched.
    /// </summary>
    private List<FoodItem> m_FoodInPlay;
    private FoodHole m_FoodHole;
    private MeshSet m_MeshSet;
    private FoodEater m_OtherHero;
    private Transform m_Transform;
    private States m_State = States.Idle;

    public bool DidEatOrDrink { get; private set; }

    public bool FoodIsAllGone { get; private set; }

    public bool IsDrinking
    {
        get
        {
            return State == States.Drink;
        }
    }

    public bool IsBurpEnabled
    {
        get
        {   
            return this.FoodIsAllGone && this.DidEatOrDrink;
        }
    }
    
    public bool IsFinishedBurp { get; private set; }

    public bool IsFinishedLaugh { get; private set; }

    public bool IsIdle
    {
        get
        {
            // Counts as idle only after the idle animation has stopped, not while it is still
            // playing.
            return (State == States.Idle || State == States.IdleExtra) && IdleAnimationStopped;
        }
    }

    public MeshAnimator Animator
    {
        get
        {
            return MeshSet.ActiveElement.Animator;
        }
    }

    public TargetTrackingFace Face
    {
        get
        {
            m_Face = m_Face ?? GetComponentInChildren<TargetTrackingFace>();
            return m_Face;
        }
    }

    public List<FoodItem> FoodInPlay
    {
        get
        {
            m_FoodInPlay = m_FoodInPlay ?? new List<FoodItem>();
            return m_FoodInPlay;
        }
    }

    public FoodHole FoodHole
    {
        get
        {
            m_FoodHole = m_FoodHole ?? GetComponentInChildren<FoodHole>();
            return m_FoodHole;
        }
    }

    public FoodEater OtherHero
    {
        get
        {
            // Caches the first FoodEater in the scene that isn't this one, and stays null when
            // this is the only one.
            if (!m_OtherHero)
            {
                FoodEater[] heroes = GameObject.FindObjectsOfType<FoodEater>();
                foreach (FoodEater hero in heroes)
                {
                    if (hero != this)
                    {
                        m_OtherHero = hero;
                        break;
                    }
                }
            }
            return m_OtherHero;
        }
    }

    public MeshSet MeshSet
    {
        get
        {
            m_MeshSet = m_MeshSet ?? GetComponentInChildren<MeshSet>();
            return m_MeshSet;
        }
    }

    public States State
    {
        get
        {
            return m_State;
        }
        set
        {
            ActivateState(value);
        }
    }

    public Transform Transform
    {
        get
        {
            m_Transform = m_Transform ?? GetComponent<Transform>();
            return m_Transform;
        }
    }

    public void StartEating(FoodItem food)
    {
        State = States.EatIn;
    }

    public void OnDrinkGrabbed(Drink drink)
    {
        DrinkIsGrabbed = true;
    }

    public void OnDrinkReleased(Drink drink)
    {
        DrinkIsGrabbed = false;
    }

    public void OnFoodGrabbed(FoodItem food)
    {
        if (!FoodInPlay.Contains(food))
            FoodInPlay.Add(food);
        // The face turns to the most recently added food. If this food was already in the list,
        // that may be a different item.
        Face.Target = FoodToWatch.Transform;
    }

    public void OnFoodReleased(FoodItem food)
    {
    }

    public void OnFoodHitTable(FoodItem food)
    {
        // The food is removed without retargeting the face.
        FoodInPlay.Remove(food);
    }

    public void OnFoodDiscarded(FoodItem food)
    {
        FoodInPlay.Remove(food);
        Face.Target = FoodToWatch ? FoodToWatch.Transform : null;
    }
    
    public void OnFoodAllGone()
    {
        this.FoodIsAllGone = true;
    }

    private void Start()
    {
        this.State = States.Idle;
    }

    private void Update()
    {
        this.UpdateIdle();
        this.UpdateDrinking();
        this.UpdateEating();
    }

    private void UpdateDrinking()
    {
        // The start check comes before counting, and DrinkIn is not Drink. Counting therefore
        // begins only after the DrinkIn animation hands over to Drink.
        if (ShouldStartDrinking)
        {
            State = States.DrinkIn;
        }
        if (IsDrinking)
        {
            DrinkFrameCount++;
        }
        if (ShouldStopDrinking)
        {
            State = States.DrinkOut;
        }
    }
    
    private int DrinkFrameCount { get; set; }
    private int DrinkMinFrames { get { return 60; } }
    private bool DrinkIsGrabbed { get; set; }

    private bool ShouldStartDrinking
    {
        get
        {
            switch (State)
            {
                case States.Idle:
                case States.IdleExtra:
                // DrinkOut is listed so that a regrab during the exit animation restarts drinking.
                // Drink and DrinkIn aren't listed, so there is no restart while already drinking.
                case States.DrinkOut:
                case States.WatchFoodIn:
                case States.WatchFood:
                case States.WatchFoodOut:
                case States.Burp:
                    return DrinkIsGrabbed;
                case States.Laugh:
                    return DrinkIsGrabbed && !IsFinishedLaugh;
                case States.Eat:
                    // While eating, drinking may interrupt only past frame index 10 of the eat
                    // animation.
                    return DrinkIsGrabbed && Animator.CurrentIndex > 10;

            }
            return false;
        }
    }

    private bool ShouldStopDrinking
    {
        get
        {
            // Requires more than 60 frames in Drink, so even a brief grab drinks for at least 61
            // frames before DrinkOut.
            return IsDrinking && DrinkFrameCount > DrinkMinFrames && !DrinkIsGrabbed;
        }
    }

    private void UpdateEating()
    {
        if (ShouldStartWatchingFood)
        {
            State = States.WatchFoodIn;
        }
        if (ShouldStopWatchingFood)
        {
            State = States.WatchFoodOut;
        }
    }

    private void OnFinishEating()
    {
        // With food remaining, this just returns to idle. With food gone and neither branch met,
        // the state is left as it is.
        if (FoodIsAllGone)
        {
            if (IsBurpEnabled)
            {
                State = States.Burp;
            }
            // else if OtherHero, well, FinishedEating, and Animator not playing, then LaughInBothOfThem!
            else if (!OtherHero.IsBurpEnabled && OtherHero.Animator.CurrentFrame == OtherHero.Animator.LastFrame)
            {
                OtherHero.State = States.Laugh;
                State = States.Laugh;
            }
        }
        else
        {
            this.JumpToIdle();
        }
    }

    private FoodItem FoodToWatch
    {
        get
        {
            return FoodInPlay.Count > 0 ? FoodInPlay[FoodInPlay.Count - 1] : null;
        }
    }

    private bool ShouldStartWatchingFood
    {
        get
        {
            switch (State)
            {
                case States.Idle:
                case States.IdleExtra:
                case States.WatchFoodOut:
                    return FoodToWatch != null;
            }
            return false;
        }
    }

    private bool ShouldStopWatchingFood
    {
        get
        {
            // FoodHole is enabled only in WatchFoodIn and WatchFood, so this fires when watching
            // with nothing left to watch.
            return FoodHole.enabled && !FoodToWatch;
        }
    }

    private void UpdateIdle()
    {
        if (ShouldPlayRandomIdle)
            State = RandomIdleState;
    }

    private void JumpToIdle()
    {
        // State is set first because activation clears IdleAnimationStopped. The lines after it
        // then mark the idle as already finished at its last frame, which starts the 4-second wait
        // for a random replay.
        State = States.Idle;
        Animator.Jump(Animator.LastFrame);
        IdleTimestamp = Time.time;
        IdleAnimationStopped = true;
    }

    private bool ShouldPlayRandomIdle
    {
        get
        {
            return IsIdle && Time.time - IdleTimestamp > 4.0f; // Idle for 4 secs
        }
    }
    
    private States RandomIdleState
    {
        get
        {
            // Even odds. Picking Idle again still restarts it, since ActivateState always replays
            // the idle states.
            return (UnityEngine.Random.value < 0.5f) ? States.Idle : States.IdleExtra;
        }
    }

    private bool IdleAnimationStopped { get; set; }

    private float IdleTimestamp { get; set; }
    
    private void OnFinishBurp()
    {
        this.IsFinishedBurp = true;
        // Both heroes laugh when this one finishes burping and the other either can't burp or has
        // also finished.
        if (!OtherHero.IsBurpEnabled || OtherHero.IsFinishedBurp)
        {
            OtherHero.State = States.Laugh;
            State = States.Laugh;
        }
    }

    private void OnFinishLaugh()
    {
        this.JumpToIdle();
        this.IsFinishedLaugh = true;
        if (OtherHero.IsFinishedLaugh)
        {
            // When both heroes have laughed, every touch area is turned off before the home button
            // action runs.
            TouchArea[] areas = (TouchArea[])GameObject.FindObjectsOfType(typeof(TouchArea));
            foreach (TouchArea area in areas)
            {
                area.enabled = false;
            }
            GameObject.FindObjectOfType<HomeButtonFriends>().Action();
        }
    }

    #region IMeshAnimatorDelegate implementation
    public void OnMeshAnimatorFrame(MeshAnimator animator)
    {
        AudioClip[] clips = null;
        // Plays any audio clips tied to the current frame index at this eater's position.
        if (animator.Animation != null && animator.Animation.Audio != null)
            clips = animator.Animation.Audio.GetAudioClips(animator.CurrentIndex);
        if (clips != null)
        {
            foreach (AudioClip clip in clips)
            {
                AudioManager.Instance.Play(clip, this.transform);
            }
        }
        
    }

    public void OnMeshAnimatorPlay(MeshAnimator animator)
    {
    }

    public void OnMeshAnimatorStop(MeshAnimator animator)
    {
        // Handles animation-end transitions. Intro states advance to their loop; Eat, DrinkOut and
        // WatchFoodOut resolve through OnFinishEating; idle records when it stopped.
        switch (State)
        {
            case States.Idle:
            case States.IdleExtra:
                IdleTimestamp = Time.time;
                IdleAnimationStopped = true;
                break;
            case States.DrinkIn:
                State = States.Drink;
                break;
            case States.EatIn:
                State = States.Eat;
                break;
            case States.DrinkOut:
            case States.Eat:
            case States.WatchFoodOut:
                OnFinishEating();
                break;
            case States.WatchFoodIn:
                State = States.WatchFood;
                break;
            case States.Burp:
                OnFinishBurp();
                break;
            case States.Laugh:
                OnFinishLaugh();
                break;
        }
    }
    #endregion

    private void OnActivateState(States state)
    {
        // Runs on every activation, so the drink frame count and the idle-stopped flag restart
        // with each state.
        IdleAnimationStopped = false;
        DrinkFrameCount = 0;
        // Latches true once Eat or Drink has been entered.
        DidEatOrDrink = DidEatOrDrink || (state == States.Eat || state == States.Drink);
        Face.Enabled = state == States.WatchFood;
        // Food can be fed through the hole only during WatchFoodIn and WatchFood, since
        // TestFoodItem rejects food while the hole is disabled.
        FoodHole.enabled = state == States.WatchFood || state == States.WatchFoodIn;
        // Entering Drink clears this hero's finished-burp flag. Entering Burp clears both heroes'
        // finished-laugh flags.
        IsFinishedBurp = IsFinishedBurp && state != States.Drink;
        IsFinishedLaugh = IsFinishedLaugh && state != States.Burp;
        OtherHero.IsFinishedLaugh = OtherHero.IsFinishedLaugh && state != States.Burp;
    }

    private void ActivateState(States state)
    {
        // Repeated requests for the same state are ignored, except for the idle states, which
        // restart their animation.
        if (State != state || state == States.Idle || state == States.IdleExtra)
        {
            MeshSet.Block blockOn = (element) =>
            {
                element.Renderer.gameObject.SetActive(true);
                element.Animator.Delegate = this;
                // Each activated element reports back to this eater and plays from frame 0.
                element.Animator.Play(0);
            };
            MeshSet.Block blockOff = (element) =>
            {
                element.Renderer.gameObject.SetActive(false);
            };
            MeshSet.Activate(state.ToString(), blockOn, blockOff);
            // m_State is updated only after the element swap, and the per-state flags are applied
            // after that.
            m_State = state;
            OnActivateState(state);
        }
    }
}
