/*
 * Runs the touch-screen version of the navigation tutorial, using on-screen left and right Buttons
 * instead of keys. Setup takes the InstructionController from the same object, disables level
 * input and gives the target a positive x scale. Steps 3 and 8 light the button and target glows
 * and start a wait on the right or left button; WaitForButtonPress turns level input on only for
 * that wait, listens for one click, then restores taps, lets the controller continue and disables
 * input again. The remaining steps change flanker trial types, show timing errors and start
 * CycleArrows, which runs until CleanUp.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using GameCommon;

public class SCNavigationInstructionActions : InstructionActions {

  public GameObject topFlankers;
  public GameObject midFlankers;
  public GameObject bottomFlankers;
  public GameObject target;
  public GameObject buttonGlows;
  public GameObject targetGlow;
  public NavigationLevelController lvlController;
  public GameObject errorOverlay;
  public Button rightButton;
  public Button leftButton;

  /// <summary>
  /// Public, but Setup replaces it with the InstructionController on this GameObject.
  /// </summary>
  public InstructionController instructionController;

  public override void Setup() {
    instructionController = GetComponent<InstructionController>();
    lvlController.DisableInput();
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

        StartCoroutine(WaitForRightButtonPress());

        buttonGlows.SetActive(true);
        targetGlow.SetActive(true);
        break;
      }

      case 4: {
        SetDirection(target, 1);

        // Keeps level input off while the flanker steps are explained.
        lvlController.DisableInput();

        buttonGlows.SetActive(false);
        targetGlow.SetActive(false);

        lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.Congruent, midFlankers, NavigationLevelTrial.Direction.Right);
        lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.Congruent, topFlankers, NavigationLevelTrial.Direction.Right);
        lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.Congruent, bottomFlankers, NavigationLevelTrial.Direction.Right);
        midFlankers.SetActive(true);
        topFlankers.SetActive(true);
        bottomFlankers.SetActive(true);
        break;
      }
      case 5: {
        SetDirection(target, 1);

        lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.Incongruent, midFlankers, NavigationLevelTrial.Direction.Right);
        lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.Incongruent, topFlankers, NavigationLevelTrial.Direction.Right);
        lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.Incongruent, bottomFlankers, NavigationLevelTrial.Direction.Right);
        
        break;
      }

      case 6: {
        instructionBox.FormatText(emphasisColour);
        midFlankers.SetActive(false);
        topFlankers.SetActive(false);
        bottomFlankers.SetActive(false);
        break;
      }

      case 7: {
        lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.Neutral, midFlankers, NavigationLevelTrial.Direction.Right);
        lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.Neutral, topFlankers, NavigationLevelTrial.Direction.Right);
        lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.Neutral, bottomFlankers, NavigationLevelTrial.Direction.Right);
        // Sets the scale outright to (-1, 1, 1), unlike SetDirection, which keeps the size of x
        // and leaves y and z alone.
        target.transform.localScale = new Vector3(-1, 1, 1);

        break;
      }

      case 8: {
        SetDirection(target, -1);

        StartCoroutine(WaitForLeftButtonPress());

        buttonGlows.SetActive(true);
        targetGlow.SetActive(true);

        break;
      }
      case 9: {
        instructionBox.FormatText(emphasisColour);

        buttonGlows.SetActive(false);
        targetGlow.SetActive(false);

        // Go/no-go flankers point left here, matching the target turned left in step 8.
        lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.GoNoGo, midFlankers, NavigationLevelTrial.Direction.Left);
        lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.GoNoGo, topFlankers, NavigationLevelTrial.Direction.Left);
        lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.GoNoGo, bottomFlankers, NavigationLevelTrial.Direction.Left);

        midFlankers.SetActive(true);
        topFlankers.SetActive(true);
        bottomFlankers.SetActive(true);

        break;
      }
      case 10: {
        topFlankers.SetActive(false);
        bottomFlankers.SetActive(false);
        midFlankers.SetActive(false);
        break;
      }
      case 11: {
        midFlankers.SetActive(false);
        topFlankers.SetActive(false);
        bottomFlankers.SetActive(false);
        target.SetActive(false);
        // The true flag finds the text on the still inactive overlay; step 12 relies on the
        // overlay already being active.
        errorOverlay.GetComponentInChildren<TextWrapper>(true).text = I18n._("msg", "Too Early", false);
        errorOverlay.SetActive(true);
        break;
      }

      case 12: {
        errorOverlay.GetComponentInChildren<TextWrapper>().text = I18n._("msg", "Too Slow", false);
        break;
      }

      case 13: {
        errorOverlay.SetActive(false);
        StartCoroutine(CycleArrows());
        break;
      }
    }
  }
  public override void CleanUp() {
    // Stops any button wait and CycleArrows before hiding the scene and giving the target a
    // positive x scale again.
    StopAllCoroutines();
    instructionController.AllowScreenTap = true;
    errorOverlay.SetActive(false);
    midFlankers.SetActive(false);
    topFlankers.SetActive(false);
    bottomFlankers.SetActive(false);
    SetDirection(target, 1);
    target.SetActive(false);
  }

  /// <summary>
  /// Same sign rule as the desktop version: dirUnit under 1 gives -1, otherwise 1, keeping the
  /// magnitude of x.
  /// </summary>
  void SetDirection(GameObject obj, float dirUnit) {
    dirUnit = dirUnit < 1f ? -1f : 1f;
    Vector3 scale = obj.transform.localScale;
    obj.transform.localScale = new Vector3(Mathf.Abs(scale.x) * dirUnit, scale.y, scale.z);
  }

  /// <summary>
  /// Polls once per fixed update for a click on the given button.
  /// </summary>
  IEnumerator WaitForButtonPress(Button button) {
    lvlController.EnableInput();

    instructionController.AllowScreenTap = false;

    bool hasPressed = false;
    // Kept in a local so the same delegate instance can be removed after the click.
    UnityEngine.Events.UnityAction pressedDelegate = () => hasPressed = true;
    button.onClick.AddListener(pressedDelegate);

    while (!hasPressed) {
      yield return new WaitForFixedUpdate();
    }

    button.onClick.RemoveListener(pressedDelegate);

    instructionController.AllowScreenTap = true;
    instructionController.ContinueInstructions = true;

    lvlController.DisableInput();
  }

  IEnumerator WaitForRightButtonPress() {
    // Yielding the inner enumerator makes Unity run it as a nested coroutine and wait for it to
    // finish.
    yield return WaitForButtonPress(rightButton);
  }

  IEnumerator WaitForLeftButtonPress() {
    yield return WaitForButtonPress(leftButton);
  }

  IEnumerator CycleArrows() {
    // Each flag is 0 or 1; the target flag reverses the current facing, the distractor flag is
    // cast to a Direction for all rows.
    int flipTargetDirection = Random.Range(0, 2);
    int flipDistractorDirection = Random.Range(0, 2);
    while (true) {
      if (flipTargetDirection == 1) {
        target.transform.localScale = new Vector3(target.transform.localScale.x * -1, 1, 1);
      }

      lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.Congruent, midFlankers, (NavigationLevelTrial.Direction)flipDistractorDirection);
      lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.Congruent, topFlankers, (NavigationLevelTrial.Direction)flipDistractorDirection);
      lvlController.SetUpFlankers(NavigationLevelTrial.TrialTypes.Congruent, bottomFlankers, (NavigationLevelTrial.Direction)flipDistractorDirection);
      midFlankers.SetActive(true);
      topFlankers.SetActive(true);
      bottomFlankers.SetActive(true);
      target.SetActive(true);

      // 0.7 s shown, 0.4 s blank, then new random flags.
      yield return new WaitForSeconds(.7f);

      target.SetActive(false);
      midFlankers.SetActive(false);
      topFlankers.SetActive(false);
      bottomFlankers.SetActive(false);

      yield return new WaitForSeconds(.4f);
      flipTargetDirection = Random.Range(0, 2);
      flipDistractorDirection = Random.Range(0, 2);
    }
  }
}
