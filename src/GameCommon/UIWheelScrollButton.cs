/*
 * Turns mouse wheel input into scroll-up and scroll-down events. It ignores vertical deltas within
 * minThreshold of zero and any scroll that comes within triggerCooloffSec of the last event.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace GameCommon {
  public class UIWheelScrollButton : MonoBehaviour, IScrollHandler {
    public UnityEvent onScrollUp;
    public UnityEvent onScrollDown;
    public float minThreshold = 0.1f;
    public float triggerCooloffSec = 0.25f;

    /// <summary>
    /// Starts at 0, so scrolls in the first triggerCooloffSec of play are ignored.
    /// </summary>
    float lastTriggerTime;

    public void OnScroll(PointerEventData eventData) {
      var now = Time.time;
      if (now - lastTriggerTime < triggerCooloffSec) {
        return;
      }
      // Only a scroll that fires an event restarts the cooldown; scrolls below the threshold leave
      // it unchanged.
      if (eventData.scrollDelta.y > minThreshold) {
        lastTriggerTime = now;
        onScrollUp.Invoke();
      }
      else if (eventData.scrollDelta.y < -minThreshold) {
        lastTriggerTime = now;
        onScrollDown.Invoke();
      }
    }
  }
}
