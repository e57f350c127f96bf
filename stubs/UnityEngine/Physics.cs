// Stand-in for the game engine (which can't be had here): ray casts against sphere, capsule and box
// colliders, and bodies that fall under gravity and stop on what lies beneath them. Nothing more of
// a physics engine.
namespace UnityEngine
{
	public static class Physics
	{
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return Cast(origin, direction, out hitInfo, maxDistance, layerMask, null);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
		{
			RaycastHit hitInfo;
			return Cast(origin, direction, out hitInfo, maxDistance, layerMask, null);
		}

		public static bool Raycast(Ray ray, float maxDistance, int layerMask)
		{
			return Raycast(ray.origin, ray.direction, maxDistance, layerMask);
		}

		/// <summary>
		/// The nearest hit on an active scene collider whose layer is in layerMask. A body given as
		/// ignoreBody skips its own colliders and triggers.
		/// </summary>
		internal static bool Cast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, Rigidbody ignoreBody)
		{
			hitInfo = new RaycastHit();
			direction = direction.normalized;
			if (direction.sqrMagnitude == 0f)
			{
				return false;
			}
			float best = maxDistance;
			bool found = false;
			foreach (Collider c in Scene.CollidersOn(layerMask))
			{
				GameObject go = c.gameObject;
				if (c.m_destroyed || !go.activeInScene)
				{
					continue;
				}
				if (ignoreBody != null && (c.isTrigger || IsPartOf(c.transform, ignoreBody.transform)))
				{
					continue;
				}
				float t;
				Vector3 normal;
				if (c.Intersect(origin, direction, out t, out normal) && t <= best)
				{
					best = t;
					found = true;
					hitInfo.point = origin + direction * t;
					hitInfo.normal = normal;
					hitInfo.distance = t;
					hitInfo.collider = c;
				}
			}
			return found;
		}

		private static bool IsPartOf(Transform t, Transform root)
		{
			for (; t != null; t = t.parent)
			{
				if (t == root)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>Where a ray from outside the sphere first meets it.</summary>
		internal static bool RaySphere(Vector3 origin, Vector3 direction, Vector3 center, float radius, out float t)
		{
			Vector3 oc = origin - center;
			float b = Vector3.Dot(oc, direction);
			float disc = b * b - (oc.sqrMagnitude - radius * radius);
			t = -b - (float)System.Math.Sqrt(System.Math.Max(disc, 0f));
			return disc >= 0f && t >= 0f;
		}
	}

	public abstract class Collider : Component
	{
		public bool isTrigger;

		/// <summary>False when the ray starts inside the collider.</summary>
		internal abstract bool Intersect(Vector3 origin, Vector3 direction, out float t, out Vector3 normal);

		internal float MaxScale(float a, float b, float c)
		{
			return Mathf.Max(Mathf.Abs(a), Mathf.Max(Mathf.Abs(b), Mathf.Abs(c)));
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		internal override bool Intersect(Vector3 origin, Vector3 direction, out float t, out Vector3 normal)
		{
			Vector3 s = transform.lossyScale;
			Vector3 c = transform.TransformPoint(center);
			float r = radius * MaxScale(s.x, s.y, s.z);
			normal = Vector3.zero;
			if ((origin - c).sqrMagnitude < r * r || !Physics.RaySphere(origin, direction, c, r, out t))
			{
				t = 0f;
				return false;
			}
			normal = (origin + direction * t - c).normalized;
			return true;
		}
	}

	/// <summary>A capsule along the local y axis.</summary>
	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float height = 2f;
		public float radius = 0.5f;

		internal override bool Intersect(Vector3 origin, Vector3 direction, out float t, out Vector3 normal)
		{
			Vector3 s = transform.lossyScale;
			float r = radius * MaxScale(s.x, 0f, s.z);
			float half = Mathf.Max(0f, height * Mathf.Abs(s.y) * 0.5f - r);
			// The axis is always local y, whereas Unity's CapsuleCollider also has a direction
			// setting for x or z.
			Vector3 axis = transform.rotation * Vector3.up;
			Vector3 a = transform.TransformPoint(center) - axis * half;
			t = float.MaxValue;
			normal = Vector3.zero;

			Vector3 w = origin - a;
			float along = Mathf.Clamp(Vector3.Dot(w, axis), 0f, 2f * half);
			if ((origin - (a + axis * along)).sqrMagnitude < r * r)
			{
				return false;
			}
			// The side: a cylinder around the segment.
			Vector3 dPerp = direction - axis * Vector3.Dot(direction, axis);
			Vector3 wPerp = w - axis * Vector3.Dot(w, axis);
			float qa = dPerp.sqrMagnitude;
			float qb = Vector3.Dot(wPerp, dPerp);
			float disc = qb * qb - qa * (wPerp.sqrMagnitude - r * r);
			if (qa > 1e-8f && disc >= 0f)
			{
				float tc = (-qb - (float)System.Math.Sqrt(disc)) / qa;
				float sc = Vector3.Dot(w + direction * tc, axis);
				if (tc >= 0f && sc >= 0f && sc <= 2f * half)
				{
					t = tc;
					normal = (origin + direction * tc - (a + axis * sc)).normalized;
				}
			}
			// The two round ends.
			for (int i = 0; i < 2; i++)
			{
				Vector3 end = a + axis * (2f * half * i);
				float te;
				if (Physics.RaySphere(origin, direction, end, r, out te) && te < t)
				{
					t = te;
					normal = (origin + direction * te - end).normalized;
				}
			}
			return t < float.MaxValue;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = new Vector3(1f, 1f, 1f);

		internal override bool Intersect(Vector3 origin, Vector3 direction, out float t, out Vector3 normal)
		{
			Vector3 s = transform.lossyScale;
			Quaternion inverse = Quaternion.Inverse(transform.rotation);
			Vector3 p = transform.InverseTransformPoint(origin) - center;
			Vector3 d = inverse * direction;
			d = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
			float[] po = { p.x, p.y, p.z };
			float[] di = { d.x, d.y, d.z };
			float[] h = { size.x * 0.5f, size.y * 0.5f, size.z * 0.5f };
			t = 0f;
			normal = Vector3.zero;
			if (Mathf.Abs(p.x) <= h[0] && Mathf.Abs(p.y) <= h[1] && Mathf.Abs(p.z) <= h[2])
			{
				return false;
			}
			float near = float.MinValue;
			float far = float.MaxValue;
			int nearAxis = 0;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(di[i]) < 1e-9f)
				{
					if (Mathf.Abs(po[i]) > h[i])
					{
						return false;
					}
					continue;
				}
				float t1 = (-h[i] - po[i]) / di[i];
				float t2 = (h[i] - po[i]) / di[i];
				if (t1 > t2)
				{
					float swap = t1;
					t1 = t2;
					t2 = swap;
				}
				if (t1 > near)
				{
					near = t1;
					nearAxis = i;
				}
				far = Mathf.Min(far, t2);
			}
			if (near > far || near < 0f)
			{
				return false;
			}
			t = near;
			float[] n = new float[3];
			n[nearAxis] = -Mathf.Sign(di[nearAxis]) / (nearAxis == 0 ? s.x : nearAxis == 1 ? s.y : s.z);
			normal = (transform.rotation * new Vector3(n[0], n[1], n[2])).normalized;
			return true;
		}
	}

	/// <summary>
	/// Each fixed step a body that is not kinematic gets gravity and moves by its velocity; moving
	/// down onto a collider (not a trigger, not its own), it stands on its top instead of sinking.
	/// </summary>
	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public bool isKinematic;
		public bool useGravity = true;

		private const float FOOT_MARGIN = 0.8f;

		internal void Step(float dt)
		{
			if (isKinematic)
			{
				return;
			}
			if (useGravity)
			{
				// Gravity is a fixed 9.81 downward with no mass or drag, whereas Unity takes it
				// from Physics.gravity.
				velocity.y -= 9.81f * dt;
			}
			Vector3 pos = transform.position;
			Vector3 next = pos + velocity * dt;
			RaycastHit hit;
			// Only a downward move is checked, and it lands on the top of what lies below.
			// Sideways the body passes through colliders, which Unity's solver would stop.
			if (next.y <= pos.y && Physics.Cast(new Vector3(next.x, pos.y + FOOT_MARGIN, next.z), Vector3.down, out hit, FOOT_MARGIN + pos.y - next.y, ~0, this))
			{
				next.y = hit.point.y;
				velocity.y = Mathf.Max(0f, velocity.y);
			}
			transform.position = next;
		}
	}
}
