/*
 * Runs a sequence-recall level. Brochures are marked one at a time as included or excluded, and
 * the player must then tap the included ones in the same order. GameSequence shows instructions
 * and plays two parts through GamePart, the first with no distractors and the second with
 * numDistractors, then turns each part's count of correct sequences into score items. GamePart
 * lengthens the sequence after each success and stops past maxSequenceLength or after
 * maxConsecutiveFailures failures in a row. BrochureTapped and the help callbacks feed input
 * through userResponse and the interaction flag, which GamePart polls and toggles.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using GameCommon;
using GameCommon.Animations;
using GameCommon.Dialogs;

[RequireComponent(typeof(SCPromotionalLevelAnimations))]
public class PromotionalLevelController : PersonalityGameLevel
{
    /// <summary>
    /// Builds one sequence from a count of regular items, a count of distractor items, a cap on
    /// distractors in a row and the number of brochures to choose from.
    /// </summary>
    public delegate List<PromotionalSequenceItem> SequenceFactory(int numRegularItems, int numDistractorItems, int maxConsecutiveDistractors, int numBrochures);

    [Header("Psych Values")]
    public int maxConsecutiveFailures = 2;
    public int minSequenceLength = 3;
    public int maxSequenceLength = 12;
    public int sequenceIncrease = 1;
    public int numDistractors = 3;
    public float endTimeoutSeconds = 1.0f;


    [Header("Other Config")]
    public float preSequencePause = 2;
    [Tooltip("Time to wait after the player has finihsed entering a sequence")]
    public float postAnswerPause = 2;
    public float sequenceItemPause = 0.75f;
    public float postSequenceItemPause = 0.3f;
    /// <summary>
    /// Default generator; any method matching SequenceFactory can replace it.
    /// </summary>
    public SequenceFactory sequenceFactory = new SequenceFactory(new PromotionalSequenceFactory().Generate);
    public Color brochureSequenceFadeColor = new Color(0.2f, 0.2f, 0.2f, 1);

    [Header("Object references")]
    [Tooltip("The move time of the animating boxes")]
    public Button[] brochures;
    public GameObject loadingIndicator;
    public InstructionController instructionController;
    public InstructionController desktopInstructionController;
    public ScreenFade screenFade;
    public GameObject[] boxes;
    public Image frame;
    public Image background;
    public GameObject cross;
    public HelpButton helpButton;

    [Header("Audio")]
    [Range(0, 1)]
    public float backgroundVolume;
    public AudioClip backgroundSound;
    public AudioClip clickSound;
    public SimpleAudioManager audioManager;

    /// <summary>
    /// Colour indices passed to UIPunchColourAnim for a tap, a correct sequence and an incorrect
    /// one.
    /// </summary>
    private const int BROCHURE_COLOUR_NUM_TAP = 0;
    private const int BROCHURE_COLOUR_NUM_CORRECT = 1;
    private const int BROCHURE_COLOUR_NUM_INCORRECT = 2;

    private bool allowInteraction = false;
    private GameMetricsApi.IAPI api;
    /// <summary>
    /// Index of the brochure tapped last; null while a tap is awaited.
    /// </summary>
    private int? userResponse;
    private bool helpShowing;
    private SCPromotionalLevelAnimations levelAnimations;

    public override void Start()
    {
        base.Start();
        levelAnimations = GetComponent<SCPromotionalLevelAnimations>();
        StartCoroutine(GameSequence());
        // GameSequence changes this to -1 once the part II instructions have been shown.
        helpButton.instructionMaxNum = 3;
    }

    public void BrochureTapped(int number)
    {
        // Taps are ignored outside answer phases, including while help is open.
        if (allowInteraction)
        {
            api.Log("button_select", levelId, number);
            // Setting userResponse is what releases the wait loops in GamePart.
            userResponse = number;
            var cross = brochures[number].transform.GetChild(0).gameObject;
            cross.SetActive(true);
            var anim = brochures[number].GetComponentInChildren<UIPunchColourAnim>();
            StartCoroutine(anim.Animate(BROCHURE_COLOUR_NUM_TAP, BROCHURE_COLOUR_NUM_TAP, true));
        }
    }

    public void HelpStarted()
    {
        DisableInteraction();
        helpShowing = true;
    }

    public void HelpEnded()
    {
        helpShowing = false;
        EnableInteraction();
    }

    public void FadeLevel()
    {
        // Fades the frame in and dims the background and boxes while a sequence plays; UnFadeLevel
        // reverses each of these changes.
        frame.CrossFadeAlpha(1.0f, 0.5f, false);
        background.CrossFadeAlpha(0.7f, 0.3f, false);
        foreach (var box in boxes)
        {
            box.GetComponent<Image>().CrossFadeColor(new Color(0.7f, 0.7f, 0.7f), 0.3f, false, false);
        }
    }

    public void UnFadeLevel()
    {
        frame.CrossFadeAlpha(0.0f, 0.5f, false);
        background.CrossFadeAlpha(1f, 0.3f, false);
        foreach (var box in boxes)
        {
            box.GetComponent<Image>().CrossFadeColor(new Color(1, 1, 1), 0.3f, false, false);
        }
    }

    IEnumerator GameSequence()
    {
        audioManager.PlayFancy(backgroundSound, backgroundVolume, loop: true);
        yield return StartCoroutine(DoLevelStart());
        api = SCAPI.personalityInstance;
        loadingIndicator.SetActive(false);
        helpButton.gameObject.SetActive(true);
        helpButton.button.interactable = false;

        StartCoroutine(AudioUtils.FadeAudioIn(1.0f));
        yield return StartCoroutine(screenFade.FadeIn());

        // Brochures stay disabled while the instructions show and are re-enabled afterwards.
        DisableInteraction();
        if (DeviceUtils.IsDesktopOS())
        {
            yield return StartCoroutine(desktopInstructionController.ShowInstructions(levelId, 0, 5, show_dismiss_option: true));
        }
        else
        {
            yield return StartCoroutine(instructionController.ShowInstructions(levelId, 0, 5, show_dismiss_option: true));
        }
        EnableInteraction();

        int numCorrectNonDistractor = 0;
        // The callback copies part I's correct count out of the coroutine, since a coroutine
        // cannot return a value.
        yield return StartCoroutine(GamePart(0, (c) => numCorrectNonDistractor = c));

        yield return new WaitForSeconds(1.0f);
        UnFadeLevel();
        yield return StartCoroutine(levelAnimations.FadeActiveIndicator());

        DisableInteraction();
        if (DeviceUtils.IsDesktopOS())
        {
            yield return StartCoroutine(desktopInstructionController.ShowInstructions(levelId, 5));
        }
        else
        {
            yield return StartCoroutine(instructionController.ShowInstructions(levelId, 5));
        }
        EnableInteraction();
        helpButton.instructionMaxNum = -1;

        int numCorrectDistractor = 0;
        yield return StartCoroutine(GamePart(numDistractors, (c) => numCorrectDistractor = c));

        yield return new WaitForSeconds(1.0f);
        UnFadeLevel();
        yield return StartCoroutine(levelAnimations.FadeActiveIndicator());

        StartCoroutine(AudioUtils.FadeAudioOut(1.0f));
        yield return StartCoroutine(screenFade.FadeOut());

        float pointsPerRegularSequence = 200.0f / (maxSequenceLength - minSequenceLength + 1);
        float pointsPerDistractorSequence = 300.0f / (maxSequenceLength - minSequenceLength + 1);
        var scoreItems = new List<SessionInfo.LevelScoreItem>
        {
            new SessionInfo.LevelScoreItem()
            {
                name = I18n._("lbl", "Task Complete", false),
                quantityHundredths = null,
                score = 500
            },
            new SessionInfo.LevelScoreItem()
            {
                name = I18n._("lbl", "Part I Sequences", false),
                quantityHundredths = numCorrectNonDistractor * 100,
                score = (int)(numCorrectNonDistractor * pointsPerRegularSequence)
            },
            new SessionInfo.LevelScoreItem()
            {
                name = I18n._("lbl", "Part II Sequences", false),
                quantityHundredths = numCorrectDistractor * 100,
                score = (int)(numCorrectDistractor * pointsPerDistractorSequence)
            }
        };
        yield return StartCoroutine(DoLevelEnd(loadingIndicator, scoreItems));
    }

    IEnumerator GamePart(int numDistractors, System.Action<int> onCompleted = null)
    {
        api.Log("new_part", levelId, numDistractors);
        // Each part starts again at minSequenceLength.
        int sequenceLength = minSequenceLength;
        int consecutiveFailures = 0;
        int numTaps = 0;
        int numCorrect = 0;

        DisableInteraction();
        // Example with the defaults: lengths run 3, 4 and so on up to 12 while answers are
        // correct, and two failures in a row end the part early.
        while (sequenceLength <= maxSequenceLength && consecutiveFailures < maxConsecutiveFailures)
        {
            api.Log("new_sequence", levelId, sequenceLength);
            // The cap on distractors in a row is numDistractors - 1 but never below 1, so 3
            // distractors allow runs of 2 and none allows 1.
            List<PromotionalSequenceItem> sequence = sequenceFactory(sequenceLength, numDistractors, Mathf.Max(1, numDistractors - 1), brochures.Length);

            yield return StartCoroutine(levelAnimations.FadeActiveIndicator());
            FadeLevel();

            yield return new WaitForSeconds(preSequencePause);

            foreach (var item in sequence)
            {
                Image brochureImage = brochures[item.brochureNum].GetComponent<Image>();
                // The brochure being marked is tinted, then restored to white after its indicator
                // hides.
                brochureImage.color = brochureSequenceFadeColor;
                Transform indPos = brochures[item.brochureNum].gameObject.transform;
                if (item.include)
                {
                    api.Log("button_glow", levelId, item.brochureNum);
                    yield return StartCoroutine(levelAnimations.ShowIncludeIndicator(item.brochureNum, indPos));
                }
                else
                {
                    api.Log("button_distract", levelId, item.brochureNum);
                    yield return StartCoroutine(levelAnimations.ShowExcludeIndicator(item.brochureNum, indPos));
                }

                yield return new WaitForSeconds(sequenceItemPause);

                yield return StartCoroutine(levelAnimations.HideActiveIndicator());
                brochureImage.color = Color.white;
                yield return new WaitForSeconds(postSequenceItemPause);
            }

            bool sequenceCorrect = true;
            // numTaps counts the taps in this sequence only, not across the part.
            numTaps = 0;

            EnableInteraction();
            UnFadeLevel();

            int count = 0;
            // Only included items are expected, in sequence order; excluded ones are skipped.
            foreach (var item in sequence)
            {
                if (!item.include)
                {
                    continue;
                }
                userResponse = null;
                // Re-enabled for each expected tap, because interaction is disabled again just
                // after every tap.
                EnableInteraction();
                helpButton.button.interactable = true;
                while (!userResponse.HasValue)
                {
                    yield return new WaitForFixedUpdate();
                }
                ++numTaps;
                DisableInteraction();
                // The first wrong tap fails the sequence and stops the wait for further taps.
                if (userResponse != item.brochureNum)
                {
                    sequenceCorrect = false;
                    helpButton.button.interactable = false;
                    break;
                }
                if (count < sequence.Count)
                {
                    audioManager.Play(clickSound);
                }
                ++count;
            }

            // Kept so the result marker can be placed at the last brochure tapped.
            int? finalUserResponse = userResponse;

            // A full correct answer is followed by a grace window of endTimeoutSeconds, and any
            // extra tap within it makes the sequence incorrect.
            if (sequenceCorrect)
            {
                float finalWaitStartTime = Time.time;
                userResponse = null;
                EnableInteraction();
                while (!userResponse.HasValue && (Time.time - finalWaitStartTime < endTimeoutSeconds))
                {
                    yield return new WaitForFixedUpdate();
                }
                helpButton.button.interactable = false;
                DisableInteraction();
                if (userResponse.HasValue)
                {
                    finalUserResponse = userResponse;
                    ++numTaps;
                    sequenceCorrect = false;
                }
            }

            // The result is not shown until help has been closed.
            while (helpShowing)
            {
                yield return new WaitForFixedUpdate();
            }
            helpButton.button.interactable = false;

            // Value needs a recorded tap, so each sequence must contain at least one included
            // item.
            Transform lastBrochurePos = brochures[finalUserResponse.Value].gameObject.transform;
            if (sequenceCorrect)
            {
                api.Log("correct", levelId, numTaps);
                ++numCorrect;
                consecutiveFailures = 0;
                // Only a success lengthens the next sequence; a failure repeats the same length.
                sequenceLength += sequenceIncrease;
                for (int i = 0; i < brochures.Length; i++)
                {
                    var cross = brochures[i].transform.GetChild(0).gameObject;
                    cross.SetActive(true);
                    var anim = brochures[i].GetComponentInChildren<UIPunchColourAnim>();
                    // Every brochure flashes, not only the one tapped.
                    StartCoroutine(anim.Animate(BROCHURE_COLOUR_NUM_CORRECT, BROCHURE_COLOUR_NUM_CORRECT, true));
                }
                yield return StartCoroutine(levelAnimations.ShowSequenceCorrect(finalUserResponse.Value, lastBrochurePos));
            }
            else
            {
                api.Log("incorrect", levelId, numTaps);
                consecutiveFailures++;
                for (int i = 0; i < brochures.Length; i++)
                {
                    var cross = brochures[i].transform.GetChild(0).gameObject;
                    cross.SetActive(true);
                    var anim = brochures[i].GetComponentInChildren<UIPunchColourAnim>();
                    StartCoroutine(anim.Animate(BROCHURE_COLOUR_NUM_INCORRECT, BROCHURE_COLOUR_NUM_INCORRECT, true));
                }
                yield return StartCoroutine(levelAnimations.ShowSequenceIncorrect(finalUserResponse.Value, lastBrochurePos));
            }
            yield return new WaitForSeconds(postAnswerPause);
        }

        // Hands the part's count of correct sequences to the caller; a callback must be supplied
        // here.
        onCompleted(numCorrect);
    }

    void DisableInteraction()
    {
        allowInteraction = false;
        foreach (var brochure in brochures)
            brochure.interactable = false;
    }

    void EnableInteraction()
    {
        allowInteraction = true;
        foreach (var brochure in brochures)
        {
            // A synthetic pointer-up clears any pressed state a button kept from its last tap
            // before it was disabled.
            brochure.OnPointerUp(new PointerEventData(EventSystem.current));
            brochure.interactable = true;
        }
    }

    void BoxMoveComplete(GameObject box)
    {
        // Destroys the box object that is passed in.
        Destroy(box);
    }
}
