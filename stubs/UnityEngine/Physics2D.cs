// Stand-in for Unity's engine: 2D colliders (shape tests only) and rigid bodies (velocity, gravity and linear drag, no collisions).
using System;

namespace UnityEngine
{
	public static class Physics2D
	{
		public static Vector2 gravity = new Vector2(0f, -9.81f);
	}

	public abstract class Collider2D : Behaviour
	{
		internal Vector3 AbsScale { get { var s = transform.lossyScale; return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)); } }
		internal Vector3 Center { get { return transform.position; } }
		public abstract Bounds bounds { get; }
		public bool OverlapPoint(Vector2 point) { return enabled && gameObject.activeInHierarchy && Inside(point); }
		internal abstract bool Inside(Vector2 p);
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		float WorldRadius { get { var s = AbsScale; return radius * Math.Max(s.x, s.y); } }
		public override Bounds bounds { get { float r = WorldRadius; return new Bounds(Center, new Vector3(r, r, 0f) * 2f); } }
		internal override bool Inside(Vector2 p) { return (p - (Vector2)Center).sqrMagnitude <= WorldRadius * WorldRadius; }
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
		public override Bounds bounds { get { return new Bounds(Center, Vector3.Scale(size, AbsScale)); } }
		/// <summary>
		/// The test uses the axis-aligned bounds, so the transform's rotation is ignored and a
		/// turned box answers as if unrotated, unlike Unity, which tests the rotated box.
		/// </summary>
		internal override bool Inside(Vector2 p) { var b = bounds; return p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y; }
	}

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public bool isKinematic;
		public float gravityScale = 1f;
		public float drag;

		internal void Simulate(float dt)
		{
			if (isKinematic) return;
			velocity += Physics2D.gravity * gravityScale * dt;
			velocity *= 1f / (1f + dt * drag);
			transform.position += (Vector3)(velocity * dt);
		}
	}
}
