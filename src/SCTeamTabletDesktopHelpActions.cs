using UnityEngine;
using UnityEngine.UI;
using GameCommon;

public class SCTeamTabletDesktopHelpActions : InstructionActions {
  public override void Setup () {
    // Nothing needs to be setup for the help demonstration.
  }
  
  /// <summary>
  /// Steps 1 to 6 share the same emphasis formatting, and step 9 fills in companyNameShort. Steps 7
  /// and 8 change nothing.
  /// </summary>
  public override void DoInstruction (int x, InstructionBox instructionBox) {
    switch (x) {
      case 1:
      case 2:
      case 3:
      case 4:
      case 5:
      case 6:
        instructionBox.FormatText (emphasisColour);
        break;
      case 9:
        instructionBox.FormatText (companyNameShort);
        break;
    }
  }
  
  public override void CleanUp () {
    // Nothing needs to be cleaned up after the help demonstration.
  }
}
