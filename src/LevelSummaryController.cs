/*
 * Runs a level summary screen as one coroutine. It makes sure sessions exist, fades in, and
 * reveals the current level's score items row by row while adding up a total. It then waits for
 * the continue button or the Return key, fades out, and loads the next scene chosen from session
 * state. ContinuePressed only sets a flag, which the sequence polls. The required animator
 * component supplies setup and hooks around the fade in and fade out.
 */
using GameCommon;
using NGettext;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(ILevelSummaryAnimations))]
class LevelSummaryController : MonoBehaviour {
    [Header("Object References")]
    public TextWrapper totalScoreLabelText;
    public TextWrapper totalScoreText;
    public TextWrapper breakdownScoreLabelText;
    public TextWrapper breakdownScoreQuantityText;
    public TextWrapper breakdownScoreText;
    public TextWrapper levelProgressionText;
    public GameObject fallbackText;
    public ScreenFade screenFade;
    public GameObject loadingIndicator;
    public Button continueButton;

    [Header("Sounds")]
    [Range(0, 1)]
    public float backgroundVolume;
    public AudioClip backgroundSound;
    public SimpleAudioManager audioManager;
    public AudioClip BGMAudio;
    /// <summary>
    /// Set by ContinuePressed and cleared again just before the wait loop in Sequence, so presses
    /// made before the button appears are ignored.
    /// </summary>
    private bool continuePressed = false;

    private ILevelSummaryAnimations levelAnimator;

    [Header("Configuration")]
    public float audioFadeInSecs = 1f;
    public float audioFadeOutSecs = 1f;

    [Header("Text formatting")]
    public string breakdownLabelFormat = "• {0}\n";
    public string breakdownQuantityFormat = "× {0}\n";
    public string breakdownQuantityDecimalFormat = "× {0:0.00}\n";
    public string breakdownScoreFormat = "{0}\n";

    public string totalScoreLabelFormat = "Total Level Score:";
    public string totalScoreFormat = "{0}";

    public void Start()
    {
        // Sequence calls LevelSummarySetup on this at once, so it has to be fetched before the
        // coroutine starts.
        levelAnimator = GetComponent<ILevelSummaryAnimations>();
        StartCoroutine(Sequence());
    }

    public void Update() {
        // Return only counts while the button is shown and enabled, which is after the scores are
        // revealed and before Sequence hides it again.
        if (continueButton.gameObject.activeSelf && continueButton.enabled) {
            if (Input.GetKeyDown(KeyCode.Return)) {
                ContinuePressed();
            }
        }
    }

    public void ContinuePressed() {

        SCAPI.LogBoth("continue_pressed");

        continuePressed = true;
    }

    IEnumerator Sequence() {

        // create a new session in the current study just in case it was never created
        GameMetricsApi.IAPI apiPrs = SCAPI.personalityInstance;
        GameMetricsApi.IAPI apiApt = SCAPI.aptitudeInstance;
        // Sessions are created and the score list is reset only when neither API reports a started
        // game. An empty score list later leads to the fallback text.
        if (!apiPrs.gameStarted && !apiApt.gameStarted) {
            apiPrs.CreateSession(string.Empty, string.Empty, string.Empty);
            apiApt.CreateSession(string.Empty, string.Empty, string.Empty);

            SessionInfo.instance.currentLevelScoreItems = new List<SessionInfo.LevelScoreItem>();
        }

        levelAnimator.LevelSummarySetup();

        continueButton.gameObject.SetActive(false);

        if (BGMAudio != null)
            audioManager.Play(BGMAudio);

        int totalScore = 0;

        string breakdownLabel = string.Empty;
        string breakdownQuantity = string.Empty;
        string breakdownScore = string.Empty;

        breakdownScoreLabelText.text = breakdownLabel;
        breakdownScoreQuantityText.text = breakdownQuantity;
        breakdownScoreText.text = breakdownScore;
        totalScoreLabelText.text = string.Empty;
        // Formatting with an empty string shows the total format with no number until the reveal
        // finishes.
        totalScoreText.text = string.Format(totalScoreFormat, string.Empty);
        fallbackText.SetActive(false);

        // Shown only when both the level list and the text exist; for example, 3 completed of 8
        // levels gives "3/8".
        if (SessionInfo.instance.levels != null && levelProgressionText != null)
        {
            var numCompleted = SessionInfo.instance.numCompletedLevels;
            var numTotal = SessionInfo.instance.levels.Count;
            levelProgressionText.text = numCompleted + "/" + numTotal;
        }

        audioManager.PlayFancy(backgroundSound, backgroundVolume);
        // The audio fade is started without waiting, so it runs alongside the screen fade.
        StartCoroutine(AudioUtils.FadeAudioIn(audioFadeInSecs));
        yield return StartCoroutine(screenFade.FadeIn());

        yield return StartCoroutine(levelAnimator.AfterFadeInAnimation());


        if (SessionInfo.instance.currentLevelScoreItems.Count > 0)
        {
            foreach (var item in SessionInfo.instance.currentLevelScoreItems)
            {
                // A null quantity still adds a newline, so this item's row stays level with its
                // label and score.
                if (item.quantityHundredths != null)
                {
                    // A nonzero hundredths remainder selects the decimal format. For example, 250
                    // gives 2.5f, shown as "× 2.50", while 300 uses integer division to 3, shown
                    // as "× 3".
                    if (item.quantityHundredths % 100 > 0) {
                        breakdownQuantity += string.Format(I18n.cultureInfo, breakdownQuantityDecimalFormat, item.quantityHundredths / 100f);
                    } else {
                        breakdownQuantity += string.Format(I18n.cultureInfo, breakdownQuantityFormat, item.quantityHundredths / 100);
                    }
                } else {
                    breakdownQuantity += "\n";
                }

                breakdownLabel += string.Format(breakdownLabelFormat, item.name);
                breakdownScore += string.Format(breakdownScoreFormat, item.score);
                totalScore += item.score;

                // Updating all three texts inside the loop makes one new row appear every 0.8
                // seconds.
                breakdownScoreLabelText.text = breakdownLabel;
                breakdownScoreQuantityText.text = breakdownQuantity;
                breakdownScoreText.text = breakdownScore;

                yield return new WaitForSeconds(0.8f);
            }

            // The total label and value appear only after every row has been revealed.
            totalScoreLabelText.text = string.Format(totalScoreLabelFormat);
            totalScoreText.text = string.Format(I18n.cultureInfo, totalScoreFormat, totalScore);

            // Final check so that all of them get populated
            breakdownScoreLabelText.text = breakdownLabel;
            breakdownScoreQuantityText.text = breakdownQuantity;
            breakdownScoreText.text = breakdownScore;
        }
        else
        {
            // With no score items, only the fallback text is shown and the total stays blank.
            fallbackText.SetActive(true);
        }

        continueButton.gameObject.SetActive(true);
        // The flag is cleared here so that only presses made after the button appears can end the
        // wait.
        continuePressed = false;
        while(!continuePressed)
        {
            // Polls the flag once per fixed update until ContinuePressed sets it.
            yield return new WaitForFixedUpdate();
        }
        continueButton.gameObject.SetActive(false);

        yield return StartCoroutine(levelAnimator.BeforeFadeOutAnimation());

        // The audio fades out in parallel with the screen, and the loading indicator is shown only
        // after the screen fade completes.
        StartCoroutine(AudioUtils.FadeAudioOut(audioFadeOutSecs));
        yield return StartCoroutine(screenFade.FadeOut());
        loadingIndicator.SetActive(true);

        // Checked in order: break screen first, then the game summary once all levels are done.
        // Otherwise the next level's id is looked up in the personality or aptitude scene table,
        // depending on its level type.
        var nextScene =
            SessionInfo.instance.ShouldShowBreakScreen() ? "BreakScreen" :
            SessionInfo.instance.allLevelsCompleted ? "GameSummary" :
            SessionInfo.instance.GetLevelTypeById(SessionInfo.instance.GetNextLevelId()) == LevelType.PERSONALITY ? GlobalConsts.PERSONALITY_LEVEL_ID_TO_SCENE [SessionInfo.instance.GetNextLevelId()] :
            GlobalConsts.APTITUDE_LEVEL_ID_TO_SCENE [SessionInfo.instance.GetNextLevelId()];
        yield return SceneManager.LoadSceneAsync(nextScene);
    }


}
