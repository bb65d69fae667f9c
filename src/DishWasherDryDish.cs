/*
 * Keeps a child animator named Slave locked to the frame of this object's animator, and makes the
 * slave visible whenever this component is enabled.
 */
using UnityEngine;
using CalterelEngine;

public class DishWasherDryDish : MonoBehaviour
{
    MeshAnimator m_Master;
    MeshAnimator m_Slave;
    Renderer m_SlaveRenderer;

    public MeshAnimator Master
    {
        get
        {
            m_Master = m_Master ?? (GetComponent<MeshAnimator>());
            return m_Master;
        }
    }

    public MeshAnimator Slave
    {
        get
        {
            m_Slave = m_Slave ?? (GetComponent<Transform>().Find("Slave").GetComponent<MeshAnimator>());
            return m_Slave;
        }
    }

    public Renderer SlaveRenderer
    {
        get
        {
            m_SlaveRenderer = m_SlaveRenderer ?? (Slave.GetComponent<Renderer>());
            return m_SlaveRenderer;
        }
    }

    void OnEnable()
    {
        // Both the object and its renderer are switched on, so the slave shows even if either was
        // turned off before.
        Slave.gameObject.SetActive(true);
        SlaveRenderer.enabled = true;
    }

    void Update()
    {
        // Jumped every frame to the master's frame, so the two never drift apart.
        Slave.Jump(Master.CurrentFrame);
    }
}
