/*
 * A throwable food item. While free and above the floor, it checks each eater's food hole. On a
 * hit it switches to a feeding state that pulls it toward the hole while easing its scale.
 * Reaching the hole's depth deactivates it and reports it to the controller as exiting the screen.
 * Grabs, releases and table hits are forwarded to every eater in the scene.
 */
using CalterelTouch;
using UnityEngine;

public class FoodItem : ActivityItem
{
    public const int STATE_FEEDING = 3;

    public FoodItemController FoodItemController
    {
        get
        {
            return (FoodItemController)ItemController;
        }
    }

    public FoodEater[] FoodHeroes
    {
        get
        {
            m_FoodHeroes = m_FoodHeroes ?? GameObject.FindObjectsOfType<FoodEater>();
            return m_FoodHeroes;
        }
    }

    public FoodHole FoodHole { get; private set; }

    public bool ReorderRestDepth;
    public Color CrumbColor;
    private FoodEater[] m_FoodHeroes;

    public override void Reveal()
    {
        // Don't show in the beginning of the game
    }
    
    protected override void Awake()
    {
        base.Awake();
        gameObject.SetActive(true);
        State = STATE_FREE;
    }
    
    protected override void UpdateFree()
    {
        // Free-state physics and hole checks run only while free; the feeding update runs in the
        // same call whatever the state.
        if (State == STATE_FREE)
        {
            base.UpdateFree();
            this.CheckFoodHoles();
        }
        this.UpdateFeeding();
    }

    protected override void UpdateInvisible()
    {
        if (!Renderer.isVisible && IsBelowScreen)
        {
            gameObject.SetActive(false);
            ItemController.OnItemExitScreen(this);
        }
	}
	
	private void UpdateFeeding()
    {
        if (State == STATE_FEEDING)
        {
            FlyIntoFoodHole();
            this.ApplyVelocity();
        }
    }
	
    protected override void Grab(CalterelTouch.Touch touch)
    {
        base.Grab(touch);
        foreach (FoodEater eater in FoodHeroes)
        {
            eater.OnFoodGrabbed(this);
        }
    }

    protected override void Release()
    {
        base.Release();
        foreach (FoodEater eater in FoodHeroes)
        {
            eater.OnFoodReleased(this);
        }
    }
	
	protected override void OnHitTable(Vector3 velocity)
	{
		base.OnHitTable(velocity);
		foreach (FoodEater eater in FoodHeroes)
		{
			eater.OnFoodHitTable(this);
		}
	}
	
    private void CheckFoodHoles()
    {
        if (IsAboveFloor)
        {
            foreach (FoodEater hero in FoodHeroes)
            {
                // The first eater whose hole accepts the item gets it, and later eaters aren't
                // tested.
                if (hero.FoodHole.TestFoodItem(this))
                {
                    OnDetectFeed(hero);
                    break;
                }
            }
        }
    }

    private void OnDetectFeed(FoodEater hero)
    {
        hero.StartEating(this);
        // Bounce, squash and touch are disabled for the flight, and the hole is remembered as the
        // pull target.
        BounceScale.enabled = false;
        FoodHole = hero.FoodHole;
        SquishOnLand.enabled = false;
        TouchArea.enabled = false;
        State = STATE_FEEDING;
    }

    private void FlyIntoFoodHole()
    {
        float strength = 1.5f, damping = 0.1f;
        float interpolation = 0.8f; // Arbitrary value
        float t = PullPositionToward(FoodHole.Position, strength, damping);
        UpdateScale(1, interpolation, t);
        if (t == 1)
        {
            OnEaten();
        }
    }

    private void OnEaten()
    {
        // State stays STATE_FEEDING, which the controller uses to decide whether to spawn crumbs.
        gameObject.SetActive(false);
        ItemController.OnItemExitScreen(this);
    }

    private float PullPositionToward(Vector3 targetPosition, float strength, float damping)
    {
        Vector3 direction = targetPosition - Position;
        Vector3 vector = strength * direction.normalized;
        // Each frame adds 1.5 toward the target, then keeps 90% of the velocity.
        Velocity += vector;
        Velocity *= (1.0f - Mathf.Clamp(damping, 0, 1));
        // Gives the fraction of depth covered from rest to hole, (z − restZ)/(holeZ − restZ). Rest
        // z 0, hole z 10 and item z 4 give 0.4.
        float pull = 1.0f - direction.z / (targetPosition.z - RestPositionOnTable.z);
        return Mathf.Clamp(pull, 0, 1);
    }

    protected virtual void UpdateScale(float startScale, float targetScale, float t)
    {
        // A cosine ease from start to target. With the values used here, t 0 gives 1, t 0.5 gives
        // 0.9, and t 1 gives 0.8.
        float scale = 0.5f * (startScale - targetScale) * (Mathf.Cos(Mathf.PI * t) - 1) + startScale;
        Transform.localScale = scale * Vector3.one;
    }
}
