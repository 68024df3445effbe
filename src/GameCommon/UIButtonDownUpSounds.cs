/*
 * Plays one sound when a pointer presses the attached Selectable and another when it is released,
 * through the given audio manager.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace GameCommon {
  public class UIButtonDownUpSounds : MonoBehaviour, IPointerUpHandler,
      IPointerDownHandler {
    public AudioClipOrSource downSound;
    public AudioClipOrSource upSound;
    public SimpleAudioManager audioManager;

    Selectable uiComponent;

    public void Awake() {
      uiComponent = GetComponent<Selectable>();
    }

    public void OnPointerDown(PointerEventData eventData) {
      // Checked on each event, so no sound plays while the Selectable is not interactable, and a
      // change to interactable takes effect at once.
      if (!uiComponent.interactable) {
        return;
      }

      downSound.Play(audioManager);
    }

    public void OnPointerUp(PointerEventData eventData) {
      if (!uiComponent.interactable) {
        return;
      }

      upSound.Play(audioManager);
    }
  }
}
