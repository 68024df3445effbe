using GameCommon;

// The answer explanation of a Research practice question: highlights the quotes of its passage that give the answer,
// and takes the highlights away when it ends.
public abstract class SCResearchBasePracticeActions : InstructionActions {
  public PaginatedPassage passage;

  private string passageContent;

  public override void Setup () {
    passageContent = passage.passageContent;
  }

  public override void CleanUp () {
    passage.passageContent = passageContent;
  }

  protected void HighlightQuotes (string quote) {
    if (!string.IsNullOrEmpty (quote)) {
      passage.HighlightText (quote, ColourUtils.HexToColour (emphasisColour));
    }
  }
}
