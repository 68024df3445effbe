using UnityEngine;
using UnityEngine.UI;

// Wraps the ResearchLevelController as our dropdown doesn't have an "option not selected" label,
// therefore we add one and substract it from the indexes in this wrapper before passing it along.
public class ResearchDropdownAdapter : MonoBehaviour
{
	public ResearchLevelController levelController;

	/// <summary>
	/// Dropdown index 3 reaches the controller as 2. Index 0 reaches it as null.
	/// </summary>
	public void OnOptionSelected(int optionIndex)
	{
		// null represents no selection
		// if 0 (our dummy element), means no could be selected, so pass null
		// else, if option is "real", shift back a spot
		levelController.OnOptionSelected(optionIndex > 0 ? (int?) (optionIndex - 1) : null);
	}
}
