using UnityEngine;

/// <summary>
/// A drop from the WaterDropManager's pool. Like ActivityItem it moves in world units per frame:
/// gravity adds 0.5 down each frame. Entering an enabled collider wets the friend the collider
/// belongs to; a drop that hit something or fell below the camera goes back to the pool.
/// </summary>
public class WaterDrop : MonoBehaviour
{
    private Transform m_Transform;
    public  Transform Transform { get { return m_Transform = m_Transform ?? GetComponent<Transform>(); } }

    public Vector3 Velocity { get; set; }

    private Vector3 Gravity { get { return 0.5f * Vector3.down; } }

    void Update()
    {
        Velocity += Gravity;
        Transform.position += Velocity;

        foreach (var collider in FindObjectsOfType<Collider2D>()) {
            if (collider.OverlapPoint(Transform.position)) {
                OnHit(collider);
                gameObject.SetActive(false);
                return;
            }
        }

        if (Transform.position.y < Camera.main.ScreenToWorldPoint(Vector3.zero).y) gameObject.SetActive(false);
    }

    protected virtual void OnHit(Collider2D collider)
    {
        var dishWasher = collider.GetComponent<DishWasherReference>();
        if (dishWasher) dishWasher.DishWasher.ReactToWaterDrop(this);

        var plantWatcher = collider.GetComponent<PlantWatcherReference>();
        if (plantWatcher) plantWatcher.PlantWatcher.ReactToWaterDrop(this);
    }
}
