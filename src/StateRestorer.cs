using System;
using System.Collections.Generic;
using GameCommon;
using UnityEngine;
using UnityEngine.UI;

// Sets values for a while (e.g. while instructions show) and puts them back: each Save remembers the value it replaces,
// Restore puts them all back, the last first, and forgets them.
public class StateRestorer {
  private readonly Stack<Action> restorers = new Stack<Action> ();

  public void Save<T> (Func<T> getter, Action<T> setter, T value) {
    T saved = getter ();
    restorers.Push (() => setter (saved));
    setter (value);
  }

  public void SaveInteractable (Selectable target, bool value) {
    Save (() => target.interactable, (v) => target.interactable = v, value);
  }

  public void SaveDimAmount (UIDimmable target, float value) {
    Save (() => target.dimAmount, (v) => target.dimAmount = v, value);
  }

  public void SaveText (TextWrapper target, string value) {
    Save (() => target.text, (v) => target.text = v, value);
  }

  public void SaveAlpha (TextWrapper target, float alpha) {
    Save (() => target.color.a, (v) => FadeUtils.SetFade (target, v), alpha);
  }

  public void SaveEnabled (Behaviour target, bool value) {
    Save (() => target.enabled, (v) => target.enabled = v, value);
  }

  public void Restore () {
    while (restorers.Count > 0) {
      restorers.Pop () ();
    }
  }
}
