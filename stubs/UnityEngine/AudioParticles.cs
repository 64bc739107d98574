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
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool mute;
		public bool playOnAwake = true;
		[NonSerialized] private bool playing;
		[NonSerialized] private float startedAt;

		public bool isPlaying
		{
			get { return playing && (loop || clip == null || Time.time - startedAt < clip.length / Math.Max(Math.Abs(pitch), 0.01f)); }
		}
		public float time { get { return playing ? Time.time - startedAt : 0; } set { startedAt = Time.time - value; } }

		public void Play()
		{
			playing = true;
			startedAt = Time.time;
			Console.WriteLine("[Audio] play " + (clip == null ? "(no clip)" : clip.name) + (mute ? " (muted)" : "") + " on " + name);
		}
		public void Play(ulong delay) { Play(); }
		public void PlayOneShot(AudioClip c) { PlayOneShot(c, 1f); }
		public void PlayOneShot(AudioClip c, float volumeScale)
		{
			Console.WriteLine("[Audio] one shot " + (c == null ? "(no clip)" : c.name) + (mute ? " (muted)" : "") + " on " + name);
		}
		public void Stop() { playing = false; }
		public void Pause() { playing = false; }
		public static void PlayClipAtPoint(AudioClip c, Vector3 position) { Console.WriteLine("[Audio] play " + (c == null ? "(no clip)" : c.name) + " at " + position); }
	}

	public sealed partial class ParticleSystem : Component
	{
		public float startSpeed = 5f;
		public float startLifetime = 5f;
		public float startSize = 1f;
		public Color startColor = Color.white;
		public float emissionRate = 10f;
		public bool enableEmission = true;
		public bool loop = true;
		public bool playOnAwake = true;
		public float duration = 5f;
		[NonSerialized] private bool playing;
		[NonSerialized] private int emitted;

		public bool isPlaying { get { return playing; } }
		public int particleCount { get { return emitted; } }

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			playing = true;
			Console.WriteLine("[Particles] play " + name + " at " + transform.position);
		}
		public void Stop() { playing = false; }
		public void Pause() { playing = false; }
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
