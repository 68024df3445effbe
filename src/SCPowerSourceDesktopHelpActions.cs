/*
 * Help steps 2 and 3 only format the instruction text with the emphasis colour; Setup, CleanUp and
 * every other step do nothing.
 */
using UnityEngine;
using GameCommon;

public class SCPowerSourceDesktopHelpActions : InstructionActions {

  public override void Setup() {
  }

  public override void DoInstruction(int x, InstructionBox instructionBox) {
    switch (x) {
      case 2:
      case 3: {
        instructionBox.FormatText(emphasisColour);
        break;
      }
    }
  }

  public override void CleanUp() {
  }

}
