/*
 * Coordinates food items. When one leaves play, it tells every eater, spawns crumbs if the item
 * was eaten, and signals all-gone when no active food remains. It also gives drinks a fixed touch
 * priority of −1. Rest depths are restacked per depth group, starting from the deepest z recorded
 * at Start.
 */
using System.Collections.Generic;
using CalterelTouch;
using UnityEngine;

public class FoodItemController : ActivityItemController
{
    private Dictionary<int, float> m_BackDepthsByGroup;

    private FoodCrumbStash m_CrumbStash;

    public override void OnItemExitScreen(ActivityItem item)
    {
        if (!(item is FoodItem))
        {
            return;
        }
        foreach (FoodEater eater in (item as FoodItem).FoodHeroes)
        {
            eater.OnFoodDiscarded(item as FoodItem);
        }
        if (item.State == FoodItem.STATE_FEEDING)
        {
            CrumbStash.OnFoodEaten(item as FoodItem);
        }
        // The exiting item has already been deactivated, and GetComponentsInChildren skips
        // inactive objects by default, so this is zero when the last food leaves.
        if (GetComponentsInChildren<FoodItem>().Length == 0)
        {
            foreach (FoodEater eater in (item as FoodItem).FoodHeroes)
            {
                eater.OnFoodAllGone();
            }
        }
    }

    public Dictionary<int, float> BackDepthsByGroup
    {
        get
        {
            m_BackDepthsByGroup = m_BackDepthsByGroup ?? new Dictionary<int, float>();
            return m_BackDepthsByGroup;
        }
    }

    public FoodCrumbStash CrumbStash
    {
        get
        {
            m_CrumbStash = m_CrumbStash ?? GameObject.FindObjectOfType<FoodCrumbStash>();
            return m_CrumbStash;
        }
    }

    private void Start()
    {
        FindBackDepths();
    }

    protected override void CompactItemDepths()
    {
        this.ReorderRestDepths();
    }
    
    protected override void UpdateItemTouchPriorities()
    {
    	int priority = 0;
        foreach (ActivityItem item in AllItemsSortedByDepth)
        {
            // Drinks all get −1; other items get 0, 1, 2… in depth order.
            item.TouchArea.Priority = item is Drink ? -1 : priority++;
        }
    }

    private void FindBackDepths()
    {
        foreach (ActivityItem item in AllItemsSortedByDepth)
        {
            float depth = item.Position.z;
            int group = item.DepthGroup;
            if (BackDepthsByGroup.ContainsKey(group))
            {
                // Keeps the largest z per depth group.
                BackDepthsByGroup[group] = Mathf.Max(BackDepthsByGroup[group], depth);
            }
            else
            {
                BackDepthsByGroup.Add(group, depth);
            }
        }
    }

    private void ReorderRestDepths()
    {
        Dictionary<int, float> backDepths = new Dictionary<int, float>();
        foreach (int group in BackDepthsByGroup.Keys)
        {
            backDepths.Add(group, BackDepthsByGroup[group] + DepthSpacing);
        }

        foreach (ActivityItem item in AllItemsSortedByDepth)
        {
            FoodItem foodItem = item as FoodItem;
            if (!foodItem)
            {
                continue;
            }
            if (foodItem.ReorderRestDepth)
            {
                // Sets the rest z to one spacing below the group's previous rest depth. The item
                // itself moves only if it is currently at its rest depth. With back depth 10 and
                // spacing 1, the first item's rest z becomes 10 and the next becomes 9.
                Vector3 translation = (backDepths[item.DepthGroup] - DepthSpacing - item.RestPositionOnTable.z) * Vector3.forward;
                item.Position += item.Position.z == item.RestPositionOnTable.z ? translation : Vector3.zero;
                item.RestPositionOnTable += translation;
            }
            // Every food item, reordered or not, sets the depth from which the next item in its
            // group stacks.
            backDepths[item.DepthGroup] = item.RestPositionOnTable.z;
        }
    }
}
