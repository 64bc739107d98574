// Stand-in for the ParticleSystem parts the game calls: Clear(withChildren) clears this system
// and, if asked, the ones below it; as in Unity, a particle system comes with its renderer, which
// has a default particle material.
namespace UnityEngine
{
	[RequireComponent(typeof(ParticleSystemRenderer))]
	public sealed partial class ParticleSystem
	{
		public void Clear(bool withChildren)
		{
			foreach (ParticleSystem p in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }) p.Clear();
		}
	}

	public sealed partial class ParticleSystemRenderer : Renderer
	{
		public ParticleSystemRenderer() { sharedMaterial = new Material(Shader.Find("Particles/Default")); }
	}
}
