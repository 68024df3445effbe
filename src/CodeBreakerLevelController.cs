/*
 * Runs a lock-cracking game level as one long coroutine. The player must stop a spinning ring
 * while it overlaps a target, five digits per lock and four locks in all. GameSequence drives
 * everything. It sets up audio, instructions and the choice of hand, then loops over rounds. For
 * each digit it starts a CodeRing spin and polls the shared result field until ButtonPressed
 * (button or Space) or the quit dialog sets it. A miss restarts the round from the first lock.
 * Finishing or quitting ends the loop, and the furthest digit reached and whether all locks opened
 * are turned into score items for DoLevelEnd.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using GameCommon;
using GameCommon.Dialogs;

[RequireComponent(typeof(SCCodeBreakerLevelAnimations))]
public class CodeBreakerLevelController : PersonalityGameLevel {
  [System.Serializable]
  public class Stage {
    [Range(0.0f, 1.0f)]
    public float size;
    [Range(0.0f, 1.0f)]
    public float speed;
    public CodeRing.Pattern pattern;
    public CodeRing.Direction direction;
    [Range(0, 10)]
    public int digit;
  }

  private enum Result { HIT, MISS, QUIT };

  [HideInInspector]
  public readonly int NUM_CODES = 4;
  [HideInInspector]
  public readonly int NUM_DIGITS = 5;

  [Header("Game settings")]
  public Stage[] stages;


  [Header("Object references")]
  public GameObject pleaseWaitText;
  public CodeRing codeRing;
  public Button leftButton;
  public Button rightButton;
  public Button quitButton;
  public YesNoDialog quitDialog;
  public MessageDialog endSummaryDialog;
  public BinaryChoiceDialog dominantHandDialog;
  public CodeDigitsDisplay digitsDisplay;
  public CodeBreakerLight[] lockLights;
  public EventSystem evSystem;
  public InstructionController instructions;
  public InstructionController quitInstructions;
  public ScreenFade screenFade;
  public Button helpButton;

  [Header("Desktop Items")]
  public GameObject desktopUI;
  public InstructionController desktopInstructions;
  public InstructionController desktopQuitInstructions;

  [Header("Sounds")]
  [Range(0, 1)]
  public float backgroundVolume;
  public AudioClip backgroundSound;
  public SimpleAudioManager audioManager;

  private GameMetricsApi.IAPI api;
  /// <summary>
  /// Null while a digit is in play. ButtonPressed or the quit dialog sets it, and GameSequence
  /// polls it to continue.
  /// </summary>
  private Result? result = null;
  /// <summary>
  /// Reset to zero at the start of each digit and logged once the digit is resolved.
  /// </summary>
  private int timesOverTarget;

  /// <summary>
  /// Starts as rightButton. On touch devices it becomes the button for the chosen hand. On desktop
  /// it stays rightButton with its object hidden, so Space still passes the checks in
  /// ButtonPressed.
  /// </summary>
  private Button button; //Placeholder for left/right button reference

  private bool animating;
  private bool openedAllLocks = false;

  private SCCodeBreakerLevelAnimations levelAnimator;

  public override void Start() {
    base.Start();
    // The coroutine starts before levelAnimator is assigned below. It only uses the animator once
    // digits are played, by which point Start has finished.
    StartCoroutine(GameSequence());

    if (DeviceUtils.IsDesktopOS()) {
      // On desktop the on-screen keys stay disabled until GameSequence re-enables them after the
      // instructions.
      KeyboardKey[] keys = desktopUI.GetComponentsInChildren<KeyboardKey>();
      foreach (KeyboardKey key in keys) {
        key.Disabled = true;
      }
    }

    levelAnimator = GetComponent<SCCodeBreakerLevelAnimations>();
  }

  public void Update() {
    if (Input.GetKeyDown(KeyCode.Space)) {
      ButtonPressed();
    }
  }

  public void OverTarget() {
    // Counts entries into the target region during the current digit.
    timesOverTarget++;
  }

  public void ButtonPressed() {
    // Ignores presses while controls are locked, for example during animations, dialogs or help.
    if (!button || !button.interactable) {
      return;
    }
    if (codeRing.isSpinning) {
      // StopSpin freezes the ring at its last computed angle and reports overlap, which becomes
      // HIT or MISS for the polling loop in GameSequence.
      result = (codeRing.StopSpin() ? Result.HIT : Result.MISS);
    }
  }

  public void QuitButtonPressed() {
    // All controls are locked while the dialog is open. Choosing yes leaves them locked and sets
    // QUIT, which ends the digit's polling loop; choosing no restores them.
    helpButton.interactable = false;
    button.interactable = false;
    quitButton.interactable = false;
    api.Log("showskipdialog", levelId);
    StartCoroutine(quitDialog.DisplayChoice((bool choice) => {
      if (choice) {
        api.Log("skipyes", levelId);
        result = Result.QUIT;
      } else {
        api.Log("skipno", levelId);
        quitButton.interactable = true;
        button.interactable = true;
        helpButton.interactable = true;
      }
    }, I18n._("msg", "Are you sure you want to end the task? You will not be able to revisit it later.")));
  }

  public IEnumerator GameSequence() {

    audioManager.PlayFancy(
      sound: backgroundSound,
      volume: backgroundVolume,
      loop: true
    );

    //Start game
    yield return StartCoroutine(DoLevelStart());

    // The metrics API is only assigned after level start, so logging from QuitButtonPressed works
    // only once this point is reached.
    api = SCAPI.personalityInstance;

    StartCoroutine(AudioUtils.FadeAudioIn(1.0f));

    //Set button up to work for a right-handed user unless we're on desktop.
    if (!DeviceUtils.IsDesktopOS()) {
      rightButton.gameObject.SetActive(true);
    }
    leftButton.gameObject.SetActive(false);


    leftButton.interactable = false;
    rightButton.interactable = false;
    button = rightButton;
    openedAllLocks = false;
    // An index of -1 shows every digit as "_". The next Display call then reveals the first stage
    // digit, highlighted.
    digitsDisplay.Display(new int[NUM_DIGITS], -1);

    quitButton.gameObject.SetActive(false);
    quitButton.GetComponentInChildren<Button>().interactable = false;
    digitsDisplay.Display(new int[] { stages[0].digit, 0, 0, 0, 0 }, 0);

    yield return StartCoroutine(screenFade.FadeIn());

    if (!DeviceUtils.IsDesktopOS()) {
      yield return StartCoroutine(instructions.ShowInstructions("codebreaker"));
    }
    else {
      yield return StartCoroutine(desktopInstructions.ShowInstructions("codebreaker"));
    }

    if (!DeviceUtils.IsDesktopOS()) {
      //Option for left/right
      rightButton.gameObject.SetActive(false);
      leftButton.gameObject.SetActive(false);
      // DisplayChoice reports an int that is converted to bool, so any nonzero choice selects the
      // right button. The two extra callbacks preview the left and right button while choosing.
      // Both buttons are then hidden and only the chosen one is shown.
      bool rightHanded = false;
      yield return StartCoroutine(dominantHandDialog.DisplayChoice(
        (int choice) => {
          rightHanded = Convert.ToBoolean(choice);
        },
        () => {
          leftButton.gameObject.SetActive(true);
          rightButton.gameObject.SetActive(false);
        },
        () => {
          leftButton.gameObject.SetActive(false);
          rightButton.gameObject.SetActive(true);
        }
      ));
      rightButton.gameObject.SetActive(false);
      leftButton.gameObject.SetActive(false);
      button = (rightHanded ? rightButton : leftButton);
      button.gameObject.SetActive(true);
    }
    else {
      leftButton.gameObject.SetActive(false);
      rightButton.gameObject.SetActive(false);
      desktopUI.SetActive(true);
      KeyboardKey[] keys = desktopUI.GetComponentsInChildren<KeyboardKey>();
      foreach (KeyboardKey key in keys) {
        key.Disabled = false;
      }
    }

    helpButton.interactable = true;
    button.interactable = true;
    quitButton.GetComponentInChildren<Button>().interactable = true;


    //Stop any spins
    codeRing.StopSpin();

    codeRing.StartSpin(stages[0].speed, stages[0].size, stages[0].pattern, stages[0].direction, stages[0].digit);

    int attemptNumber = 0;
    int maxStageReached = 0;

    evSystem.enabled = true;

    // Each pass is one attempt at all four locks. A MISS falls through both checks at the bottom
    // and starts another pass, with every light reset to NORMAL.
    while (true) {
      for (int i = 0; i < NUM_CODES; i++) {
        lockLights[i].UpdateState(CodeBreakerLight.State.NORMAL);
      }

      attemptNumber++;
      api.Log("newround", levelId, attemptNumber);

      //Do each lock level.
      for (int currentCode = 0; currentCode < NUM_CODES; currentCode++) {
        //Do each digit level.
        int[] codeDigits = new int[NUM_DIGITS];
        for (int d = 0; d < NUM_DIGITS; d++) {
          // Collects the five digits of this lock so the display can reveal them one by one as
          // currentDigit advances.
          codeDigits[d] = stages[(currentCode * NUM_DIGITS) + d].digit;
        }

        for (int currentDigit = 0; currentDigit < NUM_DIGITS; currentDigit++) {
          timesOverTarget = 0;
          result = null;
          Stage stage = stages[(currentCode * NUM_DIGITS) + currentDigit];
          digitsDisplay.Display(codeDigits, currentDigit);

          codeRing.StartSpin(stage.speed, stage.size, stage.pattern, stage.direction, stage.digit);

          // Only at the start of the second attempt, that is after the first miss, is the quit
          // button revealed, with its own instructions. Controls stay locked until those
          // instructions are done.
          if (attemptNumber == 2 && currentCode == 0 && currentDigit == 0) {
            if (DeviceUtils.IsDesktopOS()) {
              DisableOnScreenKeyboardPress();
            }

            button.interactable = false;
            quitButton.interactable = false;

            yield return StartCoroutine(screenFade.FadeIn());
            quitButton.gameObject.SetActive(true);

            if (DeviceUtils.IsDesktopOS()) {
              yield return StartCoroutine(desktopQuitInstructions.ShowInstructions("codebreaker"));
            }
            else {
              yield return StartCoroutine(quitInstructions.ShowInstructions("codebreaker"));
            }
            helpButton.GetComponent<HelpButton>().instructionMaxNum = -1;

            quitButton.interactable = true;
            button.interactable = true;
            helpButton.interactable = true;

            if (DeviceUtils.IsDesktopOS()) {
              EnableOnScreenKeyboardPress();
            }

          }
          else {
            button.interactable = true;
            helpButton.interactable = true;
            quitButton.interactable = true;
            // After a reset animation the screen may not be faded in, so it fades back in only
            // when needed.
            if (!screenFade.fadedIn) {
              yield return StartCoroutine(screenFade.FadeIn());
            }
          }

          while (result == null) {
            // Waits a physics step at a time. This is the same rate at which CodeRing updates its
            // angle.
            yield return new WaitForFixedUpdate();
          }

          button.interactable = false;
          quitButton.interactable = false;

          api.Log("timesovertarget", levelId, timesOverTarget);

          // This is a 1-based overall stage number. For example, lock 2, digit 3 gives 2*5+3+1 =
          // 14. maxStageReached keeps the highest stage hit across all attempts.
          int thisDigitStage = (currentCode * NUM_DIGITS) + currentDigit + 1;

          if (result == Result.HIT) {
            api.Log("gaugehit", levelId, thisDigitStage);
            if (thisDigitStage > maxStageReached) {
              maxStageReached = thisDigitStage;
            }

            yield return StartCoroutine(levelAnimator.CorrectDigitAnimation(currentCode, currentDigit));

          }
          else if (result == Result.MISS) {

            helpButton.interactable = false;

            // Marks the locks already opened in this attempt (the indices below currentCode) as
            // errors, since the attempt restarts from lock 0.
            for (int i = currentCode - 1; i >= 0; i--) {
              lockLights[i].UpdateState(CodeBreakerLight.State.ERROR);
            }

            // Logs the number of stages completed before the missed one.
            api.Log("gaugemiss", levelId, thisDigitStage - 1);

            yield return StartCoroutine(levelAnimator.ResetLockAnimation());

            // Leaves only the digit loop. The check after it also leaves the lock loop.
            break;
          }
          else if (result == Result.QUIT) {
            break;
          }
        }

        if (result == Result.MISS || result == Result.QUIT) {
          break;
        }

        lockLights[currentCode].UpdateState(CodeBreakerLight.State.OPEN);

        // On the last lock the controls are hidden for good. result is still HIT, so the summary
        // below shows the success message.
        if (currentCode == NUM_CODES - 1) {
          button.gameObject.SetActive(false);
          quitButton.gameObject.SetActive(false);
          yield return StartCoroutine(levelAnimator.OpenAllLocksAnimation());
        }
        else {
          yield return StartCoroutine(levelAnimator.OpenSingleLockAnimation(currentCode));
        }
      }



      if (result == Result.HIT) {
        yield return StartCoroutine(endSummaryDialog.DisplayMessage(
            string.Format(I18n._("msg", "You opened all the locks! Congratulations, well done!"))
        ));
        openedAllLocks = true;
        break;
      }
      else if (result == Result.QUIT) {
        string message;
        // A value of at least NUM_DIGITS means the whole first lock was completed in some attempt.
        if (maxStageReached >= NUM_DIGITS) {
          message = I18n.FormatString(I18n._("msg", "You didn't manage to open all the locks, but you did complete <b>{0}</b> code digits.\n\nWell done!"), maxStageReached);
        }
        else {
          message = I18n.FormatString(I18n._("msg", "Sorry, you didn't manage to open any locks."));
        }
        yield return StartCoroutine(endSummaryDialog.DisplayMessage(message));
        break;
      }
    }

    StartCoroutine(AudioUtils.FadeAudioOut(1.0f));

    yield return StartCoroutine(screenFade.FadeOut());

    //Score
    int openedBonus = 250;
    // With 4 locks and 5 digits this is 250 / 20 = 12.5 points per digit. For example, reaching
    // stage 14 scores (int)175 = 175, and reaching all 20 scores the full 250.
    float perDigitBonus = (float)openedBonus / (float)(NUM_CODES * NUM_DIGITS);

    List<SessionInfo.LevelScoreItem> scoreItems = new List<SessionInfo.LevelScoreItem>() {
    new SessionInfo.LevelScoreItem() {
        name = I18n._("lbl", "Task Complete"),
        quantityHundredths = null,
        score = 500
    },
    new SessionInfo.LevelScoreItem() {
        name = I18n._("lbl", "All Locks Open"),
        quantityHundredths = null,
        score = (openedAllLocks ? openedBonus : 0)
    },
    new SessionInfo.LevelScoreItem() {
        name = I18n._("lbl", "Furthest Digit Reached"),
        quantityHundredths = maxStageReached * 100,
        score = (int)(perDigitBonus * maxStageReached)
    }
    
    };

    yield return StartCoroutine(DoLevelEnd(pleaseWaitText, scoreItems));
  }

  public void OnHelpPressed() {
    // Help locks the digit controls and on-screen keys until OnHelpDismissed restores them.
    if (DeviceUtils.IsDesktopOS()) {
      DisableOnScreenKeyboardPress();
    }
    button.interactable = false;
    quitButton.interactable = false;
  }

  public void OnHelpDismissed() {
    button.interactable = true;
    quitButton.interactable = true;
    if (DeviceUtils.IsDesktopOS()) {
      EnableOnScreenKeyboardPress();
    }
  }

  private void AnimationComplete() {
    animating = false;
  }

  private void DisableOnScreenKeyboardPress() {
    KeyboardKey[] keys = desktopUI.GetComponentsInChildren<KeyboardKey>();
    foreach (KeyboardKey key in keys) {
      key.Disabled = true;
    }
  }

  private void EnableOnScreenKeyboardPress() {
    // Unlike the disable path, this also makes the desktop UI visible.
    desktopUI.SetActive(true);
    KeyboardKey[] keys = desktopUI.GetComponentsInChildren<KeyboardKey>();
    foreach (KeyboardKey key in keys) {
      key.Disabled = false;
    }
  }
}
