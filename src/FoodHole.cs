/*
 * Defines a circular feeding zone around this object's position. It accepts food only while
 * enabled, when the food is slow enough and about to be inside the radius.
 */
using UnityEngine;

public class FoodHole : MonoBehaviour
{
    private Transform m_Transform;

    public Vector3 Position
    {
        get
        {
            return transform.position;
        }
    }

    public float Radius
    {
		get
		{
			return 65;
		}
    }

    public float SpeedLimit {
    	get
    	{
    		return 15;
    	}
    }

    public float SquareRadius
    {
    	get
    	{
    		return Radius * Radius;
    	}
    }
    
    public float SquareSpeedLimit
    {
    	get
    	{
    		return SpeedLimit * SpeedLimit;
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

    public bool TestFoodItem(FoodItem food)
    {
    	if (!enabled)
    		return false;
    	
        if (food.Velocity.sqrMagnitude > SquareSpeedLimit)
            return false;
        Vector3 nextPosition = food.Position + food.Velocity;
        Vector2 relativePosition = nextPosition - Position;
        // Checks one velocity step ahead, in x/y only, since the Vector2 conversion drops z. The
        // speed limit of 15 squared is 225: velocity (10,10) at 200 passes, while (12,12) at 288
        // is rejected.
        return relativePosition.sqrMagnitude <= SquareRadius; // Classic circle math
    }
}
