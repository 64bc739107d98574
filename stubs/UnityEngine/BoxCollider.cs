// Stand-in for UnityEngine.BoxCollider (3D): holds its size. Nothing collides.
namespace UnityEngine
{
	public partial class BoxCollider : Collider
	{
		public Vector3 size { get; set; } = Vector3.one;
	}
}
