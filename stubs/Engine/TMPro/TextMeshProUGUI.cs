// Stand-in for TextMeshPro's TextMeshProUGUI (see README).
namespace TMPro
{
	public class TextMeshProUGUI : TMP_Text { }
}
