/*
 * Runs step-specific actions for the desktop code-breaker tutorial, with DoInstruction receiving
 * the step index. Its cases spin the ring, show the keyboard UI and demo the stop key, stop the
 * ring, open the unlock light and restore the help button. At step 4 the ring is stopped, and if
 * it is not over the target it respins after half a second. stopSegNow then lets
 * OnSegmentOverTarget schedule a stop just after the segment reaches the target. Setup and CleanUp
 * reset this state around the tutorial.
 */
using System.Collections;
using UnityEngine;

public class CodeBreakerDesktopInstructionActions : InstructionActions
{
    public CodeBreakerLight unlockLight;
    public CodeRing ring;
    public GameObject desktopUI;
    public GameCommon.SimpleAudioManager audioManager;
    public AudioClip stopSound;
    public GameObject helpButton;
    public KeyboardKey stopKeyboardKey;

    private bool stopSegNow;
    private bool waitingForAnimation;
    private IEnumerator stopSegCoroutine;

    public override void Setup()
    {
        this.stopKeyboardKey.Disabled = true;
        this.desktopUI.SetActive(false);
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
                this.desktopUI.SetActive(true);

                // Screen taps are turned off while the stop-key demo runs and are turned back on
                // at step 4.
                this.GetComponent<InstructionController>().AllowScreenTap = false;
                this.StartCoroutine(this.stopKeyboardKey.StartDemo(0.4f));
                this.StartCoroutine(WaitForKeyboardKey(KeyCode.Space));
                break;

            case 4:
                ring.StopSpin();
                if (!ring.isOverTarget())
                {
                    StartCoroutine(ShowCorrectStopPositionAfterShortBreak());
                }
                GetComponent<InstructionController>().ContinueInstructions = false;

                this.stopKeyboardKey.StopDemo();
                this.GetComponent<InstructionController>().AllowScreenTap = true;
                break;

            case 5:
                this.stopKeyboardKey.StopDemo();
                break;

            case 6:
                unlockLight.UpdateState(CodeBreakerLight.State.OPEN);
                break;
			
            case 8:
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
        stopSegNow = false;
        stopSegCoroutine = null;
        helpButton.GetComponent<Animator>().Play("Disabled");
        this.desktopUI.SetActive(false);
    }

    private IEnumerator StopSegShortly()
    {
        yield return new WaitForSeconds(.1f);
        // Re-checks after 0.1 s because the segment may have left the target or the ring may have
        // stopped in the meantime. On success, the key demo plays with no delay, and clearing
        // stopSegNow makes the stop happen only once.
        if (stopSegNow && ring.isSpinning && ring.isOverTarget())
        {
            ring.StopSpin();
            StartCoroutine(this.stopKeyboardKey.StartDemo(0f));
            audioManager.Play(stopSound);
            stopSegNow = false;
            stopSegCoroutine = null;
        }
    }

    private IEnumerator ShowCorrectStopPositionAfterShortBreak()
    {
        yield return new WaitForSeconds(.5f);
        ring.StartSpin(0.15f, 0.9f);
        stopSegNow = true;
    }
}
