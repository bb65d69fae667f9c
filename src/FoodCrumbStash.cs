/*
 * Pools crumb objects under an inactive "Pool" child. When food is eaten, it pulls up to eight of
 * them out into a radial burst below the food. Crumbs return through OnCrumbFinished, which parks
 * them back under the pool.
 */
using System;
using UnityEngine;

public class FoodCrumbStash : MonoBehaviour
{
    private Transform m_Pool;
    private Transform m_Transform;

    private int BurstSize
    {
        get
        {
            return 8;
        }
    }

    public Transform Pool
    {
        get
        {
            m_Pool = m_Pool ?? Transform.Find("Pool");
            return m_Pool;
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

    public void OnCrumbFinished(FoodCrumb crumb)
    {
        this.PutCrumb(crumb);
    }

    public void OnFoodEaten(FoodItem food)
    {
        this.MakeCrumbBurst(food);
    }

    private void Awake()
    {
        // Deactivating the pool also deactivates the pooled crumbs, so they don't update or render
        // until pulled out.
        Pool.gameObject.SetActive(false);
    }

    private void MakeCrumbBurst(FoodItem food)
    {
        int crumbIndex = 0;
        // The post-increment runs the body with indices 1 through 8. An empty pool ends the burst
        // early.
        while (crumbIndex++ < BurstSize)
        {
            FoodCrumb crumb = GetCrumb();
            if (!crumb)
                return;
            PlaceCrumbInBurst(crumb, food, crumbIndex);
        }
    }

    private void PlaceCrumbInBurst(FoodCrumb crumb, FoodItem food, int index)
    {
        // The origin is the bottom-centre of the food's bounds in x/y, with z one unit less than
        // the food hole's z.
        Vector3 origin = (Vector3)(Vector2)(food.Bounds.center + food.Bounds.extents.y * Vector3.down) + (food.FoodHole.Position.z - 1) * Vector3.forward;
        // Each crumb gets a 45° slice plus up to 15° of jitter: index 2 lands between 90° and
        // 105°.
        float angleBurstPosition = (index + (UnityEngine.Random.value / 3.0f)) * 360.0f / BurstSize;
        float radialDistance = UnityEngine.Random.Range(5, 25);
        Vector3 offset = Quaternion.Euler(angleBurstPosition * Vector3.forward) * (radialDistance * Vector3.right);
        crumb.Color = food.CrumbColor;
        crumb.Position = origin + offset;
        crumb.Velocity = 0.1f * offset;
        crumb.Size = UnityEngine.Random.Range(4, 10);
    }

    private FoodCrumb GetCrumb()
    {
        if (Pool.childCount < 1)
            return null;
        FoodCrumb crumb = Pool.GetChild(0).GetComponent<FoodCrumb>();
        crumb.Stash = this;
        crumb.Transform.parent = this.Transform;
        return crumb;
    }

    private void PutCrumb(FoodCrumb crumb)
    {
        crumb.Transform.parent = Pool;
    }
}
