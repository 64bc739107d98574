// Stand-in for Unity's 2D colliders: they hold what is set (Unity 4 names: BoxCollider2D.center). Overlaps are not
// computed; the host scene or a test sends OnTriggerStay2D and the other messages.
namespace UnityEngine
{
	public partial class Collider2D : Behaviour
	{
		public bool isTrigger;

		/// <summary>The body on this object or the nearest parent.</summary>
		public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }
	}

	public partial class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
		public Vector2 center;
	}
}
