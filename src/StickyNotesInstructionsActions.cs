/*
 * Drives the visual demonstration that goes with the numbered instruction steps of the sticky
 * notes task. Setup disables the help button and fades the item container in, and CleanUp fades it
 * back out and resets the button states. DoInstruction reacts to steps 4, 5, 8 and 9 and ignores
 * the rest: it cycles a highlight over the triangles, then shows the example answer, then flashes
 * the timer text, then restores the timer and enables help. Step 8 saves the timer animation's
 * colour and frame rate into private fields, and step 9 reads them back, so step 9 relies on step
 * 8 having run first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StickyNotesInstructionsActions : InstructionActions
{
    public CanvasGroup itemContainer;
    public float itemFadeTime;
    public StickyNotesAnswerButton correctAnswerButton;
    public Image[] wanderingTriangles;
    public Image answerTriangleImage;
    public Button helpButton;

    [Tooltip("Colour to use when showing the example pattern")]
    public Color exampleColour;

    public GameCommon.UIAnimateGraphicColor timerTextAnimation;

    [Tooltip("Colour to flash the timer text when emphesising it")]
    public Color timerTextFlashColour;

    public GameObject okButton;

    private Color originalTimerTextColour;

    private float originalTimerTextFrequency;

    public override void Setup()
    {
        helpButton.GetComponent<Animator>().Play("Disabled");

        StartCoroutine(ShowItems());
    }

    public override void DoInstruction(int instruction, InstructionBox instructionBox)
    {
        switch (instruction)
        {
            case 4:
                StartCoroutine(HighlightTriangle());

                break;

            case 5:
                //Show OK button
                okButton.SetActive(true);

                // Stops the endless HighlightTriangle loop from step 4, and any fade still running
                // from Setup. Without this the loop would keep recolouring the triangles after the
                // example is shown. The loop may stop while one triangle is lit, so all four are
                // reset to white.
                StopAllCoroutines();
                for (int i = 0; i < 4; i++)
                {
                    wanderingTriangles[i].color = Color.white;
                }

                answerTriangleImage.color = exampleColour;
                correctAnswerButton.SetHighlighted();

                break;

            case 8:
                okButton.SetActive(false);
                answerTriangleImage.color = Color.white;
                correctAnswerButton.SetNormal();

                // Keeps the first colour and the frame rate so step 9 can put them back. If step 9
                // runs without step 8, it restores the fields' default values instead.
                originalTimerTextColour = timerTextAnimation.colors[0];
                originalTimerTextFrequency = timerTextAnimation.framesPerSecond;

                timerTextAnimation.framesPerSecond = 3.0f;
                timerTextAnimation.colors[0] = timerTextFlashColour;
                timerTextAnimation.enabled = true;

                break;

            case 9:
                timerTextAnimation.enabled = false;
                timerTextAnimation.framesPerSecond = originalTimerTextFrequency;
                // Turning the animation off leaves the text in whatever colour it last showed, so
                // the colour is forced back to white here.
                timerTextAnimation.GetComponent<GameCommon.TextWrapper>().color = Color.white;
                timerTextAnimation.colors[0] = originalTimerTextColour;

                helpButton.GetComponent<Animator>().Play("Normal");
                break;
        }
    }

    public override void CleanUp()
    {
        StartCoroutine(HideItems());
        correctAnswerButton.SetNormal();
        helpButton.GetComponent<Animator>().Play("Disabled");
    }

    private IEnumerator ShowItems()
    {
        foreach (float v in GameCommon.LerpUtils.LerpOverTime(itemFadeTime))
        {
            itemContainer.alpha = v;
            yield return new WaitForFixedUpdate();
        }
    }

    private IEnumerator HideItems()
    {
        foreach (float v in GameCommon.LerpUtils.LerpOverTime(itemFadeTime))
        {
            // Reverses ShowItems by subtracting each interpolation value from full opacity.
            itemContainer.alpha = 1f - v;
            yield return new WaitForFixedUpdate();
        }
    }

    private IEnumerator HighlightTriangle()
    {
        // Runs until StopAllCoroutines is called at step 5 or the object is disabled. Each of the
        // first four triangles is lit for 0.7 seconds in turn, so one full cycle takes 2.8
        // seconds.
        while (true)
        {
            for (int i = 0; i < 4; i++)
            {
                wanderingTriangles[i % 4].color = exampleColour;
                yield return new WaitForSeconds(0.7f);
                wanderingTriangles[i % 4].color = Color.white;
            }
        }
    }
}
