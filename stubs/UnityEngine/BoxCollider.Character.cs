// Stand-in for UnityEngine.BoxCollider (3D), the member the character helpers call beside its size: its centre,
// held. Nothing collides.
namespace UnityEngine
{
	public partial class BoxCollider
	{
		public Vector3 center { get; set; }
	}
}
