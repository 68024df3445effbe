/*
 * Drives a scripted tutorial demo of the number-sequence keypad. Setup blanks the example
 * sequence, then greys out and disables every keypad and confirmation button. DoInstruction reacts
 * to numbered instruction steps: it reveals the sequence, fills in the answer, lights single keys
 * and swaps the keypad for the confirmation panel. CleanUp restores the interactive state the live
 * level needs. The fixed example sequence and its hidden slot are shared by SetSequenceVisible and
 * step 5.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoreDataInstrucionActions : InstructionActions
{
	public NumberSequenceDisplay[] numberSequenceDisplays;
	public CanvasGroup numberSequenceDisplaysContainer;
	public GameObject keypad;
	public Image keypadEnter;
	public Image keypadDelete;
	public Image keypadMinus;
	public Image confirmButtonImage;
	public GameObject helpButton;
	public GameObject confirmation;
	public Sprite normalSprite;
	public Sprite disabledSprite;

	/// <summary>
	/// Slot 3 holds 8, so step 5 writes "8" where SetSequenceVisible shows "?".
	/// </summary>
	private const int EXAMPLE_SEQUENCE_MISSING = 3;
	/// <summary>
	/// SetSequenceVisible indexes this array by display index, so numberSequenceDisplays must not
	/// have more than six entries.
	/// </summary>
	private static readonly int[] EXAMPLE_SEQUENCE = { 2, 4, 6, 8, 10, 12 };

	public override void Setup()
	{
		SetKeypadEnabled(false);
		SetSequenceVisible(false);

		// The buttons are switched off outright, not just greyed, so taps on the demo keypad do
		// nothing until CleanUp turns them back on.
		foreach (var button in keypad.GetComponentsInChildren<Button>())
			button.enabled = false;
		foreach (var button in confirmation.GetComponentsInChildren<Button>())
			button.enabled = false;

		foreach (var image in keypad.GetComponentsInChildren<Image>())
			image.sprite = disabledSprite;
		foreach (var image in confirmation.GetComponentsInChildren<Image>())
			image.sprite = disabledSprite;
	}

	public override void DoInstruction(int x, InstructionBox instructionBox)
	{
		// Steps without a case, such as 1, 3, 4, 7 or 12, change nothing here.
		switch (x)
		{
			case 2: // sequence appears
				SetSequenceVisible(true);
				break;
			case 5: // player answers with '8'
				numberSequenceDisplays[EXAMPLE_SEQUENCE_MISSING].text.text = EXAMPLE_SEQUENCE[EXAMPLE_SEQUENCE_MISSING].ToString();
				break;
			case 6: // keypad activates
				SetKeypadEnabled(true);
				break;
			// Steps 8 to 10 grey the whole keypad first and then restore one key's sprite, so only
			// the key being described looks active.
			case 8: // player presses '-'
				SetKeypadEnabled(false);
				keypadMinus.sprite = normalSprite;
				break;
			case 9: // player presses 'delete'
				SetKeypadEnabled(false);
				keypadDelete.sprite = normalSprite;
				break;
			case 10: // player presses 'enter'
				SetKeypadEnabled(false);
				keypadEnter.sprite = normalSprite;
				break;
			case 11: // confirmation dialog appears
				keypad.SetActive(false);
				confirmation.SetActive(true);
				confirmButtonImage.sprite = normalSprite;
				break;
			case 13: // player presses cancel
				keypad.SetActive(true);
				confirmation.SetActive(false);
				SetKeypadEnabled(false);
				break;
			case 14: // player presses help button
				helpButton.GetComponent<Animator>().Play("Normal");
				break;
		}
	}

	/// <summary>
	/// Leaves the keypad shown, the confirmation hidden and every button enabled with normal
	/// sprites, ready for the real level.
	/// </summary>
	public override void CleanUp()
	{
		SetSequenceVisible(false);

		helpButton.GetComponent<Animator>().Play("Disabled");

		foreach (var button in keypad.GetComponentsInChildren<Button>())
			button.enabled = true;
		foreach (var button in confirmation.GetComponentsInChildren<Button>())
			button.enabled = true;
		keypad.SetActive(true);
		confirmation.SetActive(false);

		SetKeypadEnabled(true);
	}

	private void SetSequenceVisible(bool visible)
	{
		for (int i = 0; i < numberSequenceDisplays.Length; i++)
		{
			bool missing = (i == EXAMPLE_SEQUENCE_MISSING);
			// When hidden, every slot is empty. When visible, the missing slot shows "?" and the
			// others show their values, giving 2 4 6 ? 10 12.
			numberSequenceDisplays[i].text.text = !visible ? string.Empty : (missing ? "?" : EXAMPLE_SEQUENCE[i].ToString());
			numberSequenceDisplays[i].highlighted = visible && missing;
		}

		numberSequenceDisplaysContainer.alpha = visible ? 1.0F : 0.0F;
	}

	/// <summary>
	/// Only swaps sprites and leaves Button.enabled alone; Setup and CleanUp manage that
	/// separately.
	/// </summary>
	private void SetKeypadEnabled(bool enabled)
	{
		foreach (var image in keypad.GetComponentsInChildren<Image>())
			image.sprite = enabled ? normalSprite : disabledSprite;
		foreach (var image in confirmation.GetComponentsInChildren<Image>())
			image.sprite = enabled ? normalSprite : disabledSprite;
	}
}
