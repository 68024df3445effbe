/*
 * Provides a wheel-like selector that shows a wrapping list of labels through a viewport. Awake
 * builds a fixed, odd number of recycled text slots, keyed by their offset from the middle slot.
 * The float spinnerPosition, measured in option units, is the single source of truth. Its rounded
 * and wrapped value is the selected index, and its fractional part shifts the container between
 * slots. Drags, flicks, scroll wheel, taps and ChangeOption all move spinnerPosition and then call
 * RefreshDisplay. Update snaps to the nearest option once motion ends and re-enables the confirm
 * button. RefreshOptions must run before anything reads or displays a selection, because
 * currentOptionDefs stays null until then.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameCommon.Dialogs {
    public class OptionSpinner : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IScrollHandler
    {
        [Serializable]
        public class OptionDef
        {
            public string label;
            public string value;
        }

        [Tooltip("Contains the visible options. Recommended to have a layout component to control option positioning")]
        public RectTransform optionContainer;
        [Tooltip("The object that will be cloned to create the visible options. Must have a TextWrapper component somewhere")]
        public RectTransform optionTemplate;
        [Tooltip("The object through which the options will be visible. Recommended to have a mask component")]
        public RectTransform viewport;
        [Tooltip("Direction the spinner rotates")]
        public bool horizontal;
        [Tooltip("Makes each option 'click' into place when dragging the spinner")]
        public bool ratcheted = true;
        [Tooltip("Allow the spinner to freewheel when flicked after dragging")]
        public bool throwable = true;
        [Tooltip("Rate at which the spinner nudges itself to the nearest option")]
        public float recentreSpeed = 5f;
        [Tooltip("Rate that spinner deccelerates when freewheeling")]
        public float frictionCoefficient = 0.01f;


        public Button confirmButton;

        public List<OptionDef> optionDefs = new List<OptionDef>();
        public bool interactable = true;

        /// <summary>
        /// Slot that was under the pointer at press time, or null if none was hit. A release on the
        /// same slot without movement counts as a tap.
        /// </summary>
        private RectTransform pointerDownOption;
        private int pointerDownContainerIndex;
        private int middleContainerIndex;
        /// <summary>
        /// Copy of optionDefs taken by RefreshOptions. All indexing and wrapping use this copy.
        /// </summary>
        private List<OptionDef> currentOptionDefs;
        /// <summary>
        /// Keys run from -middleContainerIndex to +middleContainerIndex. Each key is added to the
        /// selected index to pick that slot's label.
        /// </summary>
        private Dictionary<int, TextMeshProUGUI> optionTextDictionary = new Dictionary<int, TextMeshProUGUI>();
        private TextMeshProUGUI[] textMeshReferences;
        private Vector2 optionContainerOrigin;
        private Drag drag;
        /// <summary>
        /// Continuous position in option units. For example, 3.0 means option 3 sits exactly in the
        /// centre slot.
        /// </summary>
        private float spinnerPosition;
        private float spinnerSpeed;
        /// <summary>
        /// Set while a drag has moved or a scroll happened. Update uses it to know that snapping to
        /// the nearest option is still pending.
        /// </summary>
        private bool dragOrScrollInProgress;
        private const float MOUSEWHEEL_SPEED = 0.75f;

        public void Awake()
        {
            optionContainerOrigin = optionContainer.localPosition;

            // Prepare to remove now-obsolete placeholder options
            foreach (Transform child in optionContainer)
                Destroy(child.gameObject);

            // If viewport shows more options than can be visible in the optionContainer, we need to wrap our options.
            int totalOptions = Mathf.CeilToInt(viewport.sizeDelta.y / optionTemplate.sizeDelta.y) + 1;
            // 4 % 2 is 0, which adds 1. 5 % 2 is 1, which adds 0.
            totalOptions += (1 - (totalOptions % 2)); // Ensure an odd number of options
            middleContainerIndex = totalOptions / 2;
            for (int i = 0; i < totalOptions; i++)
            {
                RectTransform recycleOption = Instantiate<RectTransform>(optionTemplate, optionContainer);
                recycleOption.gameObject.SetActive(true);
                optionTextDictionary[i - middleContainerIndex] = recycleOption.GetComponentInChildren<TextMeshProUGUI>();
            }
        }

        public void ChangeOption(int indexChange)
        {
            if (!interactable)
                return;
            // Wraps around the list. For example, with 5 options at index 4, a change of +1 gives
            // 0.
            int desiredIndex = WrapOptionIndex(SelectedIndex + indexChange);
            // The target position is computed relative to 0, not to the current spinnerPosition.
            spinnerPosition = OptionIndexToPosition(desiredIndex);
            RefreshDisplay();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!interactable)
                return;
            // Only the first pointer starts a drag. Further presses are ignored until it is
            // released.
            if (drag == null)
            {
                // The EventSystem uses negative pointer ids for the mouse, which maps to null here
                // so the mouse position is read instead of a touch.
                int? touchId = eventData.pointerId >= 0 ? (int?)eventData.pointerId : null;
                Vector2 pressPosition = eventData.pressPosition;
                pointerDownOption = null;
                int i = 0;
                foreach (RectTransform child in optionContainer)
                {
                    Vector2 containerTouch = child.InverseTransformPoint(pressPosition.x, pressPosition.y, 0);
                    if (child.rect.Contains(containerTouch))
                    {
                        pointerDownOption = child;
                        // Counted in child order, which matches the order in which Awake created
                        // the slots, so the count lines up with the dictionary keys after
                        // subtracting middleContainerIndex.
                        pointerDownContainerIndex = i;
                        break;
                    }
                    i++;
                }
                drag = new Drag(touchId, PointerPosition(touchId), spinnerPosition);
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (drag == null)
                return;
            if (interactable)
            {
                // Converts the pointer's pixel velocity into options per second by dividing by the
                // template's on-screen height.
                float spinVelocity = drag.pointerVelocity.y / UnscaledSize(optionTemplate).y;
                Vector2 pressPosition = eventData.pressPosition;
                // Anything other than a still press and release on the same slot is treated as a
                // flick. The wheel keeps spinning only when throwable is set.
                if (dragOrScrollInProgress || pointerDownOption == null
                    || !pointerDownOption.rect.Contains(pointerDownOption.InverseTransformPoint(pressPosition.x, pressPosition.y, 0)))
                {
                    if (throwable)
                        spinnerSpeed = spinVelocity;
                }
                else
                {
                    // Tapping a slot moves it to the centre. For example, with 5 slots, tapping
                    // slot 3 gives 3 - 2 = +1.
                    ChangeOption(pointerDownContainerIndex - middleContainerIndex);
                    spinnerSpeed = 0;
                    DisableConfirmButton(false);
                }
            }
            // The drag is cleared even while not interactable, so a press cannot stay stuck.
            drag = null;
        }

        public void OnScroll(PointerEventData eventData)
        {
            if (!interactable)
                return;
            dragOrScrollInProgress = true;
            // Each wheel unit moves 0.75 of an option. Setting dragOrScrollInProgress lets Update
            // snap to the nearest option afterwards.
            spinnerPosition += eventData.scrollDelta.y * MOUSEWHEEL_SPEED;
            RefreshDisplay();
        }

        public int SelectedIndex
        {
            // Rounds and wraps. For example, with 5 options, a position of -1.4 rounds to -1,
            // which wraps to 4.
            get { return this.GetOptionIndex(this.spinnerPosition); }
            set
            {
                this.SetSelectedIndex(value);
                RefreshDisplay();
            }
        }

        public string SelectedValue
        {
            // Throws if RefreshOptions has not run, because currentOptionDefs is still null.
            get { return currentOptionDefs[SelectedIndex].value; }
            set
            {
                this.SetSelectedValue(value);
                RefreshDisplay();
            }
        }

        /// <summary> Updates the option labels in case the set of displayed options has been changed. </summary>
        public void RefreshOptions()
        {
            // Later edits to optionDefs have no effect on the display until this is called again.
            currentOptionDefs = new List<OptionDef>(optionDefs);
            RefreshDisplay();
        }

        public void RefreshDisplay()
        {
            int selectedIndex = SelectedIndex;
            foreach (KeyValuePair<int, TextMeshProUGUI> pair in optionTextDictionary) {
                // The centre slot shows the selected option, and neighbouring slots show wrapped
                // neighbours. For example, with 5 options and selection 0, slot -1 shows option 4.
                pair.Value.text = currentOptionDefs[WrapOptionIndex(selectedIndex + pair.Key)].label;
                pair.Value.isRightToLeftText = I18n.IsRTLString(pair.Value.text);
            }
            // When the position passes a half step, rounding moves the labels by one slot and the
            // offset flips sign. The container then jumps back, so the motion looks continuous.
            float intOffset = GetOptionOffset(spinnerPosition);
            // Example without ratcheting: a position of 2.3 gives an offset of 0.3, which shifts
            // the container by 0.3 template heights from its origin.
            optionContainer.localPosition = new Vector2(optionContainer.localPosition.x, optionContainerOrigin.y + intOffset * optionTemplate.sizeDelta.y);
        }

        public void CheckRTL()
        {
            foreach (KeyValuePair<int, TextMeshProUGUI> pair in optionTextDictionary) {
                pair.Value.isRightToLeftText = I18n.IsRTLString(pair.Value.text);
            }
        }

        private Vector2 PointerPosition(int? touchId)
        {
            if (touchId != null)
                return FindTouch((int)touchId).Value.position;
            else
                return Input.mousePosition;
        }

        public void Update()
        {
            // There are three states, checked in order: following a drag, freewheeling after a
            // flick, and snapping to the nearest option.
            if (interactable && drag != null)
            {
                Vector2 pointerCurrent = PointerPosition(drag.touchId);
                // Velocity is computed before pointerPrevious is overwritten, so the mouse
                // fallback measures movement since the last frame.
                drag.pointerVelocity = DragVelocity(drag);
                drag.pointerPrevious = pointerCurrent;
                Vector2 displacement = pointerCurrent - drag.pointerStart;
                // Any vertical movement marks the gesture as a drag, which makes the release count
                // as a flick rather than a tap and dims the confirm button.
                dragOrScrollInProgress = displacement.y != 0;
                DisableConfirmButton(dragOrScrollInProgress);
                // Moving the pointer by one on-screen option height moves the wheel by exactly one
                // option.
                spinnerPosition = drag.spinnerStart + (displacement.y / UnscaledSize(optionTemplate).y);
                RefreshDisplay();
            }
            else if (throwable && Mathf.Abs(spinnerSpeed) > 0.15f)
            {
                // Speed is multiplied by friction raised to the frame time. With a coefficient of
                // 0.01, speed falls to 1% each second, and freewheeling stops once speed drops to
                // 0.15 or below.
                spinnerSpeed *= Mathf.Pow(frictionCoefficient, Time.deltaTime);
                spinnerPosition += spinnerSpeed * Time.deltaTime;
                RefreshDisplay();
            }
            else if (dragOrScrollInProgress)
            { 
                // Drag has stopped or spinner has stopped
                // Need to move spinner to the closest option
                if (Mathf.Abs(GetOptionOffset(spinnerPosition)) > 0.01f)
                {
                    // Moves by at most recentreSpeed options per second. For example, with a speed
                    // of 5 and a 0.02 s frame, each step is 0.1. The target is derived from the
                    // nearest index relative to the current position.
                    spinnerPosition = Mathf.MoveTowards(spinnerPosition, OptionIndexToPosition(GetOptionIndex(spinnerPosition), spinnerPosition), recentreSpeed * Time.deltaTime);
                    RefreshDisplay();
                }
                else
                {
                    // Once within 0.01 of an option, motion is cleared and the confirm button is
                    // restored.
                    spinnerSpeed = 0;
                    DisableConfirmButton(false);
                    dragOrScrollInProgress = false;
                }
            }
        }

        private Vector2 DragVelocity(Drag drag)
        {
            if (drag.touchId != null) {
                Touch? touch = FindTouch((int)drag.touchId);
                // A touch reports its own per-frame delta. Without a usable touch, the mouse
                // position difference over this frame's time is used.
                if (touch != null && touch.Value.deltaTime > 0) {
                    return touch.Value.deltaPosition / touch.Value.deltaTime;
                }
            }
            return (((Vector2)Input.mousePosition) - drag.pointerPrevious) / Time.deltaTime;
        }

        private Touch? FindTouch(int touchId)
        {
            // Returns null when that finger is no longer among the current touches.
            foreach (Touch touch in Input.touches)
                if (touch.fingerId == touchId)
                    return touch;
            return null;
        }

        private void DisableConfirmButton(bool spinnerMoving) {
            if (spinnerMoving) {
                confirmButton.image.color = new Color(1, 1, 1, 0.5f);
                // Disables the Button component itself and halves its alpha, rather than changing
                // Button.interactable.
                confirmButton.enabled = false;
            } else {
                confirmButton.image.color = new Color(1, 1, 1, 1);
                confirmButton.enabled = true;
            }
        }

        private void SetSelectedIndex(int index)
        {
            // Unlike ChangeOption, out-of-range indices are rejected instead of wrapped.
            if (index < 0 || index >= this.currentOptionDefs.Count)
                throw new System.ArgumentException(string.Format("Invalid index: {0}", index));
            this.spinnerPosition = OptionIndexToPosition(index);
        }

        private void SetSelectedValue(string value)
        {
            // When several options share a value, the first match wins. If none matches, an
            // ArgumentException is thrown.
            for (int i = 0; i < this.currentOptionDefs.Count; ++i)
                if (this.currentOptionDefs[i].value == value)
                {
                    this.spinnerPosition = OptionIndexToPosition(i);
                    return;
                }
            throw new System.ArgumentException(string.Format("Invalid value: {0}", value));
        }

        private int WrapOptionIndex(int index)
        {
            int numOptions = currentOptionDefs.Count;
            // Needs at least one option, because with none the integer modulo throws. Example: -7
            // with 5 options gives ceil(7/5) = 2, then -7 + 10 = 3, then 3 % 5 = 3.
            if (index < 0)
                index += Mathf.CeilToInt((float)index / numOptions * -1) * numOptions;
            return index % numOptions;
        }

        private int GetOptionIndex(float position)
        {
            // Mathf.Round sends an exact .5 to the even integer, so 2.5 selects 2.
            int indexInt = (int)Mathf.Round(position);
            return WrapOptionIndex(indexInt);
        }

        private float GetOptionOffset(float position)
        {
            float indexInt = Mathf.Round(position);
            // The distance from the nearest integer, in the range -0.5 to 0.5. For example, 3.2
            // gives 0.2, and 2.7 gives -0.3.
            float offset =  position - indexInt;
            if (ratcheted) {
                // The offset is shifted into the range 0 to 1, reshaped by the curve, and shifted
                // back. This only changes how the container moves between slots.
                offset = LerpUtils.CubicOutIn(offset + 0.5f) - 0.5f;
            }
            return offset;
        }

        private float OptionIndexToPosition(int index, float closestTo = 0)
        {
            // Starts from closestTo, removes its display offset, and adds the modular step from
            // its wrapped index to the target index across the option count.
            return closestTo - GetOptionOffset(closestTo) + MathUtils.ModularOffset(GetOptionIndex(closestTo), index, currentOptionDefs.Count);
        }

        private Vector2 UnscaledSize(RectTransform rectTransform)
        {
            // GetWorldCorners fills corners clockwise from bottom-left. Corners 0 and 2 give the
            // width, and corners 0 and 1 give the height, measured in world space.
            Vector3[] corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            return new Vector2(Mathf.Abs(corners[2].x - corners[0].x), Mathf.Abs(corners[1].y - corners[0].y));
        }

        /// <summary>
        /// pointerStart and spinnerStart are fixed at press time. pointerPrevious and
        /// pointerVelocity are updated on each Update while the drag lasts.
        /// </summary>
        private class Drag
        {
            public readonly int? touchId;
            public readonly Vector2 pointerStart;
            public readonly float spinnerStart;
            public Vector2 pointerPrevious;
            public Vector2 pointerVelocity;
            public Drag(int? touchId, Vector2 pointerStart, float spinnerStart)
            {
                this.touchId = touchId;
                this.pointerStart = pointerStart;
                this.spinnerStart = spinnerStart;
                this.pointerPrevious = pointerStart;
                this.pointerVelocity = Vector2.zero;
            }
            public override string ToString()
            {
                return "Drag touchId = " + touchId + ", pointerStart = " + pointerStart + ", spinnerStart = " + spinnerStart + ", pointerPrevious = " + pointerPrevious + ", pointerVelocity = " + pointerVelocity;
            }
        }
    }
}
