/*
 * Simulates a string hanging from a balloon as a chain of joints linked by segments, and draws it
 * with a LineRenderer. Init builds the chain from child template objects and leaves the object
 * inactive. Attach then parents the tail into the balloon scene and activates it, so LateUpdate
 * runs only after that. Each LateUpdate first moves the fixed top joint, which is either pinned
 * under the balloon or falling after Detatch. It then steps every segment's physics and copies the
 * joint positions into the line. Once detached and no longer visible, the tail destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;
 
namespace Friends.Balloon {
	public class BalloonTail : MonoBehaviour {
		/// <summary>
		/// The length of the tail, in unity units
		/// </summary>
		public float Length;
		
		/// <summary>
		/// The number of articulated segments in the tail
		/// </summary>
		public int NumSegments;
 
		/// <summary>
		/// Set by Init and cleared by Detatch; while the tail is Attached and this is non-null, the
		/// top joint follows it.
		/// </summary>
		public BalloonController Balloon { get; set; }
 
		public bool IsVisible {
			get { return GetComponent<Renderer>().isVisible; }
		}
 
		public BalloonTailSegment StartSegment {
			// Throws if Segments is empty, which is what Init produces when NumSegments is zero or
			// negative.
			get { return Segments[0]; }
		}
 
		public BalloonTailSegment EndSegment {
			get { return Segments[Segments.Count - 1]; }
		}
 
		public List<BalloonTailSegment> Segments { get; private set; }
 
		public BalloonTailState State { get; protected set; }
		
		public Transform Transform {
			get { 
	            	m_Transform = m_Transform ?? GetComponent<Transform>();
		        return m_Transform;
		     }
		}
 
	    private void LateUpdate () {

	        // Order matters: the top joint is placed first so this frame's segment forces and
	        // limits pull the rest of the chain toward its new position, and the line is drawn
	        // last from the settled joints.
	        UpdatePosition();
	        UpdateSegments();
	        UpdateRenderer();
	    }
 
	    public void Init (BalloonController balloon) {

	        Balloon = balloon;
 
	        Segments = InitSegments(InitJoints());

	        State = BalloonTailState.Unknown;
 	
	        InitRenderer();
 
	        // Stays inactive, so LateUpdate does not run, until Attach.
	        gameObject.SetActive(false);
	    }
 
	    public void Attach () {
	        // Only a tail that has never been attached can attach, and it needs the balloon given
	        // to Init.
	        if (State == BalloonTailState.Unknown && Balloon != null) {

	            var balloonTransform = Balloon.GetComponent<Transform>();
	            var tailTransform = GetComponent<Transform>();

	            tailTransform.name = balloonTransform.name + tailTransform.name;
	            // The tail is placed under the BalloonSceneController above the balloon rather
	            // than under the balloon itself, so it copies the balloon's local values and is
	            // nudged 0.01 along z.
	            tailTransform.parent = Balloon.GetComponentInParent<BalloonSceneController>().GetComponent<Transform>();
	            tailTransform.localPosition = balloonTransform.localPosition + Vector3.forward * 0.01f;
	            tailTransform.localRotation = balloonTransform.localRotation;
	            tailTransform.localScale = balloonTransform.localScale;
 
	            gameObject.SetActive(true);
 
	            State = BalloonTailState.Attached;
	        }
	    }
 
	    public void Detatch () {
	        if (State == BalloonTailState.Attached) {

	            var force = Vector3.zero;
	            // Random horizontal kick of 0.05 left or right: Mathf.Sign gives +1 for a draw of
	            // 0.5 or more and -1 below. Adding 0.1 up, a draw of 0.7 gives a velocity of
	            // (0.05, 0.1, 0).
	            force += Vector3.right * Mathf.Sign(Random.Range(0.0f, 1.0f) - 0.5f) * 0.05f;
	            force += Vector3.up * 0.1f;
 
	            Balloon = null;
	            // The top joint is fixed, so it ignores segment forces; UpdatePosition applies
	            // this velocity to it directly each frame.
	            StartSegment.StartJoint.Velocity = force;
 
	            State = BalloonTailState.Detatched;
	        }
	    }
 
	    private void UpdatePosition () {

	        var joint = StartSegment.StartJoint;
 
	        // Velocities here are per frame and not scaled by Time.deltaTime.
	        if (State == BalloonTailState.Attached) {
	            if (Balloon != null) {
            			var balloonPosition = Balloon.GetComponent<Transform>().position;
            			balloonPosition.z += 0.01f;
	                // The delta sets the joint to exactly 0.01 below the balloon's position and
	                // 0.01 further along z.
	                var delta = balloonPosition - joint.Position + Vector3.down * 0.01f;
	                joint.Position += delta;
	            }
	        } else if (State == BalloonTailState.Detatched) {
	            // Gravity of 0.01 per frame is added before moving, so with the 0.1 upward kick
	            // the joint rises for 10 frames and then falls.
	            joint.Velocity += Vector3.down * 0.01f;
	            joint.Position += joint.Velocity;
	        }
	    }
 
	    private List<BalloonTailJoint> InitJoints () {

	        // Template child that is cloned for each joint and then destroyed, so the chain can be
	        // built only once.
	        var jointPrefab = Transform.Find("Joint").gameObject;
 
	        var dl = Vector3.down * Length;
	        var jointCount = NumSegments + 1;
	        // Example: Length 2 and NumSegments 4 give 5 joints spaced 0.5 apart straight down, at
	        // offsets 0, -0.5, -1, -1.5 and -2.
	        var segmentLength = dl.magnitude / NumSegments;
	        var dv = dl.normalized;
	        var joints = new List<BalloonTailJoint>();
 
	        while (joints.Count < jointCount) {

	            var joint = Instantiate(jointPrefab).GetComponent<BalloonTailJoint>();
	            joint.name = "Joint" + joints.Count;
	            // Only the first joint is fixed; nothing but UpdatePosition moves it.
	            joint.IsFixed = joints.Count == 0;
	            joint.Position = (Transform.position + joints.Count * segmentLength * dv);
	            joint.Transform.parent = Transform;
	            joints.Add(joint);
	        }
 
	        Destroy(jointPrefab);
 
	        return joints;
	    }
 
	    private List<BalloonTailSegment> InitSegments (List<BalloonTailJoint> joints) {

	        var segmentPrefab = Transform.Find("Segment").gameObject;
 
	        var segments = new List<BalloonTailSegment>();
 
	        while (segments.Count < NumSegments) {

	            var i = segments.Count;
	            var startJoint = joints[i];
	            // Segment i joins joints i and i+1, so every joint but the first is the end joint
	            // of exactly one segment.
	            var endJoint = joints[segments.Count + 1];

	            var segment = Instantiate(segmentPrefab).GetComponent<BalloonTailSegment>();
	            segment.name = "Segment" + segments.Count;
	            segment.StartJoint = startJoint;
	            segment.EndJoint = endJoint;
	            segment.Position = startJoint.Position;
	            // Rest length equals the initial joint spacing, so the chain starts unstretched.
	            segment.RestLength = Length / NumSegments;
	            segment.Transform.parent = Transform;
	            segments.Add(segment);
	        }
 
	        Destroy(segmentPrefab);
 
	        return segments;
	    }
 
	    private void UpdateSegments () {

	        foreach (var segment in Segments) {
	            // All forces are computed from current positions before any joint moves.
	            // Velocities are applied next and lengths corrected last. The limit pass runs top
	            // to bottom, so each correction builds on the already corrected joint above it.
	            segment.ApplyForces();
	        }
 
	        foreach (var segment in Segments) {
	            segment.ApplyVelocities();
	        }
 
	        foreach (var segment in Segments) {
	            segment.ApplyLimits();
	        }
	    }
 
	    private void InitRenderer () {

	        var r = GetComponent<LineRenderer>();
	        // One vertex per joint.
	        r.SetVertexCount(Segments.Count + 1);
 
	    }
 
	    private void UpdateRenderer () {

	        var r = GetComponent<LineRenderer>();

	        r.SetPosition(0, StartSegment.StartJoint.transform.position);
 
	        for (int i = 0; i < Segments.Count; ++i) {
	            r.SetPosition(i+1, Segments[i].EndJoint.transform.position);
	        }
 
	        if (State == BalloonTailState.Detatched) {
	            // Destroys the tail only after it has been detached and once no camera renders the
	            // line.
	            if (r.isVisible == false) {
	                Destroy(gameObject);
	            }
	        }
	    }
 
	    private Transform m_Transform = null;
	}
}
