/*
 * Runs the touch-screen code-breaker tutorial actions, with DoInstruction receiving a step index.
 * Its cases spin the ring, point an arrow at the stop button on the player's handed side, reset
 * both buttons, open the unlock light and restore the help button. While stopSegNow is set, from
 * step 3 until step 4, OnSegmentOverTarget schedules StopSegShortly. That coroutine presses the
 * handed-side button, stops the ring on the target and plays the stop sound.
 */
using System.Collections;
using UnityEngine;

public class CodeBreakerInstructionActions : InstructionActions
{
    public CodeBreakerLight unlockLight;
    public CodeRing ring;
    public UIButton leftButton;
    public UIButton rightButton;
    public GameObject leftButtonArrow;
    public GameObject rightButtonArrow;
    public bool isLeftHanded;
    public GameCommon.SimpleAudioManager audioManager;
    public AudioClip stopSound;
    public GameObject helpButton;

    private bool stopSegNow;
    private IEnumerator stopSegCoroutine;

    public override void Setup()
    {
        ring.StopSpin();
        stopSegNow = false;
        stopSegCoroutine = null;
    }

    public override void DoInstruction(int x, InstructionBox instructionBox)
    {
        switch (x)
        {
            case 2:
                ring.StartSpin(0.15f, 0.9f);
                break;

            case 3:
                stopSegNow = true;
                if (isLeftHanded)
                {
                    rightButtonArrow.SetActive(false);
                    leftButtonArrow.SetActive(true);
                }
                else
                {
                    rightButtonArrow.SetActive(true);
                    leftButtonArrow.SetActive(false);
                }
                break;

            case 4:
                rightButtonArrow.SetActive(false);
                leftButtonArrow.SetActive(false);
                leftButton.ShowPressUp();
                rightButton.ShowPressUp();
                stopSegNow = false;
                break;

            case 5:
                unlockLight.UpdateState(CodeBreakerLight.State.OPEN);
                break;

            case 7:
                helpButton.GetComponent<Animator>().Play("Normal");
                break;
        }
    }

    public void OnSegmentOverTarget()
    {
        // The null check allows at most one pending stop coroutine at a time.
        if (stopSegNow && stopSegCoroutine == null)
        {
            stopSegCoroutine = StopSegShortly();
            StartCoroutine(stopSegCoroutine);
        }
    }

    public override void CleanUp()
    {
        unlockLight.UpdateState(CodeBreakerLight.State.NORMAL);
        leftButton.ShowPressUp();
        rightButton.ShowPressUp();
        stopSegNow = false;
        stopSegCoroutine = null;
        helpButton.GetComponent<Animator>().Play("Disabled");
    }

    private IEnumerator StopSegShortly()
    {
        yield return new WaitForSeconds(.1f);
        // Re-checks after 0.1 s because the segment may have moved off the target, or step 4 may
        // have cleared stopSegNow, in the meantime.
        if (stopSegNow && ring.isSpinning && ring.isOverTarget())
        {
            (isLeftHanded ? leftButton : rightButton).ShowPressDown();
            ring.StopSpin();
            audioManager.Play(stopSound);
            stopSegNow = false;
            stopSegCoroutine = null;
        }
    }
}
