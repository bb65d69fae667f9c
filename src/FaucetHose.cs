/*
 * Simulates a hanging hose as a chain of point-mass joints linked by spring segments, built at
 * Start by cloning child templates along a line from this object to the nozzle. Each LateUpdate,
 * the fixed first joint eases toward a retract, reveal or grab height. The segments then apply
 * gravity and spring forces, move their joints and redraw. Finally the last joint is coupled to
 * the nozzle: when the nozzle is grabbed the hose end follows it, and otherwise the nozzle follows
 * the hose end.
 */
using UnityEngine;
using System.Collections.Generic;

public class FaucetHose : MonoBehaviour
{
    public enum States
    {
        Retract,
        Reveal
    }

    // Configuration
    public float HoseMass;
    public float NozzleMass;
    public int NumSegments;

    // State
    FaucetNozzle m_Nozzle;
    Transform m_Transform;

    public FaucetHose.States State { get; private set; }

    // Public
    public FaucetNozzle Nozzle
    {
        get
        {
            m_Nozzle = m_Nozzle ?? (FindObjectOfType<FaucetNozzle>());
            return m_Nozzle;
        }
    }

    public FaucetHoseSegment NozzleSegment
    {
        // The last segment, whose end joint is tied to the nozzle. Segments stays null until Start
        // has run.
        get { return Segments[Segments.Count - 1]; }
    }

    public FaucetHoseSegment StartSegment
    {
        get { return Segments[0]; }
    }

    public List<FaucetHoseSegment> Segments { get; private set; }

    public Vector3 RetractPosition
    {
        get { return Transform.position; }
    }

    public Vector3 RevealPosition
    {
        // The reveal and grab heights sit 80 and 230 units below the retract point.
        get { return RetractPosition + 80f * Vector3.down; }
    }

    public Vector3 GrabPosition
    {
        get { return RetractPosition + 230f * Vector3.down; }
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
    
    public void Reveal()
    {
        // The touch area is enabled only while revealed, so the nozzle cannot be grabbed while
        // retracted.
        Nozzle.TouchArea.enabled = true;
        State = States.Reveal;
    }

    public void Retract()
    {
        Nozzle.TouchArea.enabled = false;
        State = States.Retract;
    }

    // Init

    void Start()
    {
        Segments = InitSegments(InitJoints());
    }

    // Update

    void LateUpdate()
    {
        UpdatePosition();
        UpdateSegments();
    }

    // Private - Update

    void UpdatePosition()
    {
        // The grab height is used only while the nozzle is held and has reached y at or below -80
        // since it was grabbed.
        Vector3 targetPosition = (State == States.Retract) ? (RetractPosition) : ((Nozzle.IsGrabbed && Nozzle.MinY <= -80f) ? (GrabPosition) : (RevealPosition));
        Vector3 delta = targetPosition - StartSegment.StartJoint.Position;
        // Moves 10 percent of the remaining gap each frame; a gap of 80 closes by 8, then by 7.2,
        // and so on, without overshooting.
        StartSegment.StartJoint.Position += 0.1f * delta;
    }

    // Private - Init

    List<FaucetHoseJoint> InitJoints()
    {
        // Builds NumSegments plus one evenly spaced joints on the flat xy line to the nozzle. For
        // example, 4 segments over 200 units place a joint every 50 units.
        GameObject jointPrefab = Transform.Find("Joint").gameObject;

        Vector3 delta = (Vector3)(Vector2)(Nozzle.Position - Transform.position);

        float numJoints = NumSegments + 1;
        float maxSegmentLength = delta.magnitude / NumSegments;
        Vector3 direction = delta.normalized;

        List<FaucetHoseJoint> joints = new List<FaucetHoseJoint>();
        while (joints.Count < numJoints)
        {
            FaucetHoseJoint joint = Instantiate(jointPrefab).GetComponent<FaucetHoseJoint>();
            joint.name = "Joint" + joints.Count;
            // Only the first joint is fixed; it anchors the hose.
            joint.IsFixed = (joints.Count == 0);
            // Hose mass is divided by the joint count, not the segment count; for example,
            // HoseMass 10 with 4 segments gives 2 per joint. The last joint carries NozzleMass.
            joint.Mass = (joints.Count < NumSegments) ? (HoseMass / numJoints) : (NozzleMass);
            joint.Position = Transform.position + joints.Count * maxSegmentLength * direction;
            joint.Transform.parent = Transform;

            joints.Add(joint);
        }

        // The template is destroyed after cloning so it does not stay in the scene.
        Destroy(jointPrefab);

        return joints;
    }

    List<FaucetHoseSegment> InitSegments(List<FaucetHoseJoint> joints)
    {
        GameObject segmentPrefab = Transform.Find("Segment").gameObject;

        List<FaucetHoseSegment> segments = new List<FaucetHoseSegment>();
        while (segments.Count < NumSegments)
        {
            // Segment i links joints i and i + 1, which needs exactly NumSegments plus one joints.
            FaucetHoseJoint startJoint = joints[segments.Count];
            FaucetHoseJoint endJoint = joints[segments.Count + 1];

            FaucetHoseSegment segment = Instantiate(segmentPrefab).GetComponent<FaucetHoseSegment>();
            segment.name = "Segment" + segments.Count;
            segment.StartJoint = startJoint;
            segment.EndJoint = endJoint;
            segment.Position = startJoint.Position;
            // A rest length of zero makes every spring pull its joints together, so the hose stays
            // spread only by gravity and its two ends.
            segment.RestLength = 0f;
            segment.Transform.parent = Transform;

            segments.Add(segment);
        }

        Destroy(segmentPrefab);

        return segments;
    }

    // Private

    void UpdateSegments()
    {
        // All forces are applied before any joint moves, so every spring reads positions from the
        // same frame.
        foreach (FaucetHoseSegment segment in Segments)
        {
            segment.ApplyForces();
        }

        foreach (FaucetHoseSegment segment in Segments)
        {
            // Each segment moves only its end joint. Because joint i + 1 ends segment i, every
            // non-fixed joint moves once per frame.
            segment.ApplyVelocities();
            segment.Render();
        }

        if (Nozzle.IsGrabbed)
        {
            // The Vector2 casts drop z, so the coupling changes only x and y.
            Vector3 nozzleVelocity = (Vector3)(Vector2)(Nozzle.Velocity);
            Vector3 nozzleDelta = (Vector3)(Vector2)(Nozzle.Position - NozzleSegment.EndJoint.Position);
            NozzleSegment.EndJoint.Velocity = nozzleVelocity;
            NozzleSegment.EndJoint.Position += nozzleDelta;
            // Redrawn after its end was snapped, so it meets the nozzle this frame.
            NozzleSegment.Render();
        }
        else
        {
            Vector3 segmentVelocity = (Vector3)(Vector2)(NozzleSegment.EndJoint.Velocity);
            Vector3 segmentDelta = (Vector3)(Vector2)(NozzleSegment.EndJoint.Position - Nozzle.Position);
            Nozzle.Velocity = segmentVelocity;
            Nozzle.Position += segmentDelta;
        }
    }
}
