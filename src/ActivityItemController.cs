/*
 * Coordinates every ActivityItem under this object: it supplies each item's floor height and keeps
 * items ordered in depth, where a smaller z is in front. Grabbing puts an item one DepthSpacing in
 * front of the frontmost item. Release and depth restore reassign touch priorities by z. Items
 * beyond the table edges or the camera edges get a floor of negative infinity, so they fall
 * freely.
 */
using System;
using UnityEngine;

public abstract class ActivityItemController : MonoBehaviour {
    #region Protected variables
    protected ActivityItemTable m_Table;
    protected Transform         m_Transform;
    #endregion

    #region Public properties
    public ActivityItemTable Table {
        get {
            m_Table = m_Table ?? FindObjectOfType<ActivityItemTable>();
            return m_Table;
        }
    }
    public Transform Transform {
        get {
            m_Transform = m_Transform ?? GetComponent<Transform>();
            return m_Transform;
        }
    }
    #endregion

    #region Public methods
    public float FindFrontDepth(float maxDepthGroup = Mathf.Infinity) {
        // Expects at least one item in range; with none, FindFrontItem returns null.
        return FindFrontItem(maxDepthGroup).Position.z - DepthSpacing;
    }
    public ActivityItem FindFrontItem(float maxDepthGroup = Mathf.Infinity) {
        ActivityItem result = null;
        foreach (var item in AllItems) {
            if (item.DepthGroup <= maxDepthGroup) {
                // The lowest z wins; on equal z the first child found is kept.
                if (!result || item.Position.z < result.Position.z) {
                    result = item;
                }
            }
        }
        return result;
    }
    #endregion

    #region Implicit methods (messages)
    public virtual Vector3 Floor(ActivityItem item) {
        Vector3 floor    = item.Position;
        // A negative infinite floor makes DeltaFloor infinite, so ApplyFloor never catches the
        // item.
        floor.y          = ItemIsBeyondTableEdges(item) || ItemIsBeyondCameraEdges(item) ? Mathf.NegativeInfinity : item.RestHeightOnTable;
        return floor;
    }
    public virtual void OnItemExitScreen(ActivityItem item) {}
    public virtual void OnItemGrabbed(ActivityItem item) {
        MoveItemToFront(item);
    }
    public virtual void OnItemReleased(ActivityItem item) {
        UpdateItemTouchPriorities();
    }
    public virtual void RestoreItemToRestDepth(ActivityItem item) {
        item.Position += (item.RestPositionOnTable - item.Position).z * Vector3.forward;
        UpdateItemTouchPriorities();
    }
    #endregion

    #region Protected methods
    protected virtual void MoveItemToFront(ActivityItem item) {
        // The item itself counts, so an item already in front still moves one spacing further
        // forward.
        item.Position += (FindFrontDepth() - item.Position.z) * Vector3.forward;
        CompactItemDepths();
    }
    protected virtual void MoveItemToFrontOfGroup(ActivityItem item) {
        item.Position += (FindFrontDepth(item.DepthGroup) - item.Position.z) * Vector3.forward;
        CompactItemDepths();
    }
    protected virtual void UpdateItemTouchPriorities() {
        // Sorted by descending z, so, for example, items at z 3, 2 and 1 get priorities 0, 1 and
        // 2.
        int priority = 0;
        var items = AllItemsSortedByDepth;
        foreach (var item in items) {
            item.TouchArea.Priority = priority++;
        }
    }
    /// <summary>
    /// Does nothing here; it is the hook that runs after every move to front.
    /// </summary>
    protected virtual void CompactItemDepths() {}
    #endregion

    #region Implicit properties
    protected ActivityItem[] AllItems {
        get {
            return GetComponentsInChildren<ActivityItem>();
        }
    }
    protected ActivityItem[] AllItemsSortedByDepth {
        get {
            var items = AllItems;
            Array.Sort(items, CompareItemDepths);
            return items;
        }
    }
    #endregion

    #region Implicit methods
    protected int CompareItemDepths(ActivityItem a, ActivityItem b) {
        return a.Position.z > b.Position.z ? -1 : a.Position.z < b.Position.z ? +1 : 0;
    }
    protected virtual float DepthSpacing {
        get {
            return 1;
        }
    }
    protected bool ItemIsBeyondCameraEdges(ActivityItem item) {
        // Z-shift impacts screen center if camera on other side of renderers
        Vector3 screenPos = item.Camera.WorldToScreenPoint(item.Bounds.center);
        return screenPos.x < 0 || screenPos.x > Screen.width;
    }
    protected bool ItemIsBeyondTableEdges(ActivityItem item) {
        return Table && (item.Position.x < Table.LeftEdge.position.x || item.Position.x > Table.RightEdge.position.x);
    }
    #endregion
}
