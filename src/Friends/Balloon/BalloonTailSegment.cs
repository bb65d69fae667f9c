/*
 * Links two tail joints and applies gravity, a spring force toward RestLength, damping and a hard
 * length limit. Only the end joint is moved by velocity and limits. The start joint gets spring
 * force but is moved as the end of the segment above it, or not at all if it is fixed.
 */
using UnityEngine;
 
namespace Friends.Balloon {
 
	public class BalloonTailSegment : MonoBehaviour {
 
	    /// <summary>
	    /// Shared by every segment; a Damping of 0.1 keeps 90% of the end joint's velocity each
	    /// frame.
	    /// </summary>
	    public static float Damping = 0.1f;
	    public static float Gravity = 0.01f;
	    public static float Strength = 1.0f;
 
	    public BalloonTailJoint StartJoint { get; set; }
 
	    public BalloonTailJoint EndJoint { get; set; }

	    public float RestLength { get; set; }
 
	    public Vector3 Position {
		get { return Transform.position; }
		set { Transform.position = value; }
	    }

	    public float Scale {
		get { return Transform.localScale.x; }
		set { Transform.localScale = Vector3.one + (value - 1.0f) * Vector3.right; }
	    }

	    public float Rotation {
		get { return Transform.eulerAngles.z; }
		set { Transform.eulerAngles = value * Vector3.forward; }
	    }
 
	    public Transform Transform {
		get { 
	            	m_Transform = m_Transform ?? GetComponent<Transform>();
		        return m_Transform;
		     }
		}

	    public void ApplyForces () {
	        ApplyGravity();
	        ApplySpringForces();
	    }

	    public void ApplyLimits () {

	        var dl = EndJoint.Position - StartJoint.Position;
	        var dp = RestLength * dl.normalized;
	        var dv = dl - dp;
 
	        // Example: start (0,0,0), end (0,-0.8,0) and RestLength 0.5 give dv (0,-0.3,0), so the
	        // end moves to (0,-0.5,0). The direction is kept, and coincident joints get no
	        // correction.
	        EndJoint.Position -= dv;
	        EndJoint.ScaleVelocity(0.7f);
	    }

	    public void ApplyVelocities () {
	        EndJoint.ScaleVelocity(1.0f - Damping);
	        EndJoint.ApplyVelocity();

	    }

	    private void ApplyGravity () {
	        EndJoint.ApplyForce(Gravity * Vector3.down);
	    }

	    private void ApplySpringForces () {

	        var dl = EndJoint.Position - StartJoint.Position;
	        var dp = RestLength * dl.normalized;
	        var dv = dl - dp;
 
	        // A stretched segment pulls the two joints together; a compressed one pushes them
	        // apart.
	        StartJoint.ApplyForce(Strength * dv);
	        EndJoint.ApplyForce(-Strength * dv);
	    }

	    private Transform m_Transform = null;
	}
}
