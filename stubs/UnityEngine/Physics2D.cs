// Stand-in for Unity's 2D physics (headless engine): colliders and bodies as plain data, no simulation; raycasts hit nothing.
namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		[SerializeField] Vector2 m_Offset;
		public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }
	}

	public class BoxCollider2D : Collider2D
	{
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
		/// <summary>Nothing is simulated headless, so a ray hits nothing.</summary>
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) { return new RaycastHit2D[0]; }
	}
}
