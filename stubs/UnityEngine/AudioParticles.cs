// Stand-in for Unity's audio and particles: AudioSource.Play marks the source playing and prints
// the clip; ParticleSystem.Play/Emit mark it playing and print what was asked. No sound, no particles.
using System;

namespace UnityEngine
{
	public sealed partial class AudioClip : Object
	{
		public float length { get; set; } = 1f;
		// stand-in: clips are made by name, as the host has no audio files.
		public static AudioClip Create(string name, float length) { return new AudioClip { name = name, length = length }; }
	}

	public sealed partial class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		[NonSerialized] private bool playing;
		[NonSerialized] private float startedAt;

		public bool isPlaying
		{
			get { return playing && (loop || clip == null || Time.time - startedAt < clip.length); }
		}

		public void Play()
		{
			playing = true;
			startedAt = Time.time;
			Console.WriteLine("[Audio] play " + (clip == null ? "(no clip)" : clip.name) + " on " + name);
		}
		public void Stop() { playing = false; }
	}

	public sealed partial class ParticleSystem : Component
	{
		public float startSpeed = 5f;
		public float startLifetime = 5f;
		[NonSerialized] private bool playing;
		[NonSerialized] private int emitted;

		public bool isPlaying { get { return playing; } }
		public int particleCount { get { return emitted; } }

		public void Play(bool withChildren)
		{
			playing = true;
			Console.WriteLine("[Particles] play " + name + " at " + transform.position);
		}
		public void Clear() { emitted = 0; }
		public void Emit(int count)
		{
			emitted += count;
			Console.WriteLine("[Particles] emit " + count + " from " + name + " at " + transform.position);
		}
	}

	/// <summary>The physics types are declared here so that every part can name them; the physics
	/// stand-ins fill them in their own files.</summary>
	public partial class Rigidbody2D : Component { }
	public partial class Collider2D : Behaviour { }
	public partial class Rigidbody : Component { }
	public partial class Collider : Component { }
}

namespace UnityEngine
{
	/// <summary>The legacy particle animator: holds its colour keys.</summary>
	public sealed partial class ParticleAnimator : Component
	{
		public Color[] colorAnimation = new Color[5];
	}
}
