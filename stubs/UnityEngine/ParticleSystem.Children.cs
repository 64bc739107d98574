// Stand-in for ParticleSystem.Clear(withChildren): clears this system and, if asked, the ones
// below it.
namespace UnityEngine
{
	public sealed partial class ParticleSystem
	{
		public void Clear(bool withChildren)
		{
			foreach (ParticleSystem p in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }) p.Clear();
		}
	}
}
