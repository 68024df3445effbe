/*
 * Eases a 0..1 progress value and produces such values from elapsed game time. LerpOverTime yields
 * clamped elapsed/seconds once per MoveNext and ends after it yields 1. UntilAllLerped steps
 * several such sequences together and yields an array of their values until every one has reached
 * 1. The curve functions map 0..1 progress to an eased value and can be applied to each yielded
 * number.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameCommon {

// Utilities for lerping.  Use with something like:
// foreach (float x in LerpUtils.LerpOverTime(5).WithRate(LerpUtils.Wobble)) {
//   thing.transform.localScale = x;
//   yield return null;
// }
public static class LerpUtils {
  // I'd love to use a lambda for the Wobble algorithm, but it keeps making the
  // iOS builds fail with the Unity static compiler for some reason.  Can't seem
  // to just add a --no-mono-static (iosFlags).  Oh well.
  public static float SmoothStep(float v) {
    // Eases in and out with zero slope at both ends: 0->0, 0.5->0.5, 1->1.
    return (v*v * (3 - 2*v));
  }

  public static float QuadIn(float v) {
    return v * v;
  }
  public static float QuadOut(float v) {
    return 1 - (1 - v) * (1 - v);
  }
  public static float QuadInOut(float v) {
    // Runs the in curve over the first half and the out curve over the second, each scaled to half
    // height: 0.25 -> QuadIn(0.5)/2 = 0.125, and 0.75 -> 0.5 + QuadOut(0.5)/2 = 0.875.
    return v < 0.5 ? QuadIn(v*2)/2 : 0.5f + QuadOut((v - 0.5f)*2)/2;
  }
  public static float QuadOutIn(float v) {
    return v < 0.5 ? QuadOut(v*2)/2 : 0.5f + QuadIn((v - 0.5f)*2)/2;
  }

  public static float CubicIn(float v) {
    return v * v * v;
  }
  public static float CubicOut(float v) {
    return 1 - (1 - v) * (1 - v) * (1 - v);
  }
  public static float CubicInOut(float v) {
    return v < 0.5 ? CubicIn(v*2)/2 : 0.5f + CubicOut((v - 0.5f)*2)/2;
  }
  public static float CubicOutIn(float v) {
    return v < 0.5 ? CubicOut(v*2)/2 : 0.5f + CubicIn((v - 0.5f)*2)/2;
  }

  public static float Wobble(float v, float dampening = 1.0f) {
    // Two full cosine cycles over v in 0..1, starting at 0 and overshooting 1, with the swing
    // scaled by (0.005/dampening)^v: v=0.25 gives 1 + 0.005^0.25, about 1.27, and v=1 gives 1 -
    // 0.005 = 0.995. A larger dampening makes the swings die out faster.
    return Mathf.Cos(v * 2 * Mathf.PI * 2 + Mathf.PI) *
        Mathf.Pow(0.005f / dampening, v) + 1;
  }

  public static IEnumerable<float> LerpOverTime(float seconds) {
    return new TimeLerper(seconds);
  }

  // Keep lerping until all lerpers are done.  The goal here is to be able to
  // tie the times to queries in code.
  public static IEnumerable<float[]> UntilAllLerped(
      params IEnumerable<float>[] lerpers) {
    return new MultiLerper(lerpers);
  }

  private class MultiLerper : IEnumerable<float[]> {
    IEnumerable<float>[] lerpers;

    public MultiLerper(params IEnumerable<float>[] lerpers) {
      this.lerpers = lerpers;
    }

    public IEnumerator<float[]> GetEnumerator() {
      IEnumerator<float>[] lerps = new IEnumerator<float>[lerpers.Length];
      for (int i = 0; i < lerpers.Length; i++) lerps[i] = lerpers[i].GetEnumerator();
      return new MultiLerp(lerps);
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
      return GetEnumerator();
    }
  }

  private class MultiLerp : IEnumerator<float[]> {
    float[] current;
    IEnumerator<float>[] lerps;
    bool done;

    public MultiLerp(params IEnumerator<float>[] lerps) {
      this.lerps = lerps;
      current = new float[lerps.Length];
      done = false;
    }

    public float[] Current {
      get { return current; }
    }

    object System.Collections.IEnumerator.Current {
      get { return current; }
    }

    /// <summary>
    /// Never advances a sequence whose last value reached 1. On the step where every value becomes
    /// 1 it still returns true, so callers see an all-ones array once before it returns false.
    /// </summary>
    public bool MoveNext() {
      if (done) return false;
      for (int i = 0; i < lerps.Length; i++) {
        if (current[i] >= 1) continue;  // Done.
        bool lerpDone = !lerps[i].MoveNext();
        if (lerpDone) current[i] = 1;
      }
      UpdateCurrent();
      return true;
    }

    public void Reset() {
      for (int i = 0; i < lerps.Length; i++) lerps[i].Reset();
    }

    public void Dispose() {
      for (int i = 0; i < lerps.Length; i++) lerps[i].Dispose();
    }

    private void UpdateCurrent() {
      bool stillGoing = false;
      float[] old = current;
      // A fresh array on each step, so an array the caller kept from an earlier step is not
      // changed.
      float[] newCurrent = new float[lerps.Length];
      for (int i = 0; i < lerps.Length; i++) {
        newCurrent[i] = old[i] < 1 ? lerps[i].Current : 1f;
        if (newCurrent[i] < 1) stillGoing = true;
      }
      current = newCurrent;
      if (stillGoing == false) done = true;
    }
  }

  private class TimeLerper : IEnumerable<float> {
    float seconds;

    public TimeLerper(float seconds) {
      this.seconds = seconds;
    }

    public IEnumerator<float> GetEnumerator() {
      // Timing starts when enumeration begins, not when LerpOverTime is called.
      return new TimeLerp(Time.time, seconds);
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
      return GetEnumerator();
    }
  }

  private class TimeLerp : IEnumerator<float> {
    float current;
    float startTime;
    float seconds;

    public TimeLerp(float startTime, float seconds) {
      this.startTime = startTime;
      this.seconds = seconds;
      MoveNext();
    }

    public float Current {
      get { return current; }
    }

    object System.Collections.IEnumerator.Current {
      get { return current; }
    }

    public bool MoveNext() {
      if (current == 1) return false;
      // With seconds 2 and a start at time 10, time 11 gives 0.5, and time 12 or later clamps to
      // 1, which is yielded once before MoveNext returns false.
      current = Mathf.Clamp((Time.time - startTime) / seconds, 0, 1);
      return true;
    }

    public void Reset() {
      startTime = Time.time;
      current = 0;
    }

    public void Dispose() {}
  }
}

}  // namespace GameCommon
