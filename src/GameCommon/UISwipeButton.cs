/*
 * Turns quick drags into four swipe events. The movement of each drag update, scaled by screen
 * height, must reach minSpeed, and its direction must lie within half of segmentDegrees of right,
 * up, left or down. A long drag can raise events on several updates.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace GameCommon {
  public class UISwipeButton : MonoBehaviour, IDragHandler {
    public UnityEvent onSwipeUp;
    public UnityEvent onSwipeDown;
    public UnityEvent onSwipeLeft;
    public UnityEvent onSwipeRight;
    public float segmentDegrees = 30;
    public float minSpeed = 1;

    public void OnDrag(PointerEventData eventData) {
      // Dividing by screen height makes the threshold independent of resolution; minSpeed 1 means
      // one screen height of movement in a single drag event.
      var unitSpeed = eventData.delta / Screen.height;
      if (unitSpeed.magnitude < minSpeed) {
        return;
      }
      var angle = Mathf.Atan2(unitSpeed.y, unitSpeed.x) * Mathf.Rad2Deg;
      // With 30 degrees, an angle of 100 is 10 from up and counts as up, while 45 is 45 from both
      // right and up and matches nothing.
      if (Mathf.Abs(Mathf.DeltaAngle(angle, 0f)) < segmentDegrees / 2) {
        onSwipeRight.Invoke();
      }
      else if (Mathf.Abs(Mathf.DeltaAngle(angle, 90f)) < segmentDegrees / 2) {
        onSwipeUp.Invoke();
      }
      else if (Mathf.Abs(Mathf.DeltaAngle(angle, 180f)) < segmentDegrees / 2) {
        onSwipeLeft.Invoke();
      }
      else if (Mathf.Abs(Mathf.DeltaAngle(angle, -90f)) < segmentDegrees / 2) {
        onSwipeDown.Invoke();
      }
    }
  }
}
