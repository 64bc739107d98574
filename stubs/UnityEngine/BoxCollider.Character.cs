// Stand-in for UnityEngine.BoxCollider (3D), the members the character helpers call: its size and centre, held.
// Nothing collides.
namespace UnityEngine
{
	public partial class BoxCollider : Collider
	{
		public Vector3 size { get; set; } = Vector3.one;
		public Vector3 center { get; set; }
	}
}
