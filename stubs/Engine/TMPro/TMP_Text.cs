// Stand-in for TextMeshPro's TMP_Text (headless: a change of text is printed; see README).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : Graphic
	{
		string m_text = string.Empty;
		TMP_TextInfo m_textInfo;

		public float fontSize = 36f;
		public bool isRightToLeftText;

		public virtual string text
		{
			get => m_text;
			set
			{
				if (value == m_text)
					return;
				m_text = value;
				m_textInfo = null;
				Headless.ShowText(this, value);
			}
		}

		// Headless metrics: a character (rich-text tags aside) is half the font size wide and a line the font size high;
		// each line of the text wraps at the width of its rectangle.
		public float preferredHeight
		{
			get
			{
				int perLine = Mathf.Max(1, (int)(rectTransform.rect.width / (fontSize / 2f))), lines = 0;
				foreach (string line in GetParsedText().Split('\n'))
					lines += Mathf.Max(1, Mathf.CeilToInt(line.Length / (float)perLine));
				return lines * fontSize;
			}
		}

		public TMP_TextInfo textInfo => m_textInfo ??= new TMP_TextInfo(GetParsedText().Length);

		// The text as shown: rich-text tags left out.
		public string GetParsedText() => System.Text.RegularExpressions.Regex.Replace(m_text, "<[^>]*>", "");

		// Nothing is drawn, so there is no mesh to upload the changed vertex data to.
		public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }
	}
}
