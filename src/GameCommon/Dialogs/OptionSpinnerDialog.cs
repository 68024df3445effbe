/*
 * Runs a modal choice flow around an OptionSpinner. DisplayChoice fills the spinner, plays an
 * in-animation, and waits for OK, which can come from the button or the Enter key. It then hides
 * the spinner and asks a YesNoDialog to confirm the chosen label. A "no" answer loops back to the
 * spinner. A "yes" answer reports the value through onAnswered, plays an out-animation and
 * deactivates the dialog. The arrow keys step the spinner. The texts read in Awake are the
 * defaults restored whenever null is passed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameCommon.Animations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameCommon.Dialogs {
    public class OptionSpinnerDialog : MonoBehaviour {
        public OptionSpinner spinner;
        public Button upButton;
        public Button downButton;
        public TextWrapper messageText;
        public Button okButton;
        public YesNoDialog confirmDialog;
        public string confirmMessage;
        public Color messageEmphasisColour;
        public AnimBase inAnimation;
        public AnimBase outAnimation;
        public GameObject arrows;

        private TextWrapper okLabelText;
        private bool okPressed;
        private string defaultMessage;
        private string defaultOkLabel;

        public void Awake(){
            // Passing true also finds the label when it is inactive.
            okLabelText = okButton.GetComponentInChildren<TextWrapper>(true);
            defaultMessage = messageText.text;
            defaultOkLabel = okLabelText.text;
        }

        public void Update() {
            // After OK, keyboard input is ignored until the loop in DisplayChoice clears the flag.
            if (okPressed)
                return;
            if (okButton.interactable && okButton.IsActive()) {
                if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter))
                {
                    OkPressed();
                }
            }
            // ChangeOption does nothing while the spinner is locked, so arrow keys have no effect
            // during the in-animation.
            if (Input.GetKeyUp(KeyCode.UpArrow) || Input.GetKeyUp(KeyCode.LeftArrow))
            {
                spinner.ChangeOption(-1);
            }
            if (Input.GetKeyUp(KeyCode.DownArrow) || Input.GetKeyUp(KeyCode.RightArrow))
            {
                spinner.ChangeOption(1);
            }
        }

        /// <summary>
        /// Option keys become the values returned to the caller, and option values become the
        /// visible labels, in the collection's enumeration order.
        /// </summary>
        public IEnumerator DisplayChoice(
            Action<string> onAnswered,
            ICollection<KeyValuePair<string, string>> options,
            string message = null,
            string okLabel = null,
            string currentValue = null,
            Action<string> onAnsweredUnconfirmed = null
 
        ) {
            this.gameObject.SetActive(true);
            messageText.text = message ?? defaultMessage;
            okLabelText.text = okLabel ?? defaultOkLabel;

            List<OptionSpinner.OptionDef> optionDefs = new List<OptionSpinner.OptionDef>();
            foreach (KeyValuePair<string, string> option in options) {
                optionDefs.Add(new OptionSpinner.OptionDef() {
                    label = option.Value,
                    value = option.Key
                });
            }

            spinner.optionDefs = optionDefs;
            // Options must be refreshed before SelectedValue is set, so the lookup uses the new
            // list. An unknown currentValue throws.
            spinner.RefreshOptions();
            if (currentValue != null)
                spinner.SelectedValue = currentValue;

            // Input stays locked until the in-animation ends. Yielding null when there is no
            // animation just waits one frame.
            okButton.interactable = false;
            spinner.interactable = false;
            yield return inAnimation ? StartCoroutine(inAnimation.Animate(true)) : null;
            spinner.interactable = true;
            okButton.interactable = true;

            bool confirmed = false;
            while (!confirmed)
            {
                spinner.gameObject.SetActive(true);
                okButton.gameObject.SetActive(true);
                // If an arrows object is assigned it is shown and hidden. Otherwise the up and
                // down buttons are toggled.
                if (arrows != null) {
                    arrows.SetActive(true);
                } else {
                    upButton.interactable = true;
                    downButton.interactable = true;
                }

                // The flag is cleared right before waiting, so an earlier press cannot skip this
                // round.
                okPressed = false;
                spinner.CheckRTL();
                yield return new WaitUntil(() => okPressed);
                
                spinner.gameObject.SetActive(false);
                okButton.gameObject.SetActive(false);
                if (arrows != null) {
                    arrows.SetActive(false);
                } else {
                    upButton.interactable = false;
                    downButton.interactable = false;
                }

                // This fires with the current value on every OK, including choices that are later
                // rejected.
                if (onAnsweredUnconfirmed != null)
                    onAnsweredUnconfirmed(spinner.SelectedValue);
                // confirmMessage is a format string: {0} receives the selected label and {1} the
                // hex highlight colour. optionDefs is the list just passed to RefreshOptions, so
                // it matches currentOptionDefs.
                string showMessage = string.Format(confirmMessage, spinner.optionDefs[spinner.SelectedIndex].label, ColourUtils.ColourToHex(GlobalConsts.LIGHT_HIGHLIGHT_COLOUR));
                // The callback sets confirmed. A "no" answer repeats the loop with the spinner
                // shown again.
                yield return StartCoroutine(confirmDialog.DisplayChoice((bool c) => confirmed = c, message: showMessage));
            }
            // The answer is delivered before the out-animation starts.
            onAnswered(spinner.SelectedValue);
            yield return outAnimation ? StartCoroutine(outAnimation.Animate(true)) : null;
            this.gameObject.SetActive(false);
        }

        public void OkPressed() {
            okPressed = true;
        }
    }
}
