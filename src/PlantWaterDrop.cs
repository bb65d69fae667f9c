using UnityEngine;

/// <summary>
/// A water drop that also waters the plant whose collider it enters.
/// </summary>
public class PlantWaterDrop : WaterDrop
{
    protected override void OnHit(Collider2D collider)
    {
        base.OnHit(collider);

        var plant = collider.GetComponent<Plant>();
        if (plant) plant.Water(this);
    }
}
