/*
 * Holds one point of the tail chain: a per-frame velocity plus a position kept directly in its
 * Transform. A fixed joint ignores forces, velocity scaling and velocity steps, so only direct
 * Position writes move it.
 */
using UnityEngine;
 
namespace Friends.Balloon {
	
	public class BalloonTailJoint : MonoBehaviour {
 
	    public bool IsFixed { get; set; }
 
	    public Vector3 Position {
		get { return Transform.position; }
		set { Transform.position = value; }
	    }
 
	    public Transform Transform {
		get { 
	            	m_Transform = m_Transform ?? GetComponent<Transform>();
		        return m_Transform;
		     }
		}
 
	    /// <summary>
	    /// Units per frame, added straight onto Position by ApplyVelocity.
	    /// </summary>
	    public Vector3 Velocity { get; set; }
 
	    public void ApplyForce (Vector3 force) {
	        if (IsFixed == false) {
	            Velocity += force;
	        }
	    }

	    public void ScaleVelocity (float scale) {
	        if (IsFixed == false) {
	            Velocity *= scale;
	        }
	    }

	    public void ApplyVelocity () {
	        if (IsFixed == false) {
	            Position += Velocity;
	        }
	    }

	    private Transform m_Transform = null;
	}
}
