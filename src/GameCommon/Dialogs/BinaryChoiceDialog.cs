/*
 * Shows a message with two choice buttons and a hidden confirm button. Pressing a side runs its
 * optional delegate, highlights that side with pressedSprite and white text, and resets the other
 * side. It also records 0 for left or 1 for right and reveals the confirm button. DisplayChoice
 * waits for OkPressed, hands the recorded choice to onAnswered, plays the out animation and
 * deactivates the dialog. On each display, the labels and button looks captured in Awake are
 * restored wherever no override is given.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using GameCommon.Animations;

namespace GameCommon.Dialogs
{
	using System;

	// Displays a choice between two buttons, confirmed with a third button
	public class BinaryChoiceDialog : MonoBehaviour
	{
		// linkage
		public TextWrapper messageText;
		public Button leftButton;
		public Button rightButton;
		public Button confirmButton;
		private TextWrapper confirmButtonText;
		private TextWrapper leftButtonText;
		private TextWrapper rightButtonText;

		public Sprite pressedSprite;

		// animations
		public AnimBase inAnimation;
		public AnimBase outAnimation;

		private bool okPressed = false;

		// defaults
		private string defaultMessage;
		private string defaultButtonLabel;
		private string defaultLeftButtonLabel;
		private string defaultRightButtonLabel;

		// callbacks for the left and right buttons
		private Action onRightButton;
		private Action onLeftButton;

		/// <summary>
		/// Taken from the left button in Awake and used as the unpressed look for both sides.
		/// </summary>
		private Sprite defaultButtonSprite;
		private Color defaultButtonTextColour;

		public void Awake()
		{
			rightButtonText = rightButton.GetComponentInChildren<TextWrapper>();
			leftButtonText = leftButton.GetComponentInChildren<TextWrapper>();
			confirmButtonText = confirmButton.GetComponentInChildren<TextWrapper>();

			defaultMessage = messageText.text;
			defaultButtonLabel = confirmButtonText.text;
			defaultRightButtonLabel = rightButtonText.text;
			defaultLeftButtonLabel = leftButtonText.text;

			defaultButtonSprite = leftButton.GetComponent<Image>().sprite;
			defaultButtonTextColour = leftButtonText.color;
		}

		// Display the dialog until the user dismisses it
		private int? response;
		/// <summary>
		/// Each call replaces the side delegates and clears the previous choice, so a dialog reused
		/// after an earlier answer starts fresh.
		/// </summary>
		public IEnumerator DisplayChoice(
			Action<int> onAnswered, Action onLeftButtonDelegate = null, Action onRightButtonDelegate = null,
			string message = null, string leftButtonLabel = null, string rightButtonLabel = null, string buttonLabel = null)
		{
			this.onLeftButton = onLeftButtonDelegate;
			this.onRightButton = onRightButtonDelegate;

			gameObject.SetActive(true);
			this.response = null;
			// Hidden until a side is chosen, so OK cannot be pressed while response is still null.
			this.confirmButton.gameObject.SetActive(false);
			this.confirmButton.interactable = true;
			leftButton.GetComponent<Image>().sprite = rightButton.GetComponent<Image>().sprite = defaultButtonSprite;
			leftButtonText.color = rightButtonText.color = defaultButtonTextColour;

			this.messageText.text = message ?? defaultMessage;
			this.confirmButtonText.text = buttonLabel ?? defaultButtonLabel;
			this.leftButtonText.text = leftButtonLabel ?? defaultLeftButtonLabel;
			this.rightButtonText.text = rightButtonLabel ?? defaultRightButtonLabel;

			// Unity's bool conversion treats a missing animation as false, which leaves a
			// one-frame wait.
			yield return inAnimation ? StartCoroutine(inAnimation.Animate()) : null;

			// Reset after the in animation, so an OkPressed call made before this point is
			// discarded.
			okPressed = false;
			while (!okPressed) yield return new WaitForFixedUpdate();

			// Blocks further presses during the out animation.
			this.confirmButton.interactable = false;

			onAnswered(response.Value);

			yield return outAnimation ? StartCoroutine(outAnimation.Animate()) : null;

			gameObject.SetActive(false);
		}

		#region Linked Callbacks

		// Call this from the OnClick event of the OK button
		public void OkPressed()
		{
			okPressed = true;
		}

		/// <summary>
		/// Runs on every press, so switching sides repeatedly calls each delegate again.
		/// </summary>
		public void RightButtonPressed()
		{
			onRightButton?.Invoke();
			rightButton.GetComponent<Image>().sprite = pressedSprite;
			rightButtonText.color = Color.white;
			leftButton.GetComponent<Image>().sprite = defaultButtonSprite;
			leftButtonText.color = defaultButtonTextColour;

			response = 1;
			confirmButton.gameObject.SetActive(true);
		}

		public void LeftButtonPressed()
		{
			onLeftButton?.Invoke();
			leftButton.GetComponent<Image>().sprite = pressedSprite;
			leftButtonText.color = Color.white;
			rightButton.GetComponent<Image>().sprite = defaultButtonSprite;
			rightButtonText.color = defaultButtonTextColour;

			response = 0;
			confirmButton.gameObject.SetActive(true);
		}

		#endregion
	}
} // namespace GameCommon.Dialogs
