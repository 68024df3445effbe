using GameCommon;
using UnityEngine;

// Shows one instruction page; the page's actions fill its placeholders ({0}, {1}...) with FormatText.
public class InstructionBox : MonoBehaviour
{
    public TextWrapper text;

    private string page;

    public void Show(string page)
    {
        this.page = page;
        text.text = page;
    }

    public void FormatText(params object[] args)
    {
        text.text = I18n.FormatString(page, args);
    }

    public void FormatText(bool ignoreRTL, params object[] args)
    {
        text.text = I18n.FormatString(page, ignoreRTL, args);
    }
}
