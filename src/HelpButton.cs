using System.Collections;
using GameCommon;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// Beside a level's help Button (its onClick calls OnClick): replays the level's instructions, and tells the level
// when help starts and ends through the events that the scene wires to the level's handlers.
public class HelpButton : MonoBehaviour
{
    public InstructionController instructions;
    public InstructionController desktopInstructions;
    [Tooltip("The last page that help shows; -1 for all")]
    public int instructionMaxNum = -1;
    public UnityEvent onHelpStarted = new UnityEvent();
    public UnityEvent onHelpFinished = new UnityEvent();

    public Button button
    {
        get { return GetComponent<Button>(); }
    }

    public void OnClick()
    {
        StartCoroutine(ShowHelp());
    }

    private IEnumerator ShowHelp()
    {
        bool wasInteractable = button.interactable;
        button.interactable = false;
        onHelpStarted.Invoke();

        var controller = DeviceUtils.IsDesktopOS() ? desktopInstructions : instructions;
        yield return StartCoroutine(controller.ShowInstructions(LevelUtils.GetCurrentLevelId(), 0,
            instructionMaxNum < 0 ? (int?)null : instructionMaxNum + 1, true));

        onHelpFinished.Invoke();
        button.interactable = wasInteractable;
    }
}
