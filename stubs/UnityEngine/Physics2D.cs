// Stand-in for UnityEngine's 2D physics: bodies and colliders keep the values set on them (nothing is
// simulated); overlap queries test the colliders' shapes; contacts reach the game when the host sends them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum ForceMode2D { Force, Impulse }
	public enum RigidbodyType2D { Dynamic, Kinematic, Static }
	[Flags] public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7 }
	public enum RigidbodySleepMode2D { NeverSleep, StartAwake, StartAsleep }
	public enum CollisionDetectionMode2D { Discrete, Continuous }

	public class PhysicsMaterial2D : Object
	{
		public float bounciness, friction = 0.4f;
	}

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float angularVelocity;
		public float mass = 1f, drag, angularDrag = 0.05f, gravityScale = 1f;
		public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
		public RigidbodyConstraints2D constraints;
		public bool simulated = true;
		public bool freezeRotation { get => (constraints & RigidbodyConstraints2D.FreezeRotation) != 0; set => constraints = value ? constraints | RigidbodyConstraints2D.FreezeRotation : constraints & ~RigidbodyConstraints2D.FreezeRotation; }
		public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
		public bool IsSleeping() => m_Sleeping;
		public bool IsAwake() => !m_Sleeping;
		bool m_Sleeping;
		public void Sleep() { m_Sleeping = true; }
		public void WakeUp() { m_Sleeping = false; }
		public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }
		public float rotation { get => transform.eulerAngles.z; set => transform.rotation = Quaternion.Euler(0, 0, value); }
		public void MovePosition(Vector2 p) => position = p;
		public void MoveRotation(float angle) => rotation = angle;
		public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);
		public void AddForce(Vector2 force, ForceMode2D mode)
		{
			if (bodyType != RigidbodyType2D.Dynamic) return;
			// Velocity changes at once, and in Force mode it gains force/mass times the fixed
			// step, whereas Unity gathers the force and applies it during the next physics step.
			velocity += force / mass * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime);
		}
		public void AddTorque(float torque) => AddTorque(torque, ForceMode2D.Force);
		/// <summary>
		/// Torque is divided by mass here, whereas Unity divides it by the body's rotational
		/// inertia.
		/// </summary>
		public void AddTorque(float torque, ForceMode2D mode) { if (bodyType == RigidbodyType2D.Dynamic) angularVelocity += torque / mass * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime); }
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Vector2 offset;
		public PhysicsMaterial2D sharedMaterial;
		public float density = 1f;
		public bool usedByEffector;
		public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
		/// <summary>
		/// A unit box scaled by the transform: PolygonCollider2D and EdgeCollider2D inherit it, so
		/// their points are ignored, unlike Unity, which bounds the actual shape.
		/// </summary>
		public virtual Bounds bounds => new Bounds(transform.TransformPoint(offset), Vector3.Scale(transform.lossyScale, Vector3.one));
		public virtual bool OverlapPoint(Vector2 p) => bounds.Contains(new Vector3(p.x, p.y, bounds.center.z));
		public bool IsTouching(Collider2D other) => enabled && other.enabled && bounds.Intersects(other.bounds);
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.TransformPoint(offset), new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), 1f));
			}
		}
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		float WorldRadius => radius * Math.Max(Math.Abs(transform.lossyScale.x), Math.Abs(transform.lossyScale.y));
		public override Bounds bounds => new Bounds(transform.TransformPoint(offset), new Vector3(2 * WorldRadius, 2 * WorldRadius, 1f));
		public override bool OverlapPoint(Vector2 p) => ((Vector2)transform.TransformPoint(offset) - p).magnitude <= WorldRadius;
	}

	public class PolygonCollider2D : Collider2D
	{
		public Vector2[] points = new Vector2[0];
		public int pathCount = 1;
		/// <summary>
		/// Only path 0 is stored and pathCount never changes, whereas Unity keeps each path index.
		/// </summary>
		public void SetPath(int index, Vector2[] path) { if (index == 0) points = path; }
	}

	public class EdgeCollider2D : Collider2D
	{
		public Vector2[] points = new Vector2[0];
	}

	public class Effector2D : Behaviour
	{
		public bool useColliderMask;
		public int colliderMask = -1;
	}
	public class PointEffector2D : Effector2D { public float forceMagnitude, forceVariation, distanceScale = 1f; }
	public class AreaEffector2D : Effector2D { public float forceAngle, forceMagnitude, forceVariation; }

	public struct ContactPoint2D
	{
		public Vector2 point, normal;
		public Collider2D collider, otherCollider;
	}

	/// <summary>What a collision message carries (the host builds it when it reports a contact).</summary>
	public class Collision2D
	{
		public Collider2D collider, otherCollider;
		public Rigidbody2D rigidbody, otherRigidbody;
		public Vector2 relativeVelocity;
		public ContactPoint2D[] contacts = new ContactPoint2D[0];
		public GameObject gameObject => collider != null ? collider.gameObject : rigidbody?.gameObject;
		public Transform transform => gameObject?.transform;
	}

	public struct RaycastHit2D
	{
		public Collider2D collider;
		public Vector2 point, normal;
		public float distance;
		public Transform transform => collider?.transform;
		public Rigidbody2D rigidbody => collider?.attachedRigidbody;
		public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
	}

	public static class Physics2D
	{
		public static Vector2 gravity = new Vector2(0, -9.81f);
		public static bool queriesHitTriggers = true;
		static IEnumerable<Collider2D> Colliders(int mask) => Object.FindObjectsOfType<Collider2D>()
			.Where(c => (mask & (1 << c.gameObject.layer)) != 0 && (queriesHitTriggers || !c.isTrigger));

		public static Collider2D OverlapPoint(Vector2 p) => OverlapPointAll(p).FirstOrDefault();
		public static Collider2D[] OverlapPointAll(Vector2 p) => OverlapPointAll(p, -1);
		public static Collider2D[] OverlapPointAll(Vector2 p, int layerMask) => Colliders(layerMask).Where(c => c.OverlapPoint(p)).ToArray();

		public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction) => CircleCastAll(origin, radius, direction, float.PositiveInfinity, -1);
		public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance) => CircleCastAll(origin, radius, direction, distance, -1);
		public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
		{
			// Samples the swept circle's path against each collider's bounds, nearest first.
			Vector2 dir = direction.normalized;
			// Casts of infinite length stop at 1000 units here, and the hits that follow are
			// sampled positions with a normal facing back along the cast, whereas Unity gives the
			// exact contact point and the surface normal.
			float reach = float.IsInfinity(distance) ? 1000f : distance;
			var hits = new List<RaycastHit2D>();
			foreach (Collider2D c in Colliders(layerMask))
			{
				Bounds b = c.bounds;
				b.extents += new Vector3(radius, radius, 0);
				for (float d = 0; d <= reach; d += Math.Max(radius * 0.5f, 0.05f))
				{
					Vector2 p = origin + dir * d;
					if (b.Contains(new Vector3(p.x, p.y, b.center.z))) { hits.Add(new RaycastHit2D { collider = c, point = p, distance = d, normal = -dir }); break; }
				}
			}
			return hits.OrderBy(h => h.distance).ToArray();
		}
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) => CircleCastAll(origin, 0.01f, direction, distance, layerMask).FirstOrDefault();
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) => Raycast(origin, direction, distance, -1);
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => Raycast(origin, direction, float.PositiveInfinity, -1);
	}
}
