/*
 * Drives the research-test tutorial around an example comprehension question. Setup passes each UI
 * element's getter, setter and a starting value to one StateRestorer, so the passage, question,
 * timer and answer areas start empty, faded or dimmed. DoInstruction then reveals these parts one
 * step at a time as the instruction index rises. CleanUp calls Restore on that same StateRestorer
 * before resetting the buttons and the answer modal, so Setup must have run first. While step 6 is
 * shown, a looping coroutine held in animationCoro presses the page buttons so the passage flips
 * between pages.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using GameCommon;
using GameCommon.Aptitude;
using GameCommon.Dialogs;

public class SCResearchInstructionActions : InstructionActions {
  public Button helpButton;
  public PaginatedPassage passage;
  public UIDimmable passageDimmable;
  public UIButton pageUpButton;
  public UIDimmable pageUpDimmable;
  public UIButton pageDownButton;
  public UIDimmable pageDownDimmable;
  public UIDimmable pageIndicatorDimmable;
  public TextWrapper questionContentText;
  public UIDimmable questionDimmable;
  public TextWrapper questionNumberText;
  public UIDimmable questionNumberDimmable;
  public ProgressIndicator questionNumberProgress;
  public TextWrapper timeRemainingText;
  public UIDimmable timeRemainingDimmable;
  public ProgressIndicator timeRemainingProgress;
  public EventSystem eventSystem;
  public VerbalReasoningComprehension exampleQuestion;

  /// <summary>
  /// Composite format with {0} as the statement number and {1} as the total; step 7 passes 1 and 10
  /// through I18n.FormatString.
  /// </summary>
  public string exampleQuestionNumberText = "Statement {0}/{1}";
  /// <summary>
  /// Used in step 13 to turn the level's item count into a passage count, and shown there as the
  /// number of statements per passage.
  /// </summary>
  public int questionsPerPassage = 4;
  public float dimAmount = 0.5f;

  [Header("Answers Modal")]
  public Modal answermodal;
  public Button answerButton;
  public UIDimmable answerDimmable;
  public Button confirmButton;
  
  /// <summary>
  /// Non-null only while the page animation runs; Start and Stop keep it in step with the
  /// coroutine.
  /// </summary>
  private Coroutine animationCoro;
  private SessionInfo.LevelInfo levelInfo;
  private StateRestorer state = new StateRestorer ();
  
  public override void Setup () {
    // May be null, in which case the timer and the item count fall back to defaults further down.
    levelInfo = SessionInfo.instance.GetLevelInfo ("research");

    state.SaveInteractable (helpButton, false);

    state.Save<string> (
      () => passage.passageContent,
      (v) => passage.passageContent = v,
      string.Empty
    );
    state.Save<float> (
      () => passage.passageFade,
      (v) => passage.passageFade = v,
      0f
    );
    state.SaveDimAmount (passageDimmable, dimAmount);
    state.SaveDimAmount (pageUpDimmable, dimAmount);
    state.SaveDimAmount (pageDownDimmable, dimAmount);
    state.SaveDimAmount (pageIndicatorDimmable, dimAmount);

    state.SaveText (questionContentText, string.Empty);
    state.SaveAlpha (questionContentText, 0f);
    state.SaveText (questionNumberText, string.Empty);
    state.SaveAlpha (questionNumberText, 0f);
    state.Save<float> (
      () => questionNumberProgress.progress,
      (v) => questionNumberProgress.progress = v,
      0f
    );
    state.SaveDimAmount (questionNumberDimmable, dimAmount);

    // Falls back to 600 seconds when there is no level info, which gives the text 10:00 (600 / 60
    // = 10, 600 % 60 = 0). The int cast truncates fractions, so 95.7 seconds shows 01:35.
    float totalSeconds = levelInfo != null ? levelInfo.totalSeconds : 600;
    state.SaveText (timeRemainingText, string.Format (
      "{0:d2}:{1:d2}",
      (int)totalSeconds / 60,
      (int)totalSeconds % 60
    ));
    state.Save<float> (
      () => timeRemainingProgress.progress,
      (v) => timeRemainingProgress.progress = v,
      0f
    );
    state.SaveDimAmount (timeRemainingDimmable, dimAmount);

    // Saved so CleanUp turns the EventSystem back on even if the tutorial ends between steps 9 and
    // 16, the span in which UI input is switched off.
    state.SaveEnabled (eventSystem, true);
    state.SaveDimAmount (questionDimmable, dimAmount);
    state.SaveDimAmount (answerDimmable, dimAmount);
    state.Save (
      () => answerButton.interactable,
      (v) => answerButton.interactable = v,
      false
    );
  }
  
  /// <summary>
  /// x is the instruction step, and steps without a case do nothing here. The cases build on one
  /// another in ascending order: for example, step 7 stops the animation that step 6 started.
  /// </summary>
  public override void DoInstruction (int x, InstructionBox instructionBox) {
    switch (x) {
      case 2:
        instructionBox.FormatText (true, companyName);
        break;
      case 5:
        // Shows the example passage fully faded in and undimmed, so it stands out while the other
        // elements remain dimmed.
        passage.passageContent = exampleQuestion.passageText;
        passage.passageFade = 1f;
        passageDimmable.dimAmount = 0f;
        break;
      case 6:
        StartPageButtonAnimation ();
        pageUpDimmable.dimAmount = 0f;
        pageDownDimmable.dimAmount = 0f;
        pageIndicatorDimmable.dimAmount = 0f;
        break;
      case 7:
        // Stopped before the question appears so the passage stops flipping, and both buttons are
        // left showing released.
        StopPageButtonAnimation ();
        questionContentText.text = exampleQuestion.questionText;
        FadeUtils.SetFade (questionContentText, 1f);
        questionNumberText.text = I18n.FormatString (exampleQuestionNumberText, true, 1, 10);
        FadeUtils.SetFade (questionNumberText, 1f);
        // 0.1 matches the 1 of 10 shown in the statement number.
        questionNumberProgress.progress = 0.1f;
        questionDimmable.dimAmount = 0f;
        break;
      case 8:
        answerDimmable.dimAmount = 0f;
        break;
      case 9:
        instructionBox.FormatText (emphasisColour);
        answermodal.ShowModalWindow ();
        // Turning off the EventSystem blocks all UI input while the modal is explained, until step
        // 16 turns it back on.
        eventSystem.enabled = false;
        break;
      case 10:
        instructionBox.FormatText (emphasisColour);
        break;
      case 11:
        instructionBox.FormatText (emphasisColour);
        break;
      case 12:
        confirmButton.gameObject.SetActive (true);
        instructionBox.FormatText (emphasisColour);
        break;
      case 13:
        answermodal.HideModalWindow ();
        // With no level info, totalItems is 0 and the passage count reads zero. Otherwise the
        // count is ceil(totalItems / questionsPerPassage): 30 items at 4 per passage gives
        // ceil(7.5) = 8. The float cast prevents integer division, which would give 7.
        int totalItems = levelInfo != null ? levelInfo.totalItems : 0;
        instructionBox.FormatText (
          emphasisColour,
          StringUtils.WordIfSmall (Mathf.CeilToInt (totalItems / (float)questionsPerPassage), null, I18n.cultureInfo),
          StringUtils.WordIfSmall (questionsPerPassage, null, I18n.cultureInfo)
        );
        break;
      case 14:
        instructionBox.FormatText (emphasisColour);
        break;
      case 15:
        timeRemainingDimmable.dimAmount = 0f;
        timeRemainingProgress.progress = 0f;
        break;
      case 16:
        // Plays the help button's Normal animator state; CleanUp plays Disabled on the same
        // animator.
        helpButton.GetComponent<Animator> ().Play ("Normal");
        eventSystem.enabled = true;
        break;
    }
  }
  
  public override void CleanUp () {
    // Restore comes first so every value saved in Setup is back before the buttons and the modal
    // are reset by hand.
    state.Restore ();
    helpButton.GetComponent<Animator> ().Play ("Disabled");
    pageUpButton.ShowPressUp ();
    pageDownButton.ShowPressUp ();
    // Ends the page animation if it is still running, for example when the tutorial is left during
    // step 6.
    StopPageButtonAnimation ();
    answermodal.HideModalWindow ();
    answermodal.ResetTriggerAndModal ();
  }

  /// <summary>
  /// Loops until stopped. It waits 0.5 s, shows page down pressed for 0.2 s and turns to page 1,
  /// then waits 2 s. It then shows page up pressed for 0.2 s, goes back to page 0 and waits 2 s, so
  /// each cycle after the first delay takes 4.4 s.
  /// </summary>
  private IEnumerator PageButtonAnimation () {
    yield return new WaitForSeconds (0.5f);
    while (true) {
      pageDownButton.ShowPressDown ();
      yield return new WaitForSeconds (0.2f);
      pageDownButton.ShowPressUp ();
      passage.ChangePage (1);
      yield return new WaitForSeconds (2f);
      pageUpButton.ShowPressDown ();
      yield return new WaitForSeconds (0.2f);
      pageUpButton.ShowPressUp ();
      passage.ChangePage (0);
      yield return new WaitForSeconds (2f);
    }
  }

  private void StartPageButtonAnimation () {
    // Stops any running loop first so two animations never press the buttons at once.
    if (animationCoro != null) StopPageButtonAnimation ();
    animationCoro = StartCoroutine (PageButtonAnimation ());
  }

  private void StopPageButtonAnimation () {
    // Returns early when nothing is running, so step 7 and CleanUp can call it whether or not step
    // 6 ran.
    if (animationCoro == null) return;
    StopCoroutine (animationCoro);
    // The coroutine may be stopped halfway through a press, which would leave a button drawn
    // pressed without these calls.
    pageUpButton.ShowPressUp ();
    pageDownButton.ShowPressUp ();
    animationCoro = null;
  }
}
