/*
 * Attached to watcher colliders so holders of a collider can reach its PlantWatcher.
 */
using UnityEngine;

public class PlantWatcherReference : MonoBehaviour
{
    public PlantWatcher PlantWatcher { get; set; }
}
