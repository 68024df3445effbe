/*
 * Shows one number slot of a sequence, made of a text, an underline and a highlight image. Setting
 * highlighted swaps the text and underline between their normal and highlight colours and shows or
 * hides the highlight object. The level and the tutorial use it to mark the missing value.
 */
using GameCommon;
using UnityEngine;
using UnityEngine.UI;

public class NumberSequenceDisplay : MonoBehaviour
{
	public TextWrapper text;
	public Image underline;
	public Image highlight;
	public Color textNormalColor;
	public Color underlineNormalColor;
	public Color textHighlightColor;
	public Color underlineHighlightColor;

	private bool _highlighted;

	public bool highlighted
	{
		get
		{
			return _highlighted;
		}
		set
		{
			SetHighlighted(value);
		}
	}

	private void SetHighlighted(bool val)
	{
		if (val)
		{
			text.color = textHighlightColor;
			underline.color = underlineHighlightColor;
			highlight.gameObject.SetActive(true);
		}
		else
		{
			text.color = textNormalColor;
			underline.color = underlineNormalColor;
			highlight.gameObject.SetActive(false);
		}
		_highlighted = val;
	}
}
