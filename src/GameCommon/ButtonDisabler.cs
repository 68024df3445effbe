/*
 * Toggles interactable on the active Button components found under this object in Start.
 * SetDisabled must run after Start, and buttons added later are not included.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameCommon
{
    public class ButtonDisabler : MonoBehaviour
    {
        private Button[] buttons;

        public void Start()
        {
            buttons = GetComponentsInChildren<Button>();
        }

        public void SetDisabled(bool disabled)
        {
            foreach (Button b in buttons)
            {
                b.interactable = !disabled;
            }
        }
    }
}
