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

		public TMP_TextInfo textInfo => m_textInfo ??= new TMP_TextInfo(m_text.Length);

		// Nothing is drawn, so there is no mesh to upload the changed vertex data to.
		public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }
	}
}
