/*
 * Steps the help walkthrough through the data-entry keypad by enabling and disabling its buttons.
 * Some steps enable only one button; others swap the keypad for a confirmation panel and back.
 * Setup locks every key, and CleanUp restores which panel is visible.
 */
using UnityEngine;
using UnityEngine.UI;
using GameCommon;

public class CoreDataHelpInstructionActions : InstructionActions {
  public GameObject keypad;
  public GameObject confirmation;

  public Button keypadEnter;
  public Button keypadDelete;
  public Button keypadMinus;

  public override void Setup() {
    SetKeypadEnabled(false);
  }

  public override void DoInstruction(int x, InstructionBox instructionBox) {
    switch (x) {
      // Step numbers not listed here leave the keypad unchanged.
      case 3:
        SetKeypadEnabled(true);
        break;
      case 4:
        // Steps 4 to 6 first lock all keys, so only the one button being explained can be pressed.
        SetKeypadEnabled(false);
        keypadMinus.interactable = true;
        break;
      case 5:
        SetKeypadEnabled(false);
        keypadDelete.interactable = true;
        break;
      case 6:
        SetKeypadEnabled(false);
        keypadEnter.interactable = true;
        break;
      case 7:
        keypad.SetActive(false);
        confirmation.SetActive(true);
        // The alpha is set explicitly so the confirmation panel shows fully opaque.
        confirmation.GetComponent<CanvasGroup>().alpha = 1.0f;
        break;
      case 9:
        confirmation.SetActive(false);
        keypad.SetActive(true);
        SetKeypadEnabled(false);
        break;
    }
  }

  public override void CleanUp() {
    confirmation.SetActive(false);
    // Only visibility is restored here; button interactivity keeps whatever the last step set.
    keypad.SetActive(true);
  }

  private void SetKeypadEnabled(bool enabled) {
    foreach (Button b in keypad.GetComponentsInChildren<Button>()) {
      b.interactable = enabled;
    }
  }
}
