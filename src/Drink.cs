/*
 * Models a grabbable drink whose liquid drains while its owning eater drinks. Each frame it
 * releases itself when the holding touch ends, moves the straw fill toward a target, lowers the
 * liquid once the straw is full, and fades a sound in or out. Grabbing and releasing are reported
 * to the eater, and the eater's IsDrinking state drives the straw, liquid and sound. The eater is
 * located by comparing its parent's name with the Owner value.
 */
using CalterelEngine;
using CalterelTouch;
using UnityEngine;

public class Drink : ActivityItem
{
    public enum Owners
    {
        Guests,
        Hosts,
    }

    /// <summary>
    /// Compared as text against the eater's parent object name, so each enum name must equal the
    /// matching scene object name.
    /// </summary>
    public Owners Owner;
    private FoodEater m_FoodHero;
    private Transform m_Liquid;
    private Transform m_LiquidTop;
    private Transform m_StrawLiquid;
    private Transform m_StrawLiquidTop;

    public FoodEater FoodHero
    {
        get
        {
            m_FoodHero = m_FoodHero ?? FindFoodHero();
            return m_FoodHero;
        }
    }

    public bool IsEmpty
    {
        get
        {
            // The drink counts as empty once the liquid's top marker has fallen to or below the
            // drink's own origin.
            return LiquidTop.position.y <= Transform.position.y;
        }
    }

    public Transform Liquid
    {
        get
        {
            m_Liquid = m_Liquid ?? Transform.Find("Liquid");
            return m_Liquid;
        }
    }

    public Transform LiquidTop
    {
        get
        {
            m_LiquidTop = m_LiquidTop ?? Liquid.Find("Top");
            return m_LiquidTop;
        }
    }

    public Transform StrawLiquid
    {
        get
        {
            m_StrawLiquid = m_StrawLiquid ?? Transform.Find("Straw/Liquid");
            return m_StrawLiquid;
        }
    }

    public Transform StrawLiquidTop
    {
        get
        {
            m_StrawLiquidTop = m_StrawLiquidTop ?? Transform.Find("Straw/LiquidTop");
            return m_StrawLiquidTop;
        }
    }

    public float StrawLiquidScale
    {
        get
        {
            return StrawLiquid.localScale.y;
        }
        set
        {
            // Only y is scaled, clamped to 0–1: a value of 0.3 gives (1, 0.3, 1).
            StrawLiquid.localScale = Vector3.one + (Mathf.Clamp(value, 0, 1) - 1) * Vector3.up;
        }
    }

    protected override void Awake()
    {
        // The straw starts empty, and the touch area uses the local bounds instead of renderer
        // bounds.
        StrawLiquidScale = 0;
        Bounds localBounds = LocalBounds;
        TouchArea.UseRendererBounds = false;
        TouchArea.Center = localBounds.center;
        TouchArea.Extents = localBounds.extents;
    }

    protected override void Update()
    {
        // The straw is updated before the liquid, so UpdateLiquid reads this frame's straw scale.
        this.UpdateGrabbed();
        this.UpdateStrawLiquid();
        this.UpdateLiquid();
        this.UpdateSound();
    }
	
	protected override void UpdateGrabbed()
	{
		if (State == STATE_GRABBED && Touch.IsCancelledOrEnded)
		{
			Release();
		}
	}
    
    private void UpdateLiquid()
    {
        if (FoodHero.IsDrinking && StrawLiquidScale == 1)
        {
            Liquid.position += 0.15f * Vector3.down;
        }
    }

    private void UpdateStrawLiquid()
    {
        float targetValue = FoodHero.IsDrinking && !IsEmpty ? 1 : 0;
        float delta = targetValue - StrawLiquidScale;
        float maxDelta = 0.05f;
        // Steps toward the target by at most 0.05 per frame, so filling the straw from 0 to 1
        // takes 20 frames.
        float direction = Mathf.Sign(delta) * Mathf.Min(Mathf.Abs(delta), maxDelta);
        StrawLiquidScale += direction;
        StrawLiquid.localEulerAngles = (IsEmpty ? 180 : 0) * Vector3.forward;
        // When the drink is empty, the straw liquid is flipped 180° and snapped to the straw's top
        // marker.
        StrawLiquid.position = IsEmpty ? StrawLiquidTop.position : StrawLiquid.position;
    }

    private void UpdateSound()
    {
        AudioSource source = GetComponent<AudioSource>();
        if (!source)
            return;
        float targetValue = FoodHero.IsDrinking ? 1 : 0;
        // Playback restarts from silence so that the ramp below fades it in.
        if (FoodHero.IsDrinking && !source.isPlaying)
        {
            source.volume = 0;
            source.Play();
        }
        float delta = targetValue - source.volume;
        float maxDelta = 0.05f;
        float direction = Mathf.Sign(delta) * Mathf.Min(Mathf.Abs(delta), maxDelta);
        source.volume += direction;
        // Playback stops once the fade-out reaches zero volume.
        if (source.volume == 0)
        {
            source.Stop();
        }
    }

    protected override void OnTouchDown(TouchArea touchArea, CalterelTouch.Touch touch)
    {
        Grab(touch);
    }

    protected override void Grab(CalterelTouch.Touch touch)
    {
        // Touches are ignored while already grabbed. The touch area stays disabled until Release
        // re-enables it.
        if (State != STATE_GRABBED)
        {
            Touch = touch;
            TouchArea.enabled = false;
            State = STATE_GRABBED;
            FoodHero.OnDrinkGrabbed(this);
            if (!FoodHero.IsDrinking)
            {
                TriggerBounceScale();
            }
        }
    }

    protected override void Release()
    {
        Touch = null;
        TouchArea.enabled = true;
        State = STATE_FREE;
        FoodHero.OnDrinkReleased(this);
    }

    private FoodEater FindFoodHero()
    {
        FoodEater[] heroes = GameObject.FindObjectsOfType<FoodEater>();
        foreach(FoodEater hero in heroes)
        {
            // Returns the first eater whose parent name equals Owner, or null if none matches.
            if (hero.Transform.parent.name == Owner.ToString())
            {
                return hero;
            }
        }
        return null;
    }
}
