// Stand-in for UnityEngine's AudioListener, AudioSource and AudioClip (headless: nothing is heard; a source keeps its state; see README).
using System;

namespace UnityEngine
{
	public static class AudioListener
	{
		public static float volume { get; set; } = 1f;
	}

	// A placeholder clip one second long.
	public class AudioClip : Object
	{
		public float length => 1f;
	}

	public class AudioSource : Behaviour
	{
		bool playing;
		float end;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }

		// For the clip's length of game time, or until stopped when it loops.
		public bool isPlaying => playing && (loop && clip != null || Time.time < end);

		public void Play() => PlayDelayed(0f);

		public void PlayDelayed(float delay)
		{
			playing = true;
			end = Time.time + delay + (clip != null ? clip.length : 0f);
		}

		public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
		{
			playing = true;
			end = Math.Max(end, Time.time + clip.length);
		}

		public void Stop() => playing = false;
	}
}
