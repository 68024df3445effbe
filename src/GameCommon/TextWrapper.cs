using TMPro;

namespace GameCommon
{
    // The game's text label: a TextMeshPro UI text, so it is also the Graphic that FadeUtils fades.
    public class TextWrapper : TextMeshProUGUI
    {
    }
}
