using UnityEngine;

/// <summary>
/// Keeps a pool of water drops as its children; an inactive child is a free drop.
/// </summary>
public class WaterDropManager : MonoBehaviour
{
    void Awake()
    {
        foreach (var drop in GetComponentsInChildren<WaterDrop>(true)) drop.gameObject.SetActive(false);
    }

    /// <summary>
    /// Takes a free drop, or a copy of the first one when all are in use, and sets it moving.
    /// </summary>
    public void SpawnWaterDrop(Vector3 position, Vector3 velocity)
    {
        WaterDrop drop = null;
        foreach (var child in GetComponentsInChildren<WaterDrop>(true)) {
            if (!child.gameObject.activeSelf) { drop = child; break; }
        }
        if (!drop) {
            drop = Instantiate(GetComponentInChildren<WaterDrop>(true));
            drop.Transform.parent = transform;
        }

        drop.Transform.position = position;
        drop.Velocity = velocity;
        drop.gameObject.SetActive(true);
    }
}
