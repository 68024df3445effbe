using UnityEngine;
using UnityEngine.UI;

// Shows a fraction from 0 to 1 (time used, statements done, images downloaded) as the fill of its bar image.
public class ProgressIndicator : MonoBehaviour
{
	public Image fill;

	public float progress
	{
		get { return fill.fillAmount; }
		set { fill.fillAmount = value; }
	}
}
