/*
 * Invokes a UnityEvent set in the inspector when this component is destroyed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class TriggerOnDestroy : MonoBehaviour {
  public UnityEvent toTrigger;

  public void OnDestroy() {
    toTrigger.Invoke();
  }
}
