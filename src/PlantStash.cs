/*
 * On Awake hides every child, then re-enables one picked at random.
 */
using UnityEngine;

public class PlantStash : MonoBehaviour
{
    void Awake()
    {
        var transform = GetComponent<Transform>();

        foreach (Transform child in transform) child.gameObject.SetActive(false);

        var index = Random.Range(0, transform.childCount);
        transform.GetChild(index).gameObject.SetActive(true);
    }
}
