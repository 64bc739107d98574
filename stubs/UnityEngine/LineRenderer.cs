// Stand-in for UnityEngine.LineRenderer: holds its points (two, Unity's default); nothing is drawn.
namespace UnityEngine
{
	public partial class LineRenderer : Renderer
	{
		[SerializeField] private Vector3[] positions = new Vector3[2];

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= positions.Length) {
				Debug.LogError("LineRenderer.SetPosition index out of bounds: " + index);
				return;
			}
			positions[index] = position;
		}
	}
}
