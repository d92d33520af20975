// Stand-in for Unity's 2D physics (headless engine): colliders and bodies as plain data, no simulation; raycasts test the box colliders' world bounds.
using System.Linq;
using UnityEngine.Headless;

namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		[SerializeField] Vector2 m_Offset;
		public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }
	}

	public class BoxCollider2D : Collider2D
	{
		[SerializeField] internal Vector2 m_Size = Vector2.one;
	}

	public sealed class Rigidbody2D : Component
	{
		[SerializeField] float m_GravityScale = 1f;
		[SerializeField] Vector2 m_Velocity;
		public float gravityScale { get { return m_GravityScale; } set { m_GravityScale = value; } }
		public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
		/// <summary>The body's position is its object's world x/y (no simulation moves it).</summary>
		public Vector2 position
		{
			get { return transform.position; }
			set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
		}
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
	}

	public static class Physics2D
	{
		/// <summary>Every enabled box collider the ray from origin meets, nearest first; one that holds the origin is hit at
		/// distance 0, and a zero direction finds just those. Boxes are their world bounds (rotation ignored).</summary>
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction)
		{
			var hits = new System.Collections.Generic.List<System.Tuple<float, Collider2D>>();
			foreach (GameObject go in Loop.AllLiveObjects())
			{
				if (!go.activeInHierarchy) continue;
				foreach (BoxCollider2D box in go.GetComponents<BoxCollider2D>().Where(b => b.enabled))
				{
					Vector2 centre = box.transform.TransformPoint(box.offset), scale = box.transform.lossyScale;
					Vector2 half = new Vector2(Mathf.Abs(box.m_Size.x * scale.x), Mathf.Abs(box.m_Size.y * scale.y)) * 0.5f;
					float near = 0f, far = float.PositiveInfinity;
					if (Slab(origin.x - centre.x, direction.x, half.x, ref near, ref far) && Slab(origin.y - centre.y, direction.y, half.y, ref near, ref far))
						hits.Add(System.Tuple.Create(near, (Collider2D)box));
				}
			}
			return hits.OrderBy(h => h.Item1).Select(h => new RaycastHit2D { collider = h.Item2 }).ToArray();
		}

		/// <summary>Narrows [near, far] to where the ray is within half of the box's centre on one axis; false if never.</summary>
		static bool Slab(float from, float dir, float half, ref float near, ref float far)
		{
			if (dir == 0f) return Mathf.Abs(from) <= half;
			float a = (-half - from) / dir, b = (half - from) / dir;
			near = Mathf.Max(near, Mathf.Min(a, b));
			far = Mathf.Min(far, Mathf.Max(a, b));
			return near <= far;
		}
	}
}
