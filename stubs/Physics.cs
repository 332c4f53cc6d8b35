// Stand-in for the game engine's physics queries. Every collider is a rounded box: a core box,
// axis-aligned and unrotated, grown by a radius (a sphere is a point core, a vertical capsule a
// vertical segment, a box or mesh collider a box with no radius). Rays that start inside a
// collider do not hit it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		public Vector3 center;

		internal Vector3 Center
		{
			// The center is the transform's position plus the center offset, and scale is ignored
			// in this stub, unlike Unity, which scales a collider's center and size by the
			// transform's scale.
			get { return transform.position + center; }
		}

		internal virtual Vector3 Half
		{
			get { return Vector3.zero; }
		}

		internal virtual float Radius
		{
			get { return 0; }
		}

		// Distance between the two cores, axis by axis beyond their half sizes.
		internal float CoreDistance(Vector3 point, Vector3 half)
		{
			Vector3 d = point - Center;
			Vector3 h = Half + half;
			return new Vector3(Math.Max(Math.Abs(d.x) - h.x, 0), Math.Max(Math.Abs(d.y) - h.y, 0), Math.Max(Math.Abs(d.z) - h.z, 0)).magnitude;
		}

		internal bool Overlaps(Collider other)
		{
			return CoreDistance(other.Center, other.Half) <= Radius + other.Radius;
		}

		// The distance along a unit direction at which the ray enters this collider, or -1.
		internal float Enter(Vector3 origin, Vector3 dir)
		{
			if (CoreDistance(origin, Vector3.zero) <= Radius)
			{
				return -1;
			}
			Vector3 o = origin - Center;
			if (Radius == 0)
			{
				float near = 0;
				float far = float.MaxValue;
				float[] os = { o.x, o.y, o.z };
				float[] ds = { dir.x, dir.y, dir.z };
				float[] hs = { Half.x, Half.y, Half.z };
				for (int i = 0; i < 3; i++)
				{
					if (Math.Abs(ds[i]) < 1e-9f)
					{
						if (Math.Abs(os[i]) > hs[i])
						{
							return -1;
						}
						continue;
					}
					float t1 = (-hs[i] - os[i]) / ds[i];
					float t2 = (hs[i] - os[i]) / ds[i];
					near = Math.Max(near, Math.Min(t1, t2));
					far = Math.Min(far, Math.Max(t1, t2));
				}
				return near <= far ? near : -1;
			}
			float best = -1;
			float a = dir.x * dir.x + dir.z * dir.z;
			float b = o.x * dir.x + o.z * dir.z;
			float c = o.x * o.x + o.z * o.z - Radius * Radius;
			if (a > 1e-9f && b * b - a * c >= 0)
			{
				float t = (-b - (float)Math.Sqrt(b * b - a * c)) / a;
				if (t >= 0 && Math.Abs(o.y + t * dir.y) <= Half.y)
				{
					best = t;
				}
			}
			foreach (float end in new[] { Half.y, -Half.y })
			{
				Vector3 e = o - new Vector3(0, end, 0);
				float be = Vector3.Dot(e, dir);
				float ce = Vector3.Dot(e, e) - Radius * Radius;
				if (be * be - ce >= 0)
				{
					float t = -be - (float)Math.Sqrt(be * be - ce);
					if (t >= 0 && (best < 0 || t < best))
					{
						best = t;
					}
				}
			}
			return best;
		}
	}

	public class SphereCollider : Collider
	{
		public float radius = 0.5f;

		internal override float Radius
		{
			get { return radius; }
		}
	}

	public class CapsuleCollider : Collider
	{
		public float radius = 0.5f;
		public float height = 2;

		internal override Vector3 Half
		{
			get { return new Vector3(0, Math.Max(height / 2 - radius, 0), 0); }
		}

		internal override float Radius
		{
			get { return radius; }
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 size = new Vector3(1, 1, 1);

		internal override Vector3 Half
		{
			get { return size / 2; }
		}
	}

	// A mesh collider is its mesh's bounding box here.
	public class MeshCollider : BoxCollider
	{
	}

	public struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = direction.normalized;
		}
	}

	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point;
		public float distance;

		public Transform transform
		{
			// This stub always gives the collider's own transform, unlike Unity, which gives the
			// transform of the attached rigidbody when there is one.
			get { return collider == null ? null : collider.transform; }
		}
	}

	public static class Physics
	{
		static IEnumerable<Collider> Colliders(int layerMask)
		{
			return Engine.Active().SelectMany(g => g.components).OfType<Collider>().Where(c => c.enabled && (layerMask & 1 << c.gameObject.layer) != 0);
		}

		/// <summary>
		/// The default mask of -1 takes in every layer here, unlike Unity, whose default leaves out
		/// the Ignore Raycast layer.
		/// </summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.MaxValue, int layerMask = -1)
		{
			Vector3 dir = direction.normalized;
			hitInfo = new RaycastHit { distance = maxDistance };
			foreach (Collider c in Colliders(layerMask))
			{
				float t = c.Enter(origin, dir);
				if (t >= 0 && t <= hitInfo.distance)
				{
					hitInfo = new RaycastHit { collider = c, distance = t, point = origin + dir * t };
				}
			}
			return hitInfo.collider != null;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
		{
			return Colliders(layerMask).Where(c => c.CoreDistance(position, Vector3.zero) <= c.Radius + radius).ToArray();
		}
	}
}
