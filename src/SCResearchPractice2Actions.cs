/*
 * Tutorial steps for the second research practice: step 1 formats the instruction text, step 2
 * highlights one quote on page 0, and step 3 turns to page 1 to highlight two more.
 */
using GameCommon;
using GameCommon.Aptitude;

public class SCResearchPractice2Actions : SCResearchBasePracticeActions {
  public string PassageHighlight1;
  public string PassageHighlight2;
  public string PassageHighlight3;
  
  public override void DoInstruction (int x, InstructionBox instructionBox) {
    switch (x) {
      case 1:
        instructionBox.FormatText (emphasisColour);
        break;
      case 2:
        passage.ChangePage (0);
        HighlightQuotes (PassageHighlight1);
        break;
      case 3:
        passage.ChangePage (1);
        HighlightQuotes (PassageHighlight2);
        HighlightQuotes (PassageHighlight3);
        break;
    }
  }
}
