using System;
using System.Collections;
using GameCommon;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The login box of the title screen: a status line, the username and pin fields, and the submit button it owns.
public class TitleScreenInputBox : MonoBehaviour {
    public TextWrapper messageText;
    public TextWrapper waitText;
    public TMP_InputField usernameInputField;
    public TMP_InputField passwordInputField;
    public Button submitButton;

    private bool submitted = false;

    public void Update() {
        if (submitButton.interactable && submitButton.IsActive()
            && (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter))) {
            SubmitPressed();
        }
    }

    public void Reset(string message, bool showInputField, bool animateInputField) {
        messageText.text = message;
        waitText.enabled = false;
        usernameInputField.gameObject.SetActive(showInputField);
        passwordInputField.gameObject.SetActive(showInputField);
    }

    public IEnumerator AwaitInput(string prompt, Action<string> onSubmitted) {
        messageText.text = prompt;
        waitText.enabled = false;
        submitButton.interactable = true;
        submitted = false;
        while (!submitted) yield return null;
        onSubmitted(usernameInputField.text);
    }

    public IEnumerator DisplaySuccess(string message, float pauseSeconds) {
        waitText.enabled = false;
        messageText.text = message;
        yield return new WaitForSeconds(pauseSeconds);
    }

    // Call this from the OnClick event of the submit button
    public void SubmitPressed() {
        submitted = true;
    }
}
