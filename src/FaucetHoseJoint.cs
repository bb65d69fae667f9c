/*
 * Point mass for the hose simulation. Forces change velocity by force divided by mass, and
 * velocity is added straight to position once per step. All three operations are ignored while the
 * joint is fixed.
 */
using UnityEngine;

public class FaucetHoseJoint : MonoBehaviour
{
    Transform m_Transform;

    public bool IsFixed { get; set; }

    public float Mass { get; set; }

    public Vector3 Position
    {
        get { return Transform.position; }
        set { Transform.position = value; }
    }

    public Transform Transform
    {
        get
        {
            m_Transform = m_Transform ?? (GetComponent<Transform>());
            return m_Transform;
        }
    }

    public Vector3 Velocity { get; set; }

    // Public

    public void ApplyForce(Vector3 force)
    {
        if (!IsFixed)
        {
            // Mass is assigned in FaucetHose.InitJoints before any force arrives.
            Velocity += force / Mass;
        }
    }

    public void ScaleVelocity(float scale)
    {
        if (!IsFixed)
        {
            Velocity *= scale;
        }
    }

    public void ApplyVelocity()
    {
        if (!IsFixed)
        {
            // Velocity is measured per step, not per second.
            Position += Velocity;
        }
    }
}
