/*
 * Shows a message with Yes and No buttons and waits for an answer. The answer can come from
 * ButtonPressed, which the buttons call, or from the Enter, Backspace and Escape keys. It then
 * passes the answer to the caller's callback, plays an out-animation and deactivates. Awake
 * records the starting texts, which are restored whenever a null text is passed.
 */
using System.Collections;
using GameCommon.Animations;
using UnityEngine;
using UnityEngine.UI;

namespace GameCommon.Dialogs {
    public class YesNoDialog : MonoBehaviour {
        public TextWrapper messageText;
        public Button yesButton;
        public Button noButton;
        public AnimBase inAnimation;
        public AnimBase outAnimation;

        private TextWrapper yesLabel;
        private TextWrapper noLabel;
        /// <summary>
        /// Null means no answer yet. DisplayChoice polls until it holds a value.
        /// </summary>
        private bool? response;
        private string defaultMessage;
        private string defaultYesLabel;
        private string defaultNoLabel;

        public void Awake(){
            yesLabel = yesButton.gameObject.GetComponentInChildren<TextWrapper>(true);
            noLabel = noButton.gameObject.GetComponentInChildren<TextWrapper>(true);

            defaultMessage = messageText.text;
            defaultYesLabel = yesLabel.text;
            defaultNoLabel = noLabel.text;
        }

        public void Update() {
            // The keys count only while the matching button is interactable and active, so they do
            // nothing during the in and out animations.
            if (yesButton.interactable && yesButton.IsActive()) {
                if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter))
                {
                    this.ButtonPressed(true);
                }
            }
            if (noButton.interactable && noButton.IsActive()) {
                if (Input.GetKeyUp(KeyCode.Backspace) || Input.GetKeyUp(KeyCode.Escape))
                {
                    this.ButtonPressed(false);
                }
            }    
        }

        public IEnumerator DisplayChoice(System.Action<bool> onAnswered, string message = null, string customYesLabel = null, string customNoLabel = null) {
            this.gameObject.SetActive(true);
            messageText.text = message ?? this.defaultMessage;
            yesLabel.text = customYesLabel ?? this.defaultYesLabel;
            noLabel.text = customNoLabel ?? this.defaultNoLabel;

            yesButton.interactable = false;
            noButton.interactable = false;
            yield return inAnimation ? StartCoroutine(inAnimation.Animate(true)) : null;
            yesButton.interactable = true;
            noButton.interactable = true;

            // Cleared after the in-animation, so any answer recorded before then is discarded.
            response = null;
            while (response == null) {
                yield return new WaitForFixedUpdate();
            }
            // Both buttons are locked before the callback, so no second answer can arrive during
            // the out-animation.
            yesButton.interactable = false;
            noButton.interactable = false;
            // The answer is delivered before the out-animation runs. A caller waiting on this
            // coroutine, such as OptionSpinnerDialog's confirm loop, already has it by the time
            // the coroutine ends.
            onAnswered((bool)response);
            yield return outAnimation ? StartCoroutine(outAnimation.Animate(true)) : null;
            this.gameObject.SetActive(false);
        }

        public void ButtonPressed(bool val) {
            response = val;
        }
    }
}
