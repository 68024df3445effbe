/*
 * Shows a message and waits until every key in keys is held at the same time, or until OkPressed
 * is called. It then plays the out-animation and deactivates itself. Awake picks the message label
 * from the TextWrapper components that sit directly under this object, using the last one found.
 */
using System.Collections;
using GameCommon.Animations;
using UnityEngine;
using UnityEngine.UI;

namespace GameCommon.Dialogs {
    public class PressKeysToContinueDialog : MonoBehaviour {
        public KeyCode[] keys;
        public AnimBase inAnimation;
        public AnimBase outAnimation;

        private   bool okPressed;
        private   string defaultMessage;
        protected TextWrapper messageText;

        public void Awake(){
            TextWrapper[] labels = GetComponentsInChildren<TextWrapper>();
            foreach (TextWrapper label in labels)
            {
                Transform parent = label.transform.parent;
                if (parent == this.transform)
                {
                    messageText = label;
                }
            }

            defaultMessage = messageText.text;
        }

        public void Update() {
            // With an empty keys array the flag stays true, so okPressed is set every frame and
            // the dialog closes as soon as the wait begins.
            bool allKeysHeld = true;
            foreach (KeyCode key in keys)
            {
                if (!Input.GetKey(key))
                    allKeysHeld = false;
            }
            if (allKeysHeld)
                okPressed = true;
        }

        public IEnumerator DisplayMessage(string message = null, string buttonLabel = null) {
            this.gameObject.SetActive(true);
            messageText.text = message ?? defaultMessage;

            yield return inAnimation ? StartCoroutine(inAnimation.Animate(true)) : null;

            // The flag is cleared only after the in-animation, so presses made earlier are
            // discarded unless the keys are still held.
            okPressed = false;
            while (!okPressed) {
                yield return new WaitForFixedUpdate();
            }
            yield return outAnimation ? StartCoroutine(outAnimation.Animate(true)) : null;
            this.gameObject.SetActive(false);
        }

        public void OkPressed() {
            okPressed = true;
        }
    }
}
