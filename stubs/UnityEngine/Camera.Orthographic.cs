// Stand-in for UnityEngine.Camera.isOrthoGraphic, the old spelling of orthographic.
namespace UnityEngine
{
	public partial class Camera
	{
		public bool isOrthoGraphic { get { return orthographic; } }
	}
}
