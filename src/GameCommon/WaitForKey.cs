using System;
using System.Collections;
using UnityEngine;

namespace GameCommon {
  public class WaitForKey : MonoBehaviour {

    /// <summary>
    /// Run with StartCoroutine; the callback never runs if the key is never pressed.
    /// </summary>
    public IEnumerator WaitForKeyCodePress(KeyCode keyCode,
        Action callback) {
      // Wait until the end of the frame to avoid clobbering any current key
      // presses.
      yield return new WaitForEndOfFrame();
      yield return new WaitUntil(() => Input.GetKeyDown(keyCode));
      callback();
    }
  }
}
