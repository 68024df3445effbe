/*
 * Plays a sound through a SimpleAudioManager at full volume when both a manager and a clip are
 * given, otherwise through the attached AudioSource; with neither, nothing plays.
 */
using UnityEngine;

namespace GameCommon {
	[System.Serializable]
	public class AudioClipOrSource {
		public AudioClip audioClip;
		public AudioSource audioSource;
		public void Play(SimpleAudioManager audioManager = null) {
			if(audioManager != null && audioClip != null) {
				audioManager.Play(audioClip, 1.0f);
			} else if(audioSource != null) {
				audioSource.Play();
			}
		}
	}
}
