/*
 * Runs a keyboard tutorial for the navigation level, step by step. Setup adds a WaitForKey
 * component, disables level input, takes the InstructionController on the same object and gives
 * the target a positive x scale. Steps 4 and 6 block screen taps, play a key demo and wait for the
 * level's right or left desktop key before letting the controller continue; steps 5 and 7 stop
 * that demo and re-allow taps. Later steps swap the flanker rows between trial types, show error
 * messages and finally start CycleArrows, which runs until CleanUp stops all coroutines, hides
 * everything and re-enables level input.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using GameCommon;

public class SCNavigationDesktopInstructionActions : InstructionActions {

  public GameObject topFlankers;
  public GameObject midFlankers;
  public GameObject bottomFlankers;
  public GameObject target;
  public GameObject buttonGlows;
  public GameObject targetGlow;
  public NavigationLevelController lvlController;
  public KeyboardKey leftKey;
  public KeyboardKey rightKey;
  public GameObject errorOverlay;

  KeyCode keyPressed;
  bool cont;

  InstructionController instructionController;
  WaitForKey waitForKey;

  public override void Setup() {
    waitForKey = gameObject.AddComponent<WaitForKey>();
    lvlController.DisableInput();
    instructionController = gameObject.GetComponent<InstructionController>();
    // Positive x scale is the orientation steps 7 to 12 use alongside Direction.Right flankers.
    SetDirection(target, 1);
  }

  public override void DoInstruction(int x, InstructionBox instructionBox) {
    switch (x) {
      case 2: {
        target.SetActive(true);
        break;
      }
      case 3: {
        SetDirection(target, 1);
        buttonGlows.SetActive(false);
        targetGlow.SetActive(true);
        break;
      }
      case 4: {
        SetDirection(target, 1);

        instructionController.AllowScreenTap = false;
        // The demo coroutine runs on this component, so StopAllCoroutines in CleanUp also ends it
        // if step 5 never runs.
        StartCoroutine(rightKey.StartDemo(.4f));
        // Only the configured desktop right key ends this wait; the callback then lets the
        // tutorial advance.
        StartCoroutine(waitForKey.WaitForKeyCodePress(lvlController.desktopRightKey, () => instructionController.ContinueInstructions = true));

        break;
      }
      case 5: {
        SetDirection(target, -1);

        rightKey.StopDemo();
        instructionController.AllowScreenTap = true;

        break;
      }
      case 6: {
        SetDirection(target, -1);

        instructionController.AllowScreenTap = false;
        StartCoroutine(leftKey.StartDemo(.4f));
        StartCoroutine(waitForKey.WaitForKeyCodePress(lvlController.desktopLeftKey, () => instructionController.ContinueInstructions = true));

        break;
      }
      case 7: {
        SetDirection(target, 1);

        leftKey.StopDemo();
        instructionController.AllowScreenTap = true;
        buttonGlows.SetActive(false);
        targetGlow.SetActive(false);

        // All three flanker rows get the same trial type and direction, set up before they are
        // shown.
        lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.Congruent, midFlankers, NavigationLevelTrial.Direction.Right);
        lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.Congruent, topFlankers, NavigationLevelTrial.Direction.Right);
        lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.Congruent, bottomFlankers, NavigationLevelTrial.Direction.Right);
        midFlankers.SetActive(true);
        topFlankers.SetActive(true);
        bottomFlankers.SetActive(true);        

        break;
      }
      case 8: {
        lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.Incongruent, midFlankers, NavigationLevelTrial.Direction.Right);
        lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.Incongruent, topFlankers, NavigationLevelTrial.Direction.Right);
        lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.Incongruent, bottomFlankers, NavigationLevelTrial.Direction.Right);

        break;
      }
      case 9: {
        // emphasisColour comes from InstructionActions and is handed to FormatText for this step's
        // text.
        instructionBox.FormatText(emphasisColour);
        targetGlow.SetActive(true);

        lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.Incongruent, midFlankers, NavigationLevelTrial.Direction.Right);
        lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.Incongruent, topFlankers, NavigationLevelTrial.Direction.Right);
        lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.Incongruent, bottomFlankers, NavigationLevelTrial.Direction.Right);
        break;
      }

      case 10: {
        SetDirection(target, 1);

        targetGlow.SetActive(false);
        lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.Neutral, midFlankers, NavigationLevelTrial.Direction.Right);
        lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.Neutral, topFlankers, NavigationLevelTrial.Direction.Right);
        lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.Neutral, bottomFlankers, NavigationLevelTrial.Direction.Right);
        break;
      }
      case 11: {
        SetDirection(target, 1);

        targetGlow.SetActive(true);
        break;
      }

      case 12: {
        instructionBox.FormatText(emphasisColour);
        targetGlow.SetActive(false);
        lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.GoNoGo, midFlankers, NavigationLevelTrial.Direction.Right);
        lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.GoNoGo, topFlankers, NavigationLevelTrial.Direction.Right);
        lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.GoNoGo, bottomFlankers, NavigationLevelTrial.Direction.Right);
        break;
      }
      case 13: {
        midFlankers.SetActive(false);
        bottomFlankers.SetActive(false);
        topFlankers.SetActive(false);
        break;
      }

      case 14: {
        midFlankers.SetActive(false);
        topFlankers.SetActive(false);
        bottomFlankers.SetActive(false);
        target.SetActive(false);
        // Passing true lets GetComponentInChildren find the text while the overlay is still
        // inactive; step 15 can use the default search only because the overlay is active by then.
        errorOverlay.GetComponentInChildren<TextWrapper>(true).text = I18n._("msg", "Too Early", false);
        errorOverlay.SetActive(true);
        break;
      }

      case 15: {
        errorOverlay.GetComponentInChildren<TextWrapper>().text = I18n._("msg", "Too Slow", false);
        break;
      }

      case 16: {
        errorOverlay.SetActive(false);
        StartCoroutine(CycleArrows());
        break;
      }
    }
  }
  public override void CleanUp() {
    SetDirection(target, 1);

    // Ends key waits, key demos and CycleArrows started on this component before the scene is
    // reset.
    StopAllCoroutines();
    errorOverlay.SetActive(false);
    leftKey.StopDemo();
    rightKey.StopDemo();

    instructionController.AllowScreenTap = true;

    midFlankers.SetActive(false);
    topFlankers.SetActive(false);
    bottomFlankers.SetActive(false);
    target.SetActive(false);

    lvlController.EnableInput();
  }

  /// <summary>
  /// Keeps the size of the x scale and sets only its sign: any dirUnit under 1, such as 0 or 0.5,
  /// gives -1. Example: scale x -2 with dirUnit 1 becomes 2.
  /// </summary>
  void SetDirection(GameObject obj, float dirUnit) {
    dirUnit = dirUnit < 1f ? -1f : 1f;
    Vector3 scale = obj.transform.localScale;
    obj.transform.localScale = new Vector3(Mathf.Abs(scale.x) * dirUnit, scale.y, scale.z);
  }

  IEnumerator CycleArrows() {
    // Random.Range with int arguments excludes the maximum, so each flag is 0 or 1.
    int flip_direction = Random.Range(0, 2);
    int flip_distractor_direction = Random.Range(0, 2);
    while (true) {
      if (flip_direction == 1) {
        // Flips relative to the current scale, so a 1 reverses the previous cycle's facing; y and
        // z are also forced to 1.
        target.transform.localScale = new Vector3(target.transform.localScale.x * -1, 1, 1);
      }

      // The flag is cast directly to Direction, picking the value numbered 0 or 1 for all three
      // rows.
      lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.Congruent, midFlankers, (NavigationLevelTrial.Direction)flip_distractor_direction);
      lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.Congruent, topFlankers, (NavigationLevelTrial.Direction)flip_distractor_direction);
      lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.Congruent, bottomFlankers, (NavigationLevelTrial.Direction)flip_distractor_direction);
      midFlankers.SetActive(true);
      topFlankers.SetActive(true);
      bottomFlankers.SetActive(true);
      target.SetActive(true);

      // Arrows show for 0.7 s, then the screen is blank for 0.4 s, a 1.1 s cycle.
      yield return new WaitForSeconds(.7f);

      target.SetActive(false);
      midFlankers.SetActive(false);
      topFlankers.SetActive(false);
      bottomFlankers.SetActive(false);

      yield return new WaitForSeconds(.4f);
      flip_direction = Random.Range(0, 2);
      flip_distractor_direction = Random.Range(0, 2);
    }
  }
}
