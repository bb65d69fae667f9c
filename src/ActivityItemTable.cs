/*
 * Exposes the table's edge markers, found as children named LeftEdge and RightEdge and cached on
 * first read; the controller treats any item x outside them as off the table.
 */
using UnityEngine;

public class ActivityItemTable : MonoBehaviour {

    #region Private variables
    private Transform m_LeftEdge;
    private Transform m_RightEdge;
    private Transform m_Transform;
    #endregion

    #region Public properties
    public Transform LeftEdge {
        get {
            m_LeftEdge = m_LeftEdge ?? Transform.Find("LeftEdge");
            return m_LeftEdge;
        }
    }
    public Transform RightEdge {
        get {
            m_RightEdge = m_RightEdge ?? Transform.Find("RightEdge");
            return m_RightEdge;
        }
    }
    public Transform Transform {
        get {
            m_Transform = m_Transform ?? GetComponent<Transform>();
            return m_Transform;
        }
    }
    #endregion
}
