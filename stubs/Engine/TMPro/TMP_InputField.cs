// Stand-in for TextMeshPro's TMP_InputField (headless: the launcher's "type" sets text; see README).
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_InputField : Selectable
	{
		public class OnChangeEvent : UnityEvent<string> { }

		string m_Text = string.Empty;

		public OnChangeEvent onValueChanged = new OnChangeEvent();

		public string text
		{
			get => m_Text;
			set
			{
				value ??= string.Empty;
				if (value == m_Text)
					return;
				m_Text = value;
				Headless.ShowText(this, value);
				onValueChanged.Invoke(value);
			}
		}

		// There is no keyboard focus headless.
		public void ActivateInputField() { }
	}
}
