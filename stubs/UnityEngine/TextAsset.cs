// Stand-in for UnityEngine.TextAsset: a text file asset; the host or a test makes it from text.
namespace UnityEngine
{
	public partial class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }

		public string text { get; private set; }
	}
}
