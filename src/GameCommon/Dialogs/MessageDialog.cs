/*
 * Shows a message with one OK button and waits until it is dismissed, either by a click routed to
 * OkPressed or by Return or keypad Enter. Awake finds the text wrappers by their position in the
 * hierarchy. DisplayMessage disables the button while the in and out animations play, then
 * deactivates the dialog.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using GameCommon.Animations;

namespace GameCommon.Dialogs
{
	// Displays an OK dialog with a message
	public class MessageDialog : MonoBehaviour
	{
		// linkage
		protected TextWrapper messageText;
		protected Button button;
		protected TextWrapper buttonText;

		// animations
		public AnimBase inAnimation;
		public AnimBase outAnimation;

		private bool okPressed = false;
		// defaults
		private string defaultMessage;
		private string defaultButtonLabel;

		public void Awake()
		{
			// GetComponentsInChildren includes this object. A wrapper whose parent is this
			// transform becomes the message and any other becomes the button label, with the last
			// match winning.
			foreach (var c in GetComponentsInChildren<TextWrapper>())
			{
				if (c.transform.parent == transform)
				{
					messageText = c;
				}
				else
				{
					buttonText = c;
				}
			}
			button = GetComponentInChildren<Button>();

			defaultMessage = messageText.text;
			defaultButtonLabel = buttonText.text;
		}

		public void Update()
		{
			// Keyboard confirm only works while the button is enabled and active, which is during
			// the wait.
			if (button.interactable && button.IsActive())
			{
				if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter))
				{
					OkPressed();
				}
			}
		}

		// Display the dialog until the user dismisses it
		public IEnumerator DisplayMessage(string message = null, string buttonLabel = null)
		{
			gameObject.SetActive(true);

			messageText.text = message ?? defaultMessage;
			buttonText.text = buttonLabel ?? defaultButtonLabel;
			button.interactable = false;

			yield return inAnimation ? StartCoroutine(inAnimation.Animate(true)) : null;

			button.interactable = true;

			okPressed = false;
			while (!okPressed) yield return new WaitForFixedUpdate();

			button.interactable = false;
			yield return outAnimation ? StartCoroutine(outAnimation.Animate(true)) : null;
			gameObject.SetActive(false);
		}

		#region Linked Callbacks

		// Call this from the OnClick event of the OK button
		public void OkPressed()
		{
			okPressed = true;
		}

		#endregion
	}
} // namespace GameCommon.Dialogs
