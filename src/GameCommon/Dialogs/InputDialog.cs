/*
 * Shows a prompt with a text field and waits for the button, then passes the field's text to the
 * callback and hides the dialog. OnTextEdit enables the button only when the text has a non-space
 * character. AnimateIn and AnimateOut are overridable hooks that wait one frame by default.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace GameCommon.Dialogs
{
	public class InputDialog : MonoBehaviour
	{
		// linkage
		public TextWrapper messageText;
		public TextWrapper placeholderText;
		public TMP_InputField inputField;
		public Button button;

		private bool isPressed = false;

		private string defaultMessage;
		private string defaultPlaceholder;
		private string defaultButtonLabel;

		public void Awake()
		{
			defaultMessage = messageText.text;
			defaultPlaceholder = placeholderText.text;
			defaultButtonLabel = button.GetComponentInChildren<TextWrapper>().text;
		}

		public IEnumerator DisplayInput(System.Action<string> callback, string message = null, string placeholder = null, string buttonLabel = null)
		{
			gameObject.SetActive(true);
			messageText.text = message ?? defaultMessage;
			placeholderText.text = placeholder ?? defaultPlaceholder;
			button.GetComponentInChildren<TextWrapper>().text = buttonLabel ?? defaultButtonLabel;
			inputField.text = string.Empty;
			// Both controls start disabled. Only the field is enabled after AnimateIn, and the
			// button waits for text.
			button.interactable = false;
			inputField.interactable = false;

			isPressed = false;

			yield return StartCoroutine(AnimateIn());

			inputField.interactable = true;

			while (!isPressed) yield return new WaitForFixedUpdate();

			button.interactable = false;
			inputField.interactable = false;

			// The text is passed untrimmed.
			callback(this.inputField.text);

			yield return StartCoroutine(AnimateOut());
			gameObject.SetActive(false);
		}


		public void ButtonCallback()
		{
			isPressed = true;
		}

		public void OnTextEdit(string text)
		{
			// Whitespace-only input such as "   " trims to length 0 and keeps the button disabled.
			button.interactable = text.Trim().Length > 0;
		}

		protected virtual IEnumerator AnimateIn()
		{
			yield return null;
		}

		protected virtual IEnumerator AnimateOut()
		{
			yield return null;
		}
	}
}
