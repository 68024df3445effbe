/*
 * Runs a repeated two-team pricing game in which the player and a computer opponent each pick a
 * high or low price per trial and earn money from a fixed payoff table. Start prepares the
 * opponent's move list and the UI, then launches DoGame, which fills payoff labels, starts audio
 * and fades in, runs any intro and instructions, hands off to GameSequence for the trials and
 * finally builds the level score items. Each trial waits on two flags set elsewhere: confirmed,
 * set by ConfirmClicked from the UI, and opponentDecided, set by the OpponentThink coroutine.
 * Player input is gated through EnableInput and DisableInput, and events and final scores are
 * logged through the metrics API.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameCommon;
using GameCommon.Dialogs;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TeamTabletLevelController : PersonalityGameLevel
{
    /// <summary>
    /// OnButtonClick casts its int argument to this enum, and the Random strategy draws 0 or 1 the
    /// same way, so the declaration order matters: 0 is Low and 1 is High.
    /// </summary>
    private enum Choice
    {
        Low,
        High
    }

    /// <summary>
    /// Selects how GameSequence picks the opponent's price each trial; the chosen mode is also
    /// logged once before the first trial.
    /// </summary>
    public enum OpponentStrategy
    {
        Tit4Tat,
        Random,
        EqualShuffle
    }

    #region Variables

    [Header("Psychology stuff")]
    public OpponentStrategy opponentStrategy;
    /// <summary>
    /// Number of trials run by GameSequence; it also scales the maximum score used at the end of
    /// DoGame to turn profit into level points.
    /// </summary>
    public int numTrials;
    /// <summary>
    /// Zero-based trial index before which midGameDialog is shown, so 9 pauses the game before the
    /// tenth trial; a value at or above numTrials means it never appears.
    /// </summary>
    public int midGamePopup = 9;
    /// <summary>
    /// Payoff for the side that picks Low while the other picks High; it is also treated as the
    /// best per-trial profit when computing maxScore.
    /// </summary>
    public int competeSuccessResult;
    /// <summary>
    /// Payoff to each side when both pick Low.
    /// </summary>
    public int competeFailResult;
    /// <summary>
    /// Payoff to each side when both pick High.
    /// </summary>
    public int cooperateSuccessResult;
    /// <summary>
    /// Payoff for the side that picks High while the other picks Low.
    /// </summary>
    public int cooperateFailResult;
    [Header("Game settings")]
    public float uiFadeAmount = 0.3f;
    public string midGameDialogText;
    public string thoughtBubbleUnknownText = "?";
    /// <summary>
    /// OpponentThink cycles through these every 0.2 seconds, wrapping the index by the array
    /// length, so the array needs at least one entry.
    /// </summary>
    public string[] thoughtBubbleThinkingText = { "Thinking.", "Thinking..", "Thinking..." };
    public string thoughtBubbleDecisionMadeText = "Decision made";
    public string thoughtBubbleHighChoiceText = "High price";
    public string thoughtBubbleLowChoiceText = "Low price";
    public int thoughtBubbleLargeFont = 60;
    public int thoughtBubbleSmallFont = 35;
    public int thoughtBubbleThinkingFontSize = 25;
    /// <summary>
    /// Passed to I18n.FormatString with a single score argument for every money display in the
    /// level.
    /// </summary>
    public string scoreFormat = "${0}";
    /// <summary>
    /// Bounds for Random.Range in OpponentThink, which sets how long the opponent appears to think
    /// each trial.
    /// </summary>
    public float opponentMaxThinkTime;
    public float opponentMinThinkTime;
    public bool doInstructions;

    [Multiline]
    public string playerHighOpponentHighText = "Team Jupiter also set a high retail price.\nYou both made a profit of {0}.";

    [Multiline]
    public string playerHighOpponentLowText = "Team Jupiter set a low retail price.\nYou made {0}, while the other team made {1}.";

    [Multiline]
    public string playerLowOpponentHighText = "Team Jupiter set a high retail price.\nYou made {0}, while the other team made {1}.";

    [Multiline]
    public string playerLowOpponentLowText = "Team Jupiter also set a low retail price.\nBoth teams made a profit of {0}.";

    /// <summary>
    /// Used as the name of the profit line in the score items passed to DoLevelEnd.
    /// </summary>
    [Multiline]
    public string levelSummaryProfitText = "Profit Earned";

    [Header("Object References")]
    public InstructionController instructions;
    public InstructionController desktopInstructions;
    public Button helpButton;
    public ScreenFade screenFade;

    public Button highButton;
    public Button lowButton;
    public Button confirmButton;

    /// <summary>
    /// Outcome boxes of the payoff grid; GameSequence dims all four after each trial, keeps the
    /// matching one opaque during the outcome dialog and restores all to full alpha afterwards.
    /// </summary>
    public CanvasGroup playerHighOppHighBox, playerLowOppHighBox, playerLowOppLowBox, playerHighOppLowBox;
    /// <summary>
    /// Every label in these four arrays gets its payoff text once, in DoGame.
    /// </summary>
    public TextWrapper[] competeSuccessLabels;
    public TextWrapper[] competeFailLabels;
    public TextWrapper[] cooperateSuccessLabels;
    public TextWrapper[] cooperateFailLabels;

    public GameObject loadingIndicator;
    public MessageDialog midGameDialog;
    public MessageDialog outcomeDialog;

    public Sprite pressedButtonSprite;
    public Sprite buttonSprite;

    public TextWrapper totalScoreText;
    public TextWrapper playerScoreText;
    public TextWrapper opponentScoreText;
    public TextWrapper playerThoughtBubbleText;
    public TextWrapper opponentThoughtBubbleText;

    public TextWrapper companyLabel;


    [Header("Audio")]
    [Range(0f, 1f)]
    public float backgroundVolume;
    public AudioClip backgroundSound;
    public SimpleAudioManager audioManager;
    #endregion

    #region Non-Inspector Variables
    /// <summary>
    /// Running totals across all trials, shown by UpdateScoreText and logged at the end of
    /// GameSequence.
    /// </summary>
    int playerScore;
    int opponentScore;
    /// <summary>
    /// Player's pick for the current trial, null until a price button is clicked. It is cleared
    /// only at the top of each trial after the opponent's move is chosen, so Tit4Tat still sees the
    /// previous trial's pick.
    /// </summary>
    Choice? choice = null;
    Choice? opponentChoice = null;
    GameMetricsApi.IAPI api;
    bool allowInput; //For disabling input when in a popup
    /// <summary>
    /// Set by ConfirmClicked and cleared by GameSequence once both sides have decided; while it is
    /// true, OnButtonClick no longer shows the confirm button.
    /// </summary>
    bool confirmed;
    /// <summary>
    /// Pre-shuffled opponent picks consumed from the front, one per trial; built only for
    /// EqualShuffle.
    /// </summary>
    List<Choice> opponentMoves;
    /// <summary>
    /// Text colour of the low button, read in Start and used to restore unselected buttons.
    /// </summary>
    Color defaultButtonTextColour;
    /// <summary>
    /// Set by OpponentThink when its wait ends and cleared together with confirmed after each
    /// trial.
    /// </summary>
    bool opponentDecided;
    #endregion

    #region Monobehaviour functions
    public override void Start()
    {
        base.Start();
        // Price buttons and help stay off until DoGame has finished the intro and instructions.
        DisableInput();
        helpButton.interactable = false;

        if (opponentStrategy == OpponentStrategy.EqualShuffle)
        {
            opponentMoves = new List<Choice>();
            // Builds numTrials / 2 pairs using integer division; 20 trials give 10 Low and 10
            // High, shuffled so the opponent picks each price equally often in a random order.
            for (int i = 0; i < numTrials / 2; i++)
            {
                opponentMoves.Add(Choice.Low);
                opponentMoves.Add(Choice.High);
            }
            RandomUtils.ShuffleList(opponentMoves);
        }
        

        defaultButtonTextColour = lowButton.GetComponentInChildren<TextWrapper>().color;
        opponentThoughtBubbleText.text = string.Empty;
        playerThoughtBubbleText.text = string.Empty;
        

        // Metrics instance used by every api.Log call in the level.
        api = SCAPI.personalityInstance;

        if (companyLabel != null)
        {
            companyLabel.text = I18n.FormatString(companyLabel.text, new object[] { "Brightwater Group" }); 
        }
        // The rest of the level runs as a coroutine so that Start returns at once.
        StartCoroutine(DoGame());
    }
    #endregion


    #region UI
    /// <summary>
    /// Only allowInput and the three price buttons are touched here; callers set helpButton
    /// separately.
    /// </summary>
    public void EnableInput()
    {
        allowInput = true;
        lowButton.interactable = true;
        highButton.interactable = true;
        confirmButton.interactable = true;
    }

    public void DisableInput()
    {
        allowInput = false;
        lowButton.interactable = false;
        highButton.interactable = false;
        confirmButton.interactable = false;
    }

    /// <summary>
    /// Help callbacks pause and resume the price buttons so that no choice is made while help is
    /// open.
    /// </summary>
    public void OnHelpStarted()
    {
        DisableInput();
    }

    public void OnHelpEnded()
    {
        EnableInput();
    }

    public void OnButtonClick(int val)
    {
        if (allowInput)
        {
            choice = (Choice)val;
            // Highlights the picked button and restores the other, so clicking the other price
            // before confirming just switches the selection.
            if (choice == Choice.Low)
            {
                lowButton.image.sprite = pressedButtonSprite;
                lowButton.GetComponentInChildren<TextWrapper>().color = Color.white;
                highButton.image.sprite = buttonSprite;
                highButton.GetComponentInChildren<TextWrapper>().color = defaultButtonTextColour;
            }
            else
            {
                highButton.image.sprite = pressedButtonSprite;
                highButton.GetComponentInChildren<TextWrapper>().color = Color.white;
                lowButton.image.sprite = buttonSprite;
                lowButton.GetComponentInChildren<TextWrapper>().color = defaultButtonTextColour;
            }

            // The confirm button appears only while the current pick has not yet been confirmed.
            if (!confirmed)
            {
                confirmButton.gameObject.SetActive(true);
                confirmButton.GetComponentInChildren<UIButton>().ShowPressUp();
            }
        }
    }

    public void ConfirmClicked()
    {
        if (allowInput)
        {
            // Confirming without a selection does nothing, so the trial keeps waiting for the
            // player.
            if (choice != null)
            {
                confirmed = true;
                //Deal with text
                playerThoughtBubbleText.fontSize = thoughtBubbleSmallFont;
                // Hides the button that was not picked and shows the pick in the player's bubble;
                // ResetButtons brings both back after the outcome dialog.
                if (choice == Choice.Low)
                {
                    highButton.gameObject.SetActive(false);
                    playerThoughtBubbleText.text = thoughtBubbleLowChoiceText;
                }
                else
                {
                    lowButton.gameObject.SetActive(false);
                    playerThoughtBubbleText.text = thoughtBubbleHighChoiceText;
                }
            
                helpButton.interactable = false;
                confirmButton.gameObject.SetActive(false);
            }
        }
    }

    private void ResetButtons()
    {
        lowButton.gameObject.SetActive(true);
        highButton.gameObject.SetActive(true);

        lowButton.GetComponentInChildren<TextWrapper>().color = defaultButtonTextColour;
        highButton.GetComponentInChildren<TextWrapper>().color = defaultButtonTextColour;

        lowButton.image.sprite = buttonSprite;
        highButton.image.sprite = buttonSprite;
    }

    /// <summary>
    /// The total line is the sum of both teams' scores; all three use scoreFormat.
    /// </summary>
    private void UpdateScoreText()
    {
        playerScoreText.text = I18n.FormatString(scoreFormat, new object[] { playerScore });
        opponentScoreText.text = I18n.FormatString(scoreFormat, new object[] { opponentScore });
        totalScoreText.text = I18n.FormatString(scoreFormat, new object[] { playerScore + opponentScore });
    }

    /// <summary>
    /// Runs alongside the player's turn: it picks a random wait between the min and max think
    /// times, animates the thinking text until the wait elapses, then sets opponentDecided. The
    /// opponent's actual pick is fixed by GameSequence before this starts, so this only sets the
    /// pacing.
    /// </summary>
    IEnumerator OpponentThink()
    {
        float timeToThink = Random.Range(opponentMinThinkTime, opponentMaxThinkTime);
        float startTime = Time.time;
        opponentThoughtBubbleText.fontSize = thoughtBubbleThinkingFontSize;

        int animCount = 0;
        // With a 1 second wait and three texts, the bubble shows about five frames, cycling
        // indices 0, 1, 2, 0, 1, before the check fails.
        while (Time.time - startTime < timeToThink)
        {
            opponentThoughtBubbleText.text = thoughtBubbleThinkingText[animCount];
            animCount = (animCount + 1) % thoughtBubbleThinkingText.Length;
            yield return new WaitForSeconds(0.2f);
        }

        opponentThoughtBubbleText.text = thoughtBubbleDecisionMadeText;
        opponentDecided = true;
        // Makes the decision text pulse until GameSequence raises minAlpha to 1 when the pick is
        // revealed.
        opponentThoughtBubbleText.GetComponent<UIAlphaThrob>().frequency = 1.5f;
        opponentThoughtBubbleText.GetComponent<UIAlphaThrob>().minAlpha = 0.3f;
     }

    #endregion

    #region Game procedure
    /// <summary>
    /// Plays numTrials trials in turn: choose the opponent's move, show the mid-game dialog when
    /// due, wait for both sides, reveal and score the outcome, show the outcome dialog, then reset
    /// the UI for the next trial.
    /// </summary>
    IEnumerator GameSequence()
    {
        //Start trials

        CanvasGroup boxToShow = null;

        if (opponentStrategy == OpponentStrategy.Random)
        {
            api.Log("mode_random", levelId);
        }
        else if (opponentStrategy == OpponentStrategy.Tit4Tat)
        {
            api.Log("mode_t4t", levelId);
        }
        else if (opponentStrategy == OpponentStrategy.EqualShuffle)
        {
            api.Log("mode_shuffle", levelId);
        }

        for (int curTrial = 0; curTrial < numTrials; curTrial++)
        {
            if (opponentStrategy == OpponentStrategy.Tit4Tat)
            {
                // Copies the player's previous pick, because choice has not been cleared yet; on
                // the first trial choice is still null, so the opponent opens with High.
                opponentChoice = choice ?? Choice.High;
            }

            else if (opponentStrategy == OpponentStrategy.Random)
            {
                // The integer overload of Range excludes its upper bound, so this yields 0 or 1,
                // Low or High, with equal odds.
                opponentChoice = (Choice)UnityEngine.Random.Range(0, 2);
            }

            else if (opponentStrategy == OpponentStrategy.EqualShuffle)
            {
                // Takes and removes the front of the shuffled list, so trial n uses the nth
                // shuffled entry.
                opponentChoice = opponentMoves[0];
                opponentMoves.RemoveAt(0);
            }

            // Cleared only after the opponent's move is chosen so that Tit4Tat can read it first;
            // the player must pick again in every trial.
            choice = null;

            api.Log("new_trial", levelId, curTrial);
            // Price buttons and help are blocked while the mid-game dialog is open and restored
            // once it closes.
            if (curTrial == midGamePopup)
            {
                DisableInput();
                helpButton.interactable = false;
                yield return StartCoroutine(midGameDialog.DisplayMessage(midGameDialogText));
                EnableInput();
                helpButton.interactable = true;
            }

            playerThoughtBubbleText.fontSize = thoughtBubbleLargeFont;
            playerThoughtBubbleText.text = thoughtBubbleUnknownText;

            //Wait for user + opponent
            StartCoroutine(OpponentThink());

            // Polls every physics step until the player has confirmed and OpponentThink has
            // finished; either one may finish first.
            while (!confirmed || !opponentDecided)
            {
                yield return new WaitForFixedUpdate();
            }

            helpButton.interactable = false;

            yield return new WaitForSeconds(0.3f);

            opponentThoughtBubbleText.fontSize = thoughtBubbleSmallFont;
            opponentThoughtBubbleText.text = opponentChoice == Choice.High ? thoughtBubbleHighChoiceText : thoughtBubbleLowChoiceText;
            opponentThoughtBubbleText.GetComponent<UIAlphaThrob>().minAlpha = 1.0f;
 
            // Both flags are cleared here so that the next trial waits for fresh decisions.
            opponentDecided = confirmed = false;

            DisableInput();

            string messageToShow = string.Empty;

            //Process choice and decide reward/punish
            if (choice == Choice.Low)
            {
                // Each branch logs both picks, adds that outcome's payoffs to both totals and
                // picks its grid box; for example, Low against High adds competeSuccessResult to
                // the player and cooperateFailResult to the opponent.
                api.Log("player_low", levelId);
                if (opponentChoice == Choice.Low)
                {
                    api.Log("opponent_low", levelId);
                    playerScore += competeFailResult;
                    opponentScore += competeFailResult;
                    
                    messageToShow = string.Format(playerLowOpponentLowText, I18n.FormatString(scoreFormat, new object[] { competeFailResult }));
                    boxToShow = playerLowOppLowBox;
                }
                else
                {
                    api.Log("opponent_high", levelId);
                    playerScore += competeSuccessResult;
                    opponentScore += cooperateFailResult;
                    messageToShow = string.Format(playerLowOpponentHighText, I18n.FormatString(scoreFormat, new object[] { competeSuccessResult }), I18n.FormatString(scoreFormat, new object[] { cooperateFailResult }));
                    boxToShow = playerLowOppHighBox;
                }
            }
            else if (choice == Choice.High)
            {
                api.Log("player_high", levelId);

                if (opponentChoice == Choice.Low)
                {
                    api.Log("opponent_low", levelId);
                    playerScore += cooperateFailResult;
                    opponentScore += competeSuccessResult;
                    messageToShow = string.Format(playerHighOpponentLowText, I18n.FormatString(scoreFormat, new object[] { cooperateFailResult }), I18n.FormatString(scoreFormat, new object[] { competeSuccessResult }));
                    boxToShow = playerHighOppLowBox;
                }
                else
                {
                    api.Log("opponent_high", levelId);
                    playerScore += cooperateSuccessResult;
                    opponentScore += cooperateSuccessResult;
                    
                    messageToShow = string.Format(playerHighOpponentHighText, I18n.FormatString(scoreFormat, new object[] { cooperateSuccessResult }));
                    boxToShow = playerHighOppHighBox;
                }
            }

            // All four boxes are dimmed first so that only the outcome that occurred stands out.
            playerHighOppLowBox.alpha = uiFadeAmount;
            playerHighOppHighBox.alpha = uiFadeAmount;
            playerLowOppLowBox.alpha = uiFadeAmount;
            playerLowOppHighBox.alpha = uiFadeAmount;

            if (boxToShow != null)
                boxToShow.alpha = 1;

            //Increment score + show result
            UpdateScoreText();
            
            DisableInput();
            helpButton.interactable = false;

            // Places the outcome dialog on the side of the player's pick: on a 1920 pixel wide
            // screen, Low puts it at x 640, by integer division, and High at x 1280.
            if (choice == Choice.Low)
            {
                outcomeDialog.transform.position = new Vector3(Screen.width / 3, outcomeDialog.transform.position.y, 1);
            }
            else
            {
                outcomeDialog.transform.position = new Vector3(Screen.width / 1.5f, outcomeDialog.transform.position.y, 1);
            }

            // Blocks the trial loop until the outcome dialog has finished.
            yield return StartCoroutine(outcomeDialog.DisplayMessage(messageToShow));

            EnableInput();
            helpButton.interactable = true;

            ResetButtons();
            
            // Restores full opacity on all four boxes before the next trial.
            playerHighOppLowBox.GetComponent<CanvasGroup>().alpha = 1;
            playerHighOppHighBox.GetComponent<CanvasGroup>().alpha = 1;
            playerLowOppLowBox.GetComponent<CanvasGroup>().alpha = 1;
            playerLowOppHighBox.GetComponent<CanvasGroup>().alpha = 1;
            EnableInput();
            helpButton.interactable = true;
            
        }

        DisableInput();
        helpButton.interactable = false;

        // Final totals are logged once, after the last trial.
        api.Log("player_score", levelId, playerScore);
        api.Log("opponent_score", levelId, opponentScore);
    }

    /// <summary>
    /// Level flow: fills payoff labels and scores, starts the music and fades in, runs the shared
    /// level start, the optional intro and instructions, then the trials, the optional outro and
    /// the fade out, and finally reports score items to DoLevelEnd.
    /// </summary>
    IEnumerator DoGame()
    {
        yield return new WaitForFixedUpdate();

        foreach (TextWrapper t in competeSuccessLabels)
        {
            t.text = I18n.FormatString(scoreFormat, new object[] { competeSuccessResult });
        }

        foreach (TextWrapper t in competeFailLabels)
        {
            t.text = I18n.FormatString(scoreFormat, new object[] { competeFailResult });
        }

        foreach (TextWrapper t in cooperateSuccessLabels)
        {
            t.text = I18n.FormatString(scoreFormat, new object[] { cooperateSuccessResult });
        }

        foreach (TextWrapper t in cooperateFailLabels)
        {
            t.text = I18n.FormatString(scoreFormat, new object[] { cooperateFailResult });
        }

        UpdateScoreText();

        audioManager.PlayFancy(backgroundSound, backgroundVolume, true, 1f, 0);

        loadingIndicator.SetActive(false);
        StartCoroutine(AudioUtils.FadeAudioIn(1.0f));
        yield return StartCoroutine(screenFade.FadeIn());

        yield return StartCoroutine(DoLevelStart());

        // The same TeamTabletIntro component supplies the intro here and the outro after the
        // trials; each is skipped when the component is absent or disabled.
        TeamTabletIntro intro = GetComponent<TeamTabletIntro>();

        if (intro != null && intro.enabled)
        {
            yield return StartCoroutine(intro.Intro());
        }

        if (doInstructions)
        {
            // DeviceUtils.IsDesktopOS chooses between the desktop and the other instruction
            // controller.
            if (DeviceUtils.IsDesktopOS())
            {
                yield return StartCoroutine(desktopInstructions.ShowInstructions(levelId, 0));
            }
            else
            {
                yield return StartCoroutine(instructions.ShowInstructions(levelId, 0));
            }
         }

        // Help and price buttons are first enabled here, after all intro and instruction steps.
        helpButton.interactable = true;
        EnableInput();

        //Play the actual game
        yield return StartCoroutine(GameSequence());

        TeamTabletIntro outro = GetComponent<TeamTabletIntro>();

        if (outro != null && outro.enabled)
        {
            yield return StartCoroutine(outro.Outro());
        }


        StartCoroutine(AudioUtils.FadeAudioOut(1.0f));
        yield return StartCoroutine(screenFade.FadeOut());
        // Scales profit so that earning competeSuccessResult every trial is worth 500 points: with
        // 10 trials and competeSuccessResult 5, maxScore is 50, pointsPerDollar is 10, and a
        // profit of 32 yields 320 points.
        int maxScore = numTrials * competeSuccessResult;
        float pointsPerDollar = 500f / maxScore;

        // The completion item is always worth 500; the profit item stores the profit in
        // hundredths, so 32 becomes 3200, and its points are truncated to an int.
        List<SessionInfo.LevelScoreItem> scoreItems = new List<SessionInfo.LevelScoreItem>()
        {
            new SessionInfo.LevelScoreItem { name = I18n._("lbl", "Task Completed"), quantityHundredths = null, score = 500 },
            new SessionInfo.LevelScoreItem { name = levelSummaryProfitText, quantityHundredths = playerScore * 100, score = (int)(playerScore * pointsPerDollar) },
        };

        yield return StartCoroutine(DoLevelEnd(loadingIndicator, scoreItems));
    }
    #endregion
}
