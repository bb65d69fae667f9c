using UnityEngine;

/// <summary>
/// A dish the dish washers look at and dry; DishWasher turns it Dry.
/// </summary>
public class Dish : MonoBehaviour
{
    public enum States
    {
        Wet,
        Dry
    }

    public States State { get; set; }

    private Transform m_Transform;
    public  Transform Transform { get { return m_Transform = m_Transform ?? GetComponent<Transform>(); } }
}
