using GameCommon;

// The look of a sticky note among the answers: highlighted while it is the selected answer.
public class StickyNotesAnswerButton : UIHighlightable
{
    public void SetHighlighted()
    {
        highlighted = true;
    }

    public void SetNormal()
    {
        highlighted = false;
    }
}
