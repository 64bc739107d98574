// Stand-in for Unity's 2D physics (Box2D): bodies hold what is set. The [rope] part fills this in.
namespace UnityEngine
{
	public partial class Rigidbody2D : Component
	{
		public Vector2 position
		{
			get { return transform.position; }
			set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
		}
	}
}
