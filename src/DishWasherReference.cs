/*
 * Back-reference placed on collider objects so they can reach their DishWasher.
 */
using UnityEngine;

public class DishWasherReference : MonoBehaviour
{
    public DishWasher DishWasher { get; set; }
}
