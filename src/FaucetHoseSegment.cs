/*
 * Spring between two hose joints, with static tuning for damping, gravity and stiffness shared by
 * every segment. It pushes forces into both joints, but damps and moves only its end joint. It
 * draws itself by placing its transform at the start joint, stretching it to the length and
 * rotating it toward the end joint.
 */
using UnityEngine;

public class FaucetHoseSegment : MonoBehaviour
{
    public static float Damping = 0.1f;
    public static float Gravity = 1.0f;
    public static float Strength = 0.1f;

    Transform m_Transform;

    public FaucetHoseJoint StartJoint { get; set; }

    public FaucetHoseJoint EndJoint { get; set; }

    public float RestLength { get; set; }

    public Vector3 Position
    {
        get { return Transform.position; }
        set
        {
            Transform.position = value;
        }
    }

    public float Scale
    {
        get { return Transform.localScale.x; }
        set
        {
            // Stretches only along local x; y and z stay at 1.
            Transform.localScale = Vector3.one + (value - 1f) * Vector3.right;
        }
    }

    public float Rotation
    {
        get { return Transform.eulerAngles.z; }
        set
        {
            Transform.eulerAngles = value * Vector3.forward;
        }
    }

    public Transform Transform
    {
        get
        {
            m_Transform = m_Transform ?? (GetComponent<Transform>());
            return m_Transform;
        }
    }

    // Public

    public void ApplyForces()
    {
        ApplyGravity();
        ApplySpringForces();
    }

    public void ApplyVelocities()
    {
        // Damping of 0.1 keeps 90 percent of the velocity each step.
        EndJoint.ScaleVelocity(1f - Damping);
        EndJoint.ApplyVelocity();
    }

    public void Render()
    {
        Position = StartJoint.Position;
        Scale = (EndJoint.Position - StartJoint.Position).magnitude;
        Rotation = Mathf.Atan2(EndJoint.Position.y - StartJoint.Position.y, EndJoint.Position.x - StartJoint.Position.x) * Mathf.Rad2Deg;
    }

    // Private

    void ApplyGravity()
    {
        // Gravity is scaled by mass and then divided by it in ApplyForce, so every joint gains 1
        // unit of downward speed per step whatever its mass.
        EndJoint.ApplyForce(EndJoint.Mass * Gravity * Vector3.down);
    }

    void ApplySpringForces()
    {
        Vector3 delta = EndJoint.Position - StartJoint.Position;
        Vector3 restDelta = RestLength * (delta.normalized);
        // With RestLength 0, the force is the whole gap. For a gap of (0, -10), the start joint
        // gains (0, -1) toward the end, and the end joint gains (0, 1) toward the start.
        Vector3 force = (delta - restDelta);

        StartJoint.ApplyForce(Strength * force);
        EndJoint.ApplyForce(-Strength * force);
    }
}
