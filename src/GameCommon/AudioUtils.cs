/*
 * Coroutine helpers that fade the global listener volume or cross-fade two looping clips. They
 * step once per fixed update through the values LerpUtils.LerpOverTime yields.
 */
using System.Collections;
using UnityEngine;

namespace GameCommon {
	public static class AudioUtils {

		public static IEnumerator FadeAudioIn(float seconds = 1f) {
			// When the "mute" preference is 1, the fade does nothing and the volume is left as it
			// is.
			if(PlayerPrefs.GetInt("mute", 0) != 1) {
				foreach(var v in LerpUtils.LerpOverTime(seconds)) {
					AudioListener.volume = v;
					yield return new WaitForFixedUpdate();
				}
			}
		}

		public static IEnumerator FadeAudioOut(float seconds = 1f) {
			if(PlayerPrefs.GetInt("mute", 0) != 1) {
				foreach(var v in LerpUtils.LerpOverTime(seconds)) {
					AudioListener.volume = 1 - v;
					yield return new WaitForFixedUpdate();
				}
			}
		}

		public static IEnumerator CrossFadeLoops(SimpleAudioManager.Handle currentLoopHandle, 
			AudioClip newLoopClip, SimpleAudioManager audioManager, float seconds, float volume, System.Action<SimpleAudioManager.Handle> onComplete) {
			float currentStartVolume = currentLoopHandle.volume;
			float newEndVolume = volume;

			SimpleAudioManager.Handle newLoopHandle = audioManager.PlayFancy(newLoopClip, 0f, true, 1f, 0f);
			foreach(var v in LerpUtils.LerpOverTime(seconds)) {
				currentLoopHandle.volume = currentStartVolume * (1f-v);
				newLoopHandle.volume = v * newEndVolume;
				yield return new WaitForFixedUpdate();
			}
			// After the loop, the old loop is stopped and the new one is set exactly to the target
			// volume, so the final level holds even if the last lerp step fell short. The new
			// handle is then passed to onComplete.
			currentLoopHandle.Stop();
			newLoopHandle.volume = volume;

			onComplete(newLoopHandle);
		}
	}
}
