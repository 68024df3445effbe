/*
 * Runs a four-deck card-choice game. Each turn the player picks one of four positions, a shuffled
 * table maps that position to a deck, and the deck's fixed reward minus its next penalty changes
 * the score shown on a power bar. GameSequence is the one coroutine that drives the level from
 * intro and instructions through the selection loop to the end dialog and score items.
 * OptionPressed and the help callbacks only set flags that it polls. Each choice and its outcome
 * is logged through the metrics API.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using GameCommon;
using GameCommon.Animations;
using GameCommon.Dialogs;

public class PowerSourceLevelController : PersonalityGameLevel
{
    [Serializable]
    public class Deck
    {
        public int rewardPerCard;
        public int[] cardPenalties;

        /// <summary>
        /// Index into cardPenalties; it carries over between picks from the same deck.
        /// </summary>
        public int currentCard;
    }

    [Header("Psych values")]
    public int numSelections = 100;
    public int startScore = 2000;
    /// <summary>
    /// Together with effectiveMaximumScore this maps score onto the 0 to 1 range of the power bar.
    /// </summary>
    public int effectiveMinimumScore;
    public int effectiveMaximumScore = 5000;

    public Deck[] decks;

    public Color resultColourPositive;
    public Color resultColourNegative;
    public Color resultColourNeutral;

    [Header("Object References")]
    public AbstractPowerBar powerBar;
    public ScreenFade screenFade;
    public GameObject pleaseWaitText;
    public InstructionController instructionController;
    public InstructionController desktopInstructionContoller;
    public GameObject positionsObject;
    public MessageDialog endDialog;
    public TextWrapper powerGainedText;
    public TextWrapper powerLostText;
    public TextWrapper netPowerText;
    public AnimBase resultBox;
    public UnityEngine.UI.Button helpButton;

    public GameObject[] overlays;
    public Lever[] levers;
    public AnimBase[] glows;
    public AbstractPowerSourceAnimations animations;
    public TextWrapper[] powerValues;

    [Header("Sounds")]
    [Range(0, 1)]
    public float backgroundVolume;
    public AudioClip leverSound;
    public AudioClip gainPowerSound;
    public AudioClip backgroundSound;
    public SimpleAudioManager audioManager;

    [Header("Other Config")]
    public float postTrialsPause = 0.5f;
    public string finalScoreMessage = "Final power level: {0} kWh";
    public string levelSummaryMessage = "Power Generated";

    [HideInInspector]
    public int score;

    /// <summary>
    /// Handle to the gain sound that may still be playing, so the next pick can stop it first.
    /// </summary>
    private SimpleAudioManager.Handle soundHandle;

    private int? selectedPosition;
    private GameMetricsApi.IAPI api;
    private bool allowInput;
    /// <summary>
    /// Maps screen position to deck index; shuffled once per play.
    /// </summary>
    private List<int> deckAtPosition;

    public override void Start()
    {
        for (int i = 0; i < powerValues.Length; ++i)
            powerValues[i].text = I18n.FormatString("{0}", (i + 1) * 1000);
        base.Start();
        StartCoroutine(GameSequence());
    }

    public void OptionPressed(int position)
    {
        if (allowInput)
        {
            // Only records the choice, which GameSequence picks up on its next poll; presses
            // outside an input phase are ignored.
            selectedPosition = position;
        }
    }

    public void UpdateScoreDisplay(bool lightUp = true)
    {
        // InverseLerp clamps, so with a minimum of 0 and a maximum of 5000 a score of 2000 shows
        // 0.4 and anything above 5000 shows a full bar.
        powerBar.SetValue(Mathf.InverseLerp(effectiveMinimumScore, effectiveMaximumScore, score), lightUp);
    }

    public void HelpStarted()
    {
        allowInput = false;
        positionsObject.SetActive(false);
    }

    public void HelpEnded()
    {
        allowInput = true;
        positionsObject.SetActive(true);
    }

    public void UpdateResultText(int reward, int penalty, int net)
    {
        powerGainedText.text = I18n.FormatString("{0}", reward);
        powerGainedText.color = resultColourPositive;
        powerLostText.text = I18n.FormatString("{0}", penalty);
        // The caller passes the penalty already negated, so only zero gets the neutral colour.
        powerLostText.color = penalty == 0 ? resultColourNeutral : resultColourNegative;
        netPowerText.text = I18n.FormatString("{0}", net);
        netPowerText.color = net == 0 ? resultColourNeutral : net < 0 ? resultColourNegative : resultColourPositive;
        StartCoroutine(resultBox.Animate(true));
    }

    public void ClearResultText()
    {
        powerGainedText.text = String.Empty;
        powerLostText.text = String.Empty;
        netPowerText.text = String.Empty;
    }

    public void OverlayMouseEnter(int id)
    {
        overlays[id].SetActive(true);
    }

    public void OverlayMouseExit(int id)
    {
        overlays[id].SetActive(false);
    }

    IEnumerator GameSequence()
    {
        if (backgroundSound != null)
            audioManager.PlayFancy(backgroundSound, backgroundVolume, loop: true);
        yield return StartCoroutine(DoLevelStart());

        // Fetched after DoLevelStart and before any logging.
        api = SCAPI.personalityInstance;

        score = startScore;
        UpdateScoreDisplay(false);
        selectedPosition = null;
        pleaseWaitText.SetActive(false);
        positionsObject.SetActive(false);
        helpButton.interactable = false;

        StartCoroutine(AudioUtils.FadeAudioIn(1.0f));

        yield return StartCoroutine(screenFade.FadeIn());

        if (animations != null)
        {
            yield return StartCoroutine(animations.LevelIntroAnimation());
        }

        if (DeviceUtils.IsDesktopOS())
        {
            yield return desktopInstructionContoller.ShowInstructions("powersource", 0, null, true);
        }
        else
        {
            yield return instructionController.ShowInstructions("powersource", 0, null, true);
        }

        positionsObject.SetActive(true);
        helpButton.interactable = true;

        allowInput = true;
        // After the shuffle, positions 0 to 3 map to decks 0 to 3, so decks must hold at least
        // four entries.
        deckAtPosition = new List<int>() { 0, 1, 2, 3 };
        RandomUtils.ShuffleList(deckAtPosition);
        for (int i = 0; i < deckAtPosition.Count; ++i)
        {
            api.Log($"deck_at_position_{i}", levelId, deckAtPosition[i]);
        }
        for (int selectionNum = 0; selectionNum < numSelections; ++selectionNum)
        {
            api.Log("selection_num", levelId, selectionNum + 1);

            selectedPosition = null;
            // Polls once per fixed step until OptionPressed sets a position.
            while (selectedPosition == null)
            {
                yield return new WaitForFixedUpdate();
            }
            api.Log("selection_position", levelId, selectedPosition);

            // Example: if the shuffle gave {2, 0, 3, 1}, pressing position 0 draws from deck 2.
            int selectedDeck = deckAtPosition[selectedPosition.Value];
            api.Log("selection_made", levelId, selectedDeck);

            Deck deck = decks[selectedDeck];
            int reward = deck.rewardPerCard;
            api.Log("reward", levelId, reward);
            int penalty = deck.cardPenalties[deck.currentCard];
            api.Log("penalty", levelId, penalty);

            int net = reward - penalty;
            api.Log("net", levelId, net);

            if (leverSound != null)
                audioManager.Play(leverSound);
            // Stopping the previous gain sound keeps rapid picks from overlapping.
            if (soundHandle != null)
                soundHandle.Stop();
            if (gainPowerSound != null)
                soundHandle = audioManager.PlayFancy(gainPowerSound);

            StartCoroutine(glows[selectedPosition.Value].Animate(true));
            // The penalty is shown negated, so a penalty of 50 reads -50.
            UpdateResultText(reward, penalty == 0 ? 0 : -penalty, net);

            score += net;
            api.Log("total", levelId, score);

            UpdateScoreDisplay();

            // Wraps, so a deck with 10 penalties reuses its first penalty on the 11th draw from
            // it.
            deck.currentCard = (deck.currentCard + 1) % deck.cardPenalties.Length;
        }

        foreach (var lever in levers)
        {
            lever.Up();
        }
        // The input positions and help button are removed before the end dialog, so no more picks
        // can be made.
        positionsObject.SetActive(false);
        helpButton.gameObject.SetActive(false);

        yield return new WaitForSeconds(postTrialsPause);
        yield return StartCoroutine(
                endDialog.DisplayMessage(I18n.FormatString(finalScoreMessage, score)));

        if (animations != null)
        {
            yield return StartCoroutine(animations.LevelOutroAnimation());
        }

        StartCoroutine(AudioUtils.FadeAudioOut(1.0f));
        yield return StartCoroutine(screenFade.FadeOut());

        // Example: with a maximum of 5000 each power unit is worth 0.1 points, so a final score of
        // 3000 adds 300 to the flat 500 for finishing.
        float pointsPerPowerUnit = (500.0f / effectiveMaximumScore);
        // The second item stores the power quantity in hundredths, which is why score is
        // multiplied by 100.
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
                name = levelSummaryMessage,
                quantityHundredths = score * 100,
                score = (int)(score * pointsPerPowerUnit)
            }
        };
        yield return StartCoroutine(DoLevelEnd(pleaseWaitText, scoreItems));
    }
}
