/*
 * Walks through the team tablet tutorial by changing the alpha of four outcome boxes so that at
 * most one is at full opacity while its text is shown. Step 3 fades all four to the level
 * controller's uiFadeAmount and disables its input. Steps 5, 7, 10 and 12 each raise one box to 1;
 * steps 7, 9, 10, 12 and 14 lower the box raised before. Steps 17 and 18 set the throb of the
 * opponent's thought-bubble text and then undo it. CleanUp restores every box to full opacity and
 * plays the help button's Disabled state.
 */
using UnityEngine;
using UnityEngine.UI;
using GameCommon;

public class SCTeamTabletDesktopInstructionActions : InstructionActions {
  public TeamTabletLevelController levelController;
  public Animator helpButton;
  public CanvasGroup playerLowOppLowBox;
  public CanvasGroup playerLowOppHighBox;
  public CanvasGroup playerHighOppLowBox;
  public CanvasGroup playerHighOppHighBox;
  public TextWrapper opponentThoughtBubbleText;
  public UIButton confirmButton;

  /// <summary>
  /// Text placed in the opponent's thought bubble at step 17; step 18 clears it.
  /// </summary>
  public string thoughtBubbleDecisionMadeText = "Decision made";
  
  public override void Setup () {
    // Nothing needs to be setup for the instructions.
  }
  
  public override void DoInstruction (int x, InstructionBox instructionBox) {
    switch (x) {
      case 1:
        instructionBox.FormatText (companyName, emphasisColour);
        break;
      case 3:
        instructionBox.FormatText (emphasisColour);
        // All four boxes drop to the controller's fade level, so the steps that follow can
        // highlight one box at a time by setting its alpha to 1.
        playerLowOppLowBox.alpha = levelController.uiFadeAmount;
        playerLowOppHighBox.alpha = levelController.uiFadeAmount;
        playerHighOppLowBox.alpha = levelController.uiFadeAmount;
        playerHighOppHighBox.alpha = levelController.uiFadeAmount;
        // Input is disabled from this step onward.
        levelController.DisableInput ();
        break;
      case 4:
        instructionBox.FormatText (emphasisColour);
        break;
      case 5:
        instructionBox.FormatText (emphasisColour);
        // Sets all four boxes explicitly rather than relying on step 3, so this step looks the
        // same even if step 3 did not run.
        playerLowOppLowBox.alpha = levelController.uiFadeAmount;
        playerLowOppHighBox.alpha = levelController.uiFadeAmount;
        playerHighOppLowBox.alpha = levelController.uiFadeAmount;
        playerHighOppHighBox.alpha = 1;
        break;
      case 6:
        instructionBox.FormatText (emphasisColour);
        break;
      case 7:
        instructionBox.FormatText (emphasisColour);
        playerHighOppHighBox.alpha = levelController.uiFadeAmount;
        playerHighOppLowBox.alpha = 1;
        break;
      case 8:
        instructionBox.FormatText (emphasisColour);
        break;
      case 9:
        instructionBox.FormatText (emphasisColour);
        // Leaves every box faded, with none highlighted at this step.
        playerHighOppLowBox.alpha = levelController.uiFadeAmount;
        break;
      case 10:
        instructionBox.FormatText (emphasisColour);
        playerHighOppLowBox.alpha = levelController.uiFadeAmount;
        playerLowOppHighBox.alpha = 1;
        break;
      case 11:
        instructionBox.FormatText (emphasisColour);
        break;
      case 12:
        instructionBox.FormatText (emphasisColour);
        playerLowOppHighBox.alpha = levelController.uiFadeAmount;
        playerLowOppLowBox.alpha = 1;
        break;
      case 13:
        instructionBox.FormatText (emphasisColour);
        break;
      case 14:
        playerLowOppLowBox.alpha = levelController.uiFadeAmount;
        break;
      case 15:
        break;
      case 16:
        instructionBox.FormatText ("Galvofen");
        break;
      case 17:
        // A minAlpha of 0.3 and a frequency of 1.5 are set on the text's UIAlphaThrob along with
        // the decision message; step 18 puts both back to 1 and clears the text.
        opponentThoughtBubbleText.GetComponent<UIAlphaThrob> ().minAlpha = 0.3f;
        opponentThoughtBubbleText.GetComponent<UIAlphaThrob> ().frequency = 1.5f;
        opponentThoughtBubbleText.text = thoughtBubbleDecisionMadeText;
        break;
      case 18:
        opponentThoughtBubbleText.GetComponent<UIAlphaThrob> ().minAlpha = 1f;
        opponentThoughtBubbleText.GetComponent<UIAlphaThrob> ().frequency = 1f;
        opponentThoughtBubbleText.text = "";
        helpButton.Play ("Normal");
        break;
    }
  }
  
  public override void CleanUp () {
    // Needed because the steps can leave any of the boxes at uiFadeAmount when the tutorial ends.
    playerLowOppLowBox.alpha = 1;
    playerLowOppHighBox.alpha = 1f;
    playerHighOppLowBox.alpha = 1f;
    playerHighOppHighBox.alpha = 1f;
    // Resets the confirm button to its released look in case the tutorial ended while it was drawn
    // pressed.
    confirmButton.ShowPressUp ();
    helpButton.Play ("Disabled");
  }
}
