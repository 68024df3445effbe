/*
 * Runs a scripted tutorial of a balloon-pumping task, where each numbered instruction step
 * inflates the balloon, banks the money built up, or starts a looping pump-and-pop demo. Setup
 * records the balloon's starting scale and hides it. Each pump adds a fixed amount to the scale
 * and relabels the bank button with moneyPerPump times the pump count. CleanUp stops coroutines
 * and tweens, then restores the scale, the counter and both labels. The balloon scale and the pump
 * count are shared across steps, and Setup must run before CleanUp because it is where
 * initialScale is recorded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using GameCommon;
using I18n = GameCommon.I18n;

public class SCBalloonBurstInstructionActions : InstructionActions
{
    public Animator balloonAnimator;
    public SimpleAudioManager audioManager;

    [Header("Sounds")]
    public AudioClip popSound;
    public AudioClip inflateSound;
    public AudioClip bankSound;

    public GameObject balloon;
    /// <summary>
    /// Added to both x and y scale on every pump, and animated over balloonScaleTime seconds.
    /// </summary>
    public float balloonScaleIncrease = .1f;
    public float balloonScaleTime = .05f;

    /// <summary>
    /// Three pumps at 0.05 give 0.15, which the N2 format in buttonText shows as "Exchange for
    /// $0.15".
    /// </summary>
    public float moneyPerPump = .05f;
    [Multiline]
    public string buttonText = "Exchange for ${0:N2}";
    public TextWrapper bankButtonText;
    public TextWrapper bankedText;

    /// <summary>
    /// Captured in Setup and used as the reset target by CleanUp and by each PumpNBurst cycle.
    /// </summary>
    Vector3 initialScale;
    public GameObject helpButton;
    /// <summary>
    /// Pumps since the last bank; steps 5 and 6 raise it, and step 7 and CleanUp set it back to
    /// zero.
    /// </summary>
    int numPumps;

    public override void Setup()
    {
        numPumps = 0;
        // Recorded before any tween runs, so later resets return to the untouched size.
        initialScale = balloon.transform.localScale;
        balloonAnimator.Play("IdleBalloon0");
        balloon.transform.localScale = initialScale;
        // Kept hidden until step 4 turns it on.
        balloon.gameObject.SetActive(false);
    }

    public override void DoInstruction(int x, InstructionBox instructionBox)
    {
        switch (x)
        {
            case 1:
                // Steps 1 and 3 only fill placeholders in the instruction text.
                instructionBox.FormatText(companyName);
                break;

            case 3:
                instructionBox.FormatText(companyNameShort);
                break;

            case 4:  // Turn on balloon
                balloon.gameObject.SetActive(true);
                break;

            case 5:
                // ScaleAdd works relative to the current scale, so repeated pumps add up rather
                // than replace each other.
                iTween.ScaleAdd(balloon, iTween.Hash("x", balloonScaleIncrease, "y", balloonScaleIncrease, "time", balloonScaleTime));
                audioManager.Play(inflateSound);
                ++numPumps;
                // The label shows the running total after this pump.
                bankButtonText.text = I18n.FormatString(buttonText, moneyPerPump * numPumps);
                break;

            case 6:
                // Step 6 repeats the step 5 pump and also applies the emphasis colour to the text.
                instructionBox.FormatText(emphasisColour);
                iTween.ScaleAdd(balloon, iTween.Hash("x", balloonScaleIncrease, "y", balloonScaleIncrease, "time", balloonScaleTime));
                audioManager.Play(inflateSound);
                ++numPumps;
                bankButtonText.text = I18n.FormatString(buttonText, moneyPerPump * numPumps);
                break;

            case 7:     // Demonstrate banking
				// Shows the banked total, then enlarges it to 1.35 to draw attention.
				bankedText.text = I18n.FormatString(I18n._(context: "bblbl", text: "${0:N2}"), moneyPerPump * numPumps);
                iTween.ScaleTo(bankedText.gameObject, iTween.Hash("x", 1.35, "y", 1.35, "time", .75f, "easetype", iTween.EaseType.easeOutCubic));

                // The balloon is faded out rather than deactivated, so PumpNBurst must restore its
                // alpha.
                balloon.GetComponent<Image>().CrossFadeAlpha(0, 1f, false);
                audioManager.Play(bankSound);
                // The button label and the pump count both return to zero, as they would after a
                // real bank.
                bankButtonText.text = I18n.FormatString(buttonText, 0f);
                numPumps = 0;
                break;

            case 8:     // Demonstrate popping
                instructionBox.FormatText(emphasisColour);
                // Shrinks the banked text back to its normal size before the pop demo starts.
                iTween.ScaleTo(bankedText.gameObject, iTween.Hash("x", 1, "y", 1, "time", 1f, "easetype", iTween.EaseType.easeOutCubic));
                // This coroutine loops until step 9 or CleanUp stops it.
                StartCoroutine(PumpNBurst());
                break;

            case 9: // End demo
                StopAllCoroutines();
                break;

            case 11:
                helpButton.GetComponent<Animator>().Play("Normal");
                break;
        }
    }

    public override void CleanUp()
    {
        StopAllCoroutines();
        // Stops any tween still running, so it cannot keep adding scale after the reset below.
        iTween.Stop(balloon);
		bankedText.text = I18n.FormatString(I18n._(context: "bblbl", text: "${0:N2}"), 0f);
        balloon.transform.localScale = initialScale;
        helpButton.GetComponent<Animator>().Play("Disabled");
        numPumps = 0;
        bankButtonText.text = I18n.FormatString(buttonText, moneyPerPump * numPumps);
    }

    /// <summary>
    /// Loops forever: it resets the balloon, pumps 4 times at 0.5 s intervals, pops, waits 0.25 s,
    /// clears the label and waits 0.7 s, so each cycle lasts about 2.95 s. The label shows
    /// moneyPerPump times (i + 1), which is 0.05 through 0.20 at the default rate, and numPumps is
    /// never touched.
    /// </summary>
    IEnumerator PumpNBurst()
    {
        while (true)
        {
            balloonAnimator.Play("IdleBalloon0");
            balloon.transform.localScale = initialScale;
            // A zero-duration cross-fade restores full opacity at once, undoing the fade from step
            // 7.
            balloon.GetComponent<Image>().CrossFadeAlpha(1, 0f, false);
            balloon.gameObject.SetActive(true);
            for (var i = 0; i < 4; ++i)
            {
                iTween.ScaleAdd(balloon, iTween.Hash("x", balloonScaleIncrease, "y", balloonScaleIncrease, "time", balloonScaleTime));
                audioManager.Play(inflateSound);
                bankButtonText.text = I18n.FormatString(buttonText, moneyPerPump * (i + 1));
                yield return new WaitForSeconds(.5f);
            }
            balloonAnimator.Play("PopBalloon0");
            audioManager.Play(popSound);
            yield return new WaitForSeconds(0.25f);
            bankButtonText.text = I18n.FormatString(buttonText, 0f);
            yield return new WaitForSeconds(.7f);
        }
    }
}
