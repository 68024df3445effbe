using System.Collections;
using UnityEngine;

// What a level's instruction pages do besides showing their text; it sits beside the InstructionController that calls it.
public abstract class InstructionActions : MonoBehaviour
{
    public string companyName;
    public string companyNameShort;
    [Tooltip("A rich-text colour, e.g. #F7A800, for the pages' <color={0}> tags")]
    public string emphasisColour;

    public abstract void Setup();

    public abstract void DoInstruction(int x, InstructionBox instructionBox);

    public abstract void CleanUp();

    // Goes on to the next page when the key is pressed (not a press of this frame).
    protected IEnumerator WaitForKeyboardKey(KeyCode key)
    {
        yield return null;
        yield return new WaitUntil(() => Input.GetKeyDown(key));
        GetComponent<InstructionController>().ContinueInstructions = true;
    }
}
