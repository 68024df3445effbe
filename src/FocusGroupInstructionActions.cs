/*
 * Scripts the instruction demo for a level driven by FocusGroupLevelController. DoInstruction
 * fills the company name into steps 1 and 3, shows an example face, and animates a press and
 * release on the correct button. Step 6 starts reshuffling the level's buttons every shuffleSpeed
 * seconds, until step 7 or CleanUp stops it. CleanUp clears the face, releases the button,
 * reorders the buttons with a true flag, and returns the help button to its Disabled animation.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class FocusGroupInstructionActions : InstructionActions
{
    public Image faceDisplay;
    public Sprite faceSprite;
	public UIButton correctButton;
	public FocusGroupLevelController levelController;
	[Range(0.3f, 2.0f)]
	public float shuffleSpeed;
	public GameObject helpButton;

	public override void Setup()
    {
		faceDisplay.sprite = null;
	}

    public override void DoInstruction(int x, InstructionBox instructionBox)
    {
        switch (x)
        {
            case 1:
			case 3:
				instructionBox.FormatText(companyName);
                break;
            case 4:
                faceDisplay.sprite = faceSprite;
                break;
            case 5:
                correctButton.ShowPressDown();
                break;
            case 6:
                correctButton.ShowPressUp();
				StartCoroutine(ShuffleBoard());
				break;
			case 7:
				StopAllCoroutines();
				helpButton.GetComponent<Animator>().Play("Normal");
				break;
        }
    }

    public override void CleanUp()
    {
		StopAllCoroutines();
        faceDisplay.sprite = null;
        correctButton.ShowPressUp();
		levelController.ShuffleButtonPositions(true);
		helpButton.GetComponent<Animator>().Play("Disabled");
	}

	/// <summary>
	/// Loops forever; only StopAllCoroutines in step 7 or CleanUp ends it.
	/// </summary>
	private IEnumerator ShuffleBoard()
	{
		while (true)
		{
			levelController.ShuffleButtonPositions(false);
			yield return new WaitForSeconds(shuffleSpeed);
		}
	}

}
