/*
 * Animates a coloured arc spinning around a dial of ten digits and decides whether it overlaps a
 * fixed target arc. StartSpin maps 0..1 speed and size values to turns per second and arc degrees,
 * and places the target at the chosen digit. FixedUpdate then moves the arc along an easing
 * pattern and fires onOverTarget on each entry into the target. StopSpin freezes the arc and
 * reports whether it overlaps, switching the rim sprites on a miss.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using GameCommon;

public class CodeRing : MonoBehaviour {
  //Min and max speeds, in whole rotations per second (50-185)rpm
  public float minCyclesPerSec = 50.0f / 60.0f;
  public float maxCyclesPerSec = 185.0f / 60.0f;
  //Min and max segment sizes, in degrees
  public float minSegmentDegrees = 5.0f;
  public float maxSegmentDegrees = 90.0f;
  public float targetDegrees = 5.0f;

  public Image movingSegment;
  public Image targetSegment;
  public Image outerImage;
  public Image innerImage;

  public TextWrapper[] digitLabels;
  public Color digitNormalColour;
  public Color digitHighlightColour;

  public Sprite outerNormalSprite;
  public Sprite outerWrongSprite;
  public Sprite innerNormalSprite;
  public Sprite innerWrongSprite;

  public UnityEvent onOverTarget;

  public enum Direction { CLOCKWISE, ANTICLOCKWISE }
  public enum Pattern { RADAR, ANGRY_TICK, TWO_MID_SETTLE, TARGET_SETTLE, OPPOSITE_SETTLE, TWO_MID_SWING, ALT_TARGET_SETTLE };

  /// <summary>
  /// Each function maps the cycle fraction t to a fraction of a turn, and a value of 0.5 puts the
  /// arc on the target. TARGET_SETTLE has slope 1+cos(2πx), zero at x=0.5, so it slows to rest on
  /// the target. OPPOSITE_SETTLE rests at x=0, opposite the target. TWO_MID_SETTLE rests at 0.25
  /// and 0.75, a quarter turn either side. TWO_MID_SWING swings between 0.25 and 0.75.
  /// ALT_TARGET_SETTLE makes two turns per cycle and also rests on the target at x=0.5. ANGRY_TICK
  /// snaps to sixths of a turn with a square-wave jitter.
  /// </summary>
  private Dictionary<Pattern, Func<float, float>> patterns = new Dictionary<Pattern, Func<float, float>>
  {
        { Pattern.RADAR,                x => x },
        { Pattern.ANGRY_TICK,           x => (Mathf.Round((x - 0.25f) * 6.0f) / 6.0f + 0.25f + 1.0f / 12.0f * SquareWave((2.0f * Mathf.PI * 5.0f) * (x % (1.0f / 6.0f) + 0.25f), 10)) % 1 },
        { Pattern.TWO_MID_SETTLE,       x => x + Mathf.Sin(2.0f * 2.0f * Mathf.PI * x) / (2.0f * 2.0f * Mathf.PI) },
        { Pattern.TARGET_SETTLE,        x => x + Mathf.Sin(1.0f * 2.0f * Mathf.PI * x) / (1.0f * 2.0f * Mathf.PI) },
        { Pattern.OPPOSITE_SETTLE,      x => x + Mathf.Sin(1.0f * 2.0f * Mathf.PI * x + Mathf.PI) / (1.0f * 2.0f * Mathf.PI) },
        { Pattern.TWO_MID_SWING,        x => Mathf.Cos(1.0f * 2.0f * Mathf.PI * x) / (2.0f * 2.0f) + 0.5f },
        { Pattern.ALT_TARGET_SETTLE,    x => (2 * x + Mathf.Sin(2 * Mathf.PI * x) / Mathf.PI - 1.0f / 2) % 1 },
  };

  private bool spinning;
  private float cyclesPerSec;
  private Pattern pattern;
  private Direction direction;
  private float segDegrees;
  private float startTime;
  private float angle;
  private float targetAngle;
  private bool wasOverTarget;

  public bool isSpinning { get { return spinning; } }

  public void Start() {
    outerImage.sprite = outerNormalSprite;
    innerImage.sprite = innerNormalSprite;
  }

  public void FixedUpdate() {
    if (spinning) {
      // t is the fraction of the current cycle, in 0..1. Anticlockwise runs the same pattern
      // backwards.
      float t = ((Time.time - startTime) * cyclesPerSec) % 1;
      if (direction == Direction.ANTICLOCKWISE) {
        t = 1.0f - t;
      }
      // With RADAR at t=0 the arc is 180° from the target, and it reaches the target at t=0.5.
      angle = targetAngle + 180 - patterns[pattern](t) * 360;
      RectTransform trans = movingSegment.gameObject.GetComponent<RectTransform>();
      trans.rotation = Quaternion.AngleAxis(angle + segDegrees / 2, Vector3.forward);
      bool overTarget = isOverTarget();
      // Fires only on the transition into overlap, not on every frame spent over the target.
      if (overTarget != wasOverTarget) {
        if (overTarget) {
          onOverTarget.Invoke();
        }
        wasOverTarget = overTarget;
      }
    }
  }

  public void StartSpin(float speed, float segmentSize, Pattern pattern = Pattern.RADAR, Direction direction = Direction.CLOCKWISE, int targetDigit = 0) {
    outerImage.sprite = outerNormalSprite;
    innerImage.sprite = innerNormalSprite;

    // The dial has ten digits at 36° each: digit 0 sits at 90° and digit 3 at -18°.
    targetAngle = (90.0f - targetDigit * 36.0f);
    RectTransform trans = targetSegment.gameObject.GetComponent<RectTransform>();
    // Both arcs are rotated by their angle plus half their width. This matches isOverTarget, which
    // treats angle and targetAngle as arc centres.
    trans.rotation = Quaternion.AngleAxis(targetAngle + targetDegrees / 2, Vector3.forward);
    targetSegment.fillAmount = targetDegrees / 360.0f;

    // For example, speed 0.5 gives 0.833 + (3.083 - 0.833) * 0.5 ≈ 1.96 turns per second. Size 0.5
    // gives 5 + 85 * 0.5 = 47.5°.
    cyclesPerSec = minCyclesPerSec + (maxCyclesPerSec - minCyclesPerSec) * speed;
    segDegrees = minSegmentDegrees + (maxSegmentDegrees - minSegmentDegrees) * segmentSize;
    this.pattern = pattern;
    this.direction = direction;

    movingSegment.fillAmount = segDegrees / 360;

    startTime = Time.time;

    for (int i = 0; i < digitLabels.Length; i++) {
      digitLabels[i].color = (i == targetDigit ? digitHighlightColour : digitNormalColour);
    }

    // Clearing this lets the first entry into the target raise onOverTarget again for the new
    // spin.
    wasOverTarget = false;
    spinning = true;
  }

  public bool StopSpin() {
    spinning = false;
    // Uses the angle from the last FixedUpdate, since angle is only recomputed there.
    bool hit = isOverTarget();

    outerImage.sprite = hit ? outerNormalSprite : outerWrongSprite;
    innerImage.sprite = hit ? innerNormalSprite : innerWrongSprite;

    return hit;
  }

  public bool isOverTarget() {
    // Two arcs centred on these angles overlap when their centres are no further apart than the
    // sum of their half-widths. DeltaAngle handles the wrap at 360°.
    return Mathf.Abs(Mathf.DeltaAngle(angle, targetAngle)) <= (segDegrees / 2) + (targetDegrees / 2);
  }

  private static float SquareWave(float x, int numHarmonics) {
    //Fourier expansion of a square wave
    float sum = 0.0f;
    for (int i = 0; i < numHarmonics; i++) {
      float n = 1 + i * 2;
      sum += Mathf.Sin(n * x) / n;
    }

    // The sum of odd harmonics sin(nx)/n, scaled by 4/π, approximates a square wave of amplitude
    // ±1.
    return 1.2732395f * sum;
  }
}
