/*
 * Implements a dropdown-style popup. The trigger button opens a window of option buttons, and only
 * one option can be highlighted at a time. Clicking the highlighted option again clears the
 * choice, and the confirm button is shown only while something is chosen. Cancel clears the choice
 * and closes the window. Listeners are wired once in Awake, and subscribers are told through
 * events when the window opens, closes or the choice changes. The interactable property locks
 * every button together.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameCommon.Dialogs {
    public class Modal : MonoBehaviour {
        /// <summary>
        /// optionId is null when the current choice has just been cleared by clicking the chosen
        /// option a second time.
        /// </summary>
        public delegate void OnOptionSelectedDelegate(int? optionId);
        public delegate void OnModalCloseDelegate();  
        public delegate void OnModalOpenDelegate();    
      
        public event OnOptionSelectedDelegate onOptionSelectedEvent;
        public event OnModalCloseDelegate onModalCloseEvent;
        public event OnModalOpenDelegate onModalOpenEvent;

        public Button[] dropdownOptions;
        public Button trigger;
        public Button confirm;
        public Button cancel;
        public GameObject modalWindow;
        [HideInInspector]
        public bool isDisplaying;

        /// <summary>
        /// Index into dropdownOptions of the highlighted option, or null when nothing is chosen. It
        /// is cleared on every open and on cancel.
        /// </summary>
        private int? currentlySelected;
        private bool _interactable;

        /// <summary>
        /// Options are locked by turning off raycasting on their images rather than through
        /// Button.interactable. OnOptionSelectedWrapper also checks the flag, so clicks are ignored
        /// either way.
        /// </summary>
        public bool interactable {
            get => _interactable;
            set {
                foreach (Button option in dropdownOptions) {
                    Image image = option.GetComponent<Image>();
                    image.raycastTarget = value;
                }

                _interactable = value;
                trigger.interactable = value;
                cancel.interactable = value;
                confirm.interactable = value;
            }
        }

        public void Awake() {
            Setup();
        }

        /// <summary>
        /// Assigning through the property, not the field, pushes the initial unlocked state onto
        /// every button.
        /// </summary>
        private void Setup() {
            isDisplaying = false;
            interactable = true;
            SetupListeners();
        }

        public void ResetTriggerAndModal() {
            HideModalWindow();
            ResetAnswers();
        }

        public void ShowModalWindow() {
            // Stops a second open from firing the open event again and wiping a choice in
            // progress.
            if (isDisplaying)
                return;

            isDisplaying = true;

            if (onModalOpenEvent != null)
                onModalOpenEvent();

            // Each opening starts with no choice, so confirm stays hidden until an option is
            // clicked.
            ResetAnswers();
            modalWindow.SetActive(true);
            confirm.gameObject.SetActive(false);

            // The trigger ignores clicks while the window is open. HideModalWindow turns
            // raycasting back on.
            Image triggerImage = trigger.GetComponent<Image>();
            triggerImage.raycastTarget = false;
        }

        public void HideModalWindow() {
            // There is no guard here, so the close event fires even if the window was already
            // hidden.
            isDisplaying = false;

            if (onModalCloseEvent != null)
                onModalCloseEvent();

            Image triggerImage = trigger.GetComponent<Image>();
            triggerImage.raycastTarget = true;
            modalWindow.SetActive(false);
        }

        private void ResetAnswers() {
            foreach (Button option in dropdownOptions) {
                UIButton button = option.GetComponent<UIButton>();
                button.ShowPressUp();
            }
            currentlySelected = default(int?);
        }

        private void SetupListeners() {
            trigger.onClick.AddListener(ShowModalWindow);
            // Listeners run in the order they were added, so cancel clears the choice before the
            // window hides.
            cancel.onClick.AddListener(ResetAnswers);
            cancel.onClick.AddListener(HideModalWindow);

            for (int i = 0; i < dropdownOptions.Length; i++) {
                // Each lambda captures its own copy of the index. Capturing i directly would give
                // every closure the value i holds after the loop ends.
                int index = i;
                Button option = dropdownOptions[i];
                option.onClick.AddListener(() => OnOptionSelectedWrapper(index));
            }
        }

        private void OnOptionSelectedWrapper(int optionId) {
            if (!interactable)
                return;

            // Example: with option 2 chosen, clicking 2 unhighlights it, sets null, hides confirm
            // and raises the event with null. Clicking 3 instead unhighlights 2, highlights 3,
            // shows confirm and raises the event with 3.
            if (currentlySelected == optionId) {
                ToggleHighlightOption(optionId, false);
                currentlySelected = default(int?);
                confirm.gameObject.SetActive(false);
            } else {
                if (currentlySelected != null)
                    ToggleHighlightOption(currentlySelected.Value, false);

                currentlySelected = optionId;
                ToggleHighlightOption(optionId, true);
                confirm.gameObject.SetActive(true);
            }

            if (onOptionSelectedEvent != null)
                onOptionSelectedEvent(currentlySelected);   
        }

        private void ToggleHighlightOption(int optionId, bool isPressDown) {
            // optionId must be a valid index into dropdownOptions. The caller only passes indices
            // captured in SetupListeners or the stored choice.
            Button option = dropdownOptions[optionId];
            UIButton button = option.GetComponent<UIButton>();

            if (isPressDown)
                button.ShowPressDown();
            else
                button.ShowPressUp();         
        }
    }
}
