/*
 * Runs a balloon-pumping task in which each trial presents one balloon, and the balloon's type
 * sets its starting pop odds. Every pump adds centsPerInflation to an at-risk amount, and the
 * player either banks that amount or loses it when the balloon bursts. GameSequence is the single
 * driving coroutine: Update and the button handlers only set the flags inflatePressed, haveBanked
 * and stopInput, which its per-trial loop polls each physics tick. The balloon component plays the
 * new, inflate, pop and bank visuals, and pumps, pops, banks and trial starts are logged through
 * the metrics API. At the end the banked total is scaled against a computed maximum to give the
 * level score.
 */
using GameCommon;
using GameCommon.Animations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BalloonBurstLevelController : PersonalityGameLevel
{

    [Header("Psych Values")]
    [Tooltip("The value of a single pump. This is the value that is logged in the session events. This should" +
        "not be changed unless you have a good reason! Change cashDisplayMultiplier if you want a different visual representation")]
    public int centsPerInflation;
    /// <summary>
    /// Balloon counts per type, where type indices 0, 1 and 2 are strong, medium and weak; their
    /// sum is the trial count.
    /// </summary>
    public int numberOfStrongBalloons;
    public int numberOfMediumBalloons;
    public int numberOfWeakBalloons;

    [Header("Game Variables")]
    public float postPopPause = 1.5f;
    public float postBankPause = 0.6f;
    public float audioFadeSecs = 1f;
    [Multiline]
    public string bankButtonTextString = "Exchange for\n${0:N2}";
    public string bankedAmountString = "${0:N2}";
    [Tooltip("The amount each cent value should be multiplied by when showing the player. I.e on level summary" +
        "or any on screen representation. Does not change the value logged in the session metrics")]
    public float cashDisplayMultiplier = 1f;
	/// <summary>
	/// Indexed by balloon type, each entry is that type's starting pop denominator; the entry minus
	/// one is also the most pumps that type can bank, which the final score maximum uses.
	/// </summary>
	public int[] balloonChances = new int[3];
    [Tooltip("The text to show for the breakdown of scores on the level summary")]
    public string levelScoreString = "Banked Money";

	/// <summary>
	/// Reset from balloonChances at the start of each trial and decremented after every pump, so
	/// the pop odds rise as the balloon grows; the initial 16 is overwritten before any pump.
	/// </summary>
	private int currentChanceOfPop = 16;
	
    [Header("Object References")]
    public GameObject pleaseWaitText;
    public GameObject balloon;
	public TextWrapper currentBalloonText;
    public TextWrapper currentBankedText;
    public ScreenFade screenFade;
    public TextWrapper bankButtonText;
    public Button bankButton;
    public Button inflateButton;
    public InstructionController instructions;
    public AbstractIntroController introController;
    public GameObject helpButton;
    public GameObject muteButton;

    [Header("Desktop references")]
    public TextWrapper desktopBankText;
    public GameObject desktopUI;
    public InstructionController desktopInstructions;

    [Header("Sounds")]
    [Range(0f, 1f)]
    public float backgroundVolume;
    public AudioClip backgroundSound;
    public AudioClip bankSound;
    public SimpleAudioManager audioManager;

    // private game variables
    private int numberOfTrials;
    private GameMetricsApi.IAPI api;
    private System.Random random;
    /// <summary>
    /// While true, the current trial's pump loop ends. It is set by a bank, by a pop through
    /// DisableInput, and during the instructions.
    /// </summary>
    private bool stopInput;
    private bool haveBanked;
    private bool inflatePressed;
    private int balloonType;
    /// <summary>
    /// Sum of the banked amounts across trials; popped balloons add nothing to it.
    /// </summary>
    private int bankedTotalCents = 0;
	/// <summary>
	/// At-risk amount on the current balloon, reset to zero at each trial start.
	/// </summary>
	private int bankableCents = 0;
    private int numTimesInflated = 0;
    private int currentTrialNum;
    private Animator balloonAnimator;
	
    private int[] numInflatedArray = new int[3];

    private bool helpShowing;

    /// <summary>
    /// Maps a balloon type to a colour index from a shuffled set, so the pairing of type and colour
    /// differs between runs.
    /// </summary>
    private Dictionary<int, int> balloonSpritesDict = new Dictionary<int, int>();

    private IBalloonBurstBalloon balloonController;

    // Use this for initialization
    public void Awake()
    {
        numberOfTrials = numberOfStrongBalloons + numberOfMediumBalloons + numberOfWeakBalloons;
    }

    public override void Start()
    {
        base.Start();

        balloonAnimator = balloon.GetComponent<Animator>();

        // On desktop the on-screen buttons are hidden and the keyboard UI's text serves as the
        // bank label; elsewhere the label falls back to the bank button's child text when none is
        // assigned.
        if (DeviceUtils.IsDesktopOS())
        {
            this.DesktopSetup();
        }
        else
        {
            if (bankButtonText == null)
            {
                bankButtonText = bankButton.GetComponentInChildren<TextWrapper>();
            }
        }

        // Fetched before the sequence starts because GameSequence calls Initalise, NewBalloon,
        // Inflate, Pop and Bank on it.
        balloonController = balloon.GetComponent<IBalloonBurstBalloon>();
        StartCoroutine(this.GameSequence());
    }

    public void Update()
    {
        // Keys route to the same handlers as the buttons, so the stopInput checks there still
        // apply; no keys are forwarded while help is showing.
        if (!helpShowing)
        {
            if (Input.GetKeyDown(KeyCode.Space))
            {
                InflateButtonPressed();
            }
            
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                BankButtonPressed();
            }
        }
    }

    public void InflateButtonPressed()
    {
        // Only sets a flag. Presses that arrive while a pump is animating are discarded, because
        // GameSequence clears the flag after PumpBalloon finishes.
        if (!this.stopInput)
            inflatePressed = true;
    }

    public void BankButtonPressed()
    {
        // Banking with nothing at stake is refused, so the first action of every trial must be a
        // pump; setting stopInput ends the trial loop in GameSequence.
        if (this.bankableCents > 0 && !this.stopInput)
        {
            haveBanked = true;
            this.stopInput = true;
        }
    }
	
	public void DisableInput()
	{
		stopInput = true;
        bankButton.interactable = false;
		inflateButton.interactable = false;
	}
	
	public void EnableInput()
	{
		stopInput = false;
		bankButton.interactable = true;
		inflateButton.interactable = true;
	}

    /// <summary>
    /// Disables the buttons and desktop keys but leaves stopInput unchanged; GameSequence waits on
    /// helpShowing before it enables input for the next balloon.
    /// </summary>
    public void HelpButtonPressed()
    {
        helpShowing = true;

        if (DeviceUtils.IsDesktopOS())
        {
            foreach (KeyboardKey key in desktopUI.GetComponentsInChildren<KeyboardKey>())
            {
                key.Disabled = true;
            }
        }

        bankButton.interactable = false;
        inflateButton.interactable = false;
    }

    public void HelpDismissed()
    {
        bankButton.interactable = true;
        inflateButton.interactable = true;

        if (DeviceUtils.IsDesktopOS())
        {
            foreach (KeyboardKey key in desktopUI.GetComponentsInChildren<KeyboardKey>())
            {
                key.Disabled = false;
            }
        }

        helpShowing = false;
    }

    private void DesktopSetup()
    {
        // The true argument includes inactive children, so every key starts disabled; GameSequence
        // re-enables them once the desktop instructions finish.
        foreach (KeyboardKey key in desktopUI.GetComponentsInChildren<KeyboardKey>(true))
        {
            key.Disabled = true;
        }

        bankButton.gameObject.SetActive(false);
        inflateButton.gameObject.SetActive(false);
        desktopUI.SetActive(true);

        bankButtonText = desktopBankText;
    }

    private void updateText()
    {
		// Balloons left is numberOfTrials minus currentTrialNum, clamped at zero. With 30 trials,
		// the count reaches 31 after the last balloon and the final increment, and Max keeps the
		// display at 0. Money values are multiplied by cashDisplayMultiplier for display only.
		currentBalloonText.text = I18n.FormatString(I18n._("bblbl", "{0}"), Mathf.Max(numberOfTrials - currentTrialNum, 0) );
        currentBankedText.text = I18n.FormatString(bankedAmountString, bankedTotalCents * cashDisplayMultiplier);
        bankButtonText.text = I18n.FormatString(bankButtonTextString, bankableCents * cashDisplayMultiplier);
    }

    private IEnumerator PumpBalloon()
    {
        // The pump's value is added before the pop roll, so the counter briefly shows the grown
        // amount even when this pump pops.
        numTimesInflated++;
		bankableCents += centsPerInflation;
    
        updateText();

        // Next(0, n) returns 0 to n-1, giving a 1/n pop chance, and the first pump of a balloon
        // can never pop. With a chance of 16, pump 2 pops with 1/15 and pump 3 with 1/14. Pump 16
        // rolls Next(0, 1), which is always 0, so at most 15 pumps can be banked.
        int check = random.Next(0, currentChanceOfPop);
        if (check == 0 && numTimesInflated > 1)
        {
            // baloon popped!
            DisableInput();

            yield return StartCoroutine(balloonController.Pop());
            currentTrialNum++;
            updateText();

            yield return new WaitForSeconds(postPopPause);
            api.Log("popped", levelId);
        }
		else
        {
            api.Log("inflate_balloon", levelId, bankableCents);
			yield return StartCoroutine(balloonController.Inflate());
		}

        // The true chance of pop for each pump is (1/currentChanceOfPop)
        if (numTimesInflated != 0)
        {
            currentChanceOfPop--;
        }
    }

    private IEnumerator GameSequence()
    {
        this.audioManager.PlayFancy(this.backgroundSound, this.backgroundVolume, true);
        // The API and the random source are assigned only after DoLevelStart completes, and input
        // stays blocked until the instructions end, so no pump can run before both exist.
        yield return StartCoroutine(DoLevelStart());
        
        api = SCAPI.personalityInstance;
        random = new System.Random();

        this.updateText();
        // The balloon stays hidden until its colours and chances are initialised.
        balloon.SetActive(false);

        StartCoroutine(AudioUtils.FadeAudioIn(audioFadeSecs));
        yield return StartCoroutine(screenFade.FadeIn());

        if (introController != null)
        {
            yield return StartCoroutine(introController.PlayIntro());
        }

        stopInput = true;
        bankButton.interactable = false;
        inflateButton.interactable = false;
        
        // On desktop the keys are enabled only after the desktop instructions finish.
        if (DeviceUtils.IsDesktopOS())
        {
            yield return StartCoroutine(desktopInstructions.ShowInstructions(this.levelId, 0, null, true));

            foreach (KeyboardKey key in desktopUI.GetComponentsInChildren<KeyboardKey>())
            {
                key.Disabled = false;
            }
        }
        else
        {
            yield return StartCoroutine(instructions.ShowInstructions(this.levelId, 0, null, true));
        }

        helpButton.GetComponent<Button>().interactable = true;

        var balloonTypes = new List<int>();

        // Colours are shuffled once, and each type then keeps one colour for the whole level. The
        // dictionary write repeats inside each loop but stores the same value, and a type with
        // zero balloons gets no entry.
        int[] balloonColours = new int[]{ 0, 1, 2 };
        RandomUtils.ShuffleList<int>(balloonColours);

        foreach (int i in Enumerable.Range(0, numberOfStrongBalloons))
        {
            balloonSpritesDict[0] = balloonColours[0];
            balloonTypes.Add(0);
        }

        foreach (int i in Enumerable.Range(0, numberOfMediumBalloons))
        {
            balloonSpritesDict[1] = balloonColours[1];
            balloonTypes.Add(1);
        }

        foreach (int i in Enumerable.Range(0, numberOfWeakBalloons))
        {
            balloonSpritesDict[2] = balloonColours[2];
            balloonTypes.Add(2);
        }


        balloonController.Initalise(balloonSpritesDict, balloonChances);
        // Shuffling the type list gives a random trial order with exact per-type counts; each
        // trial takes the front element and removes it.
        RandomUtils.ShuffleList<int>(balloonTypes);
        balloon.SetActive(true);

        stopInput = false;
        bankButton.interactable = true;
        inflateButton.interactable = true;

        helpButton.SetActive(true);

        foreach (int trialNum in Enumerable.Range(0, numberOfTrials))
        {
            haveBanked = false;
            inflatePressed = false;
            numTimesInflated = 0;
            currentTrialNum = trialNum;
            bankableCents = 0;
            updateText();
            balloonType = balloonTypes[0];
            balloonTypes.RemoveAt(0);

			// The pop odds restart from the value for this balloon's type on every new balloon.
			currentChanceOfPop = balloonChances[balloonType];

            yield return StartCoroutine(balloonController.NewBalloon(balloonType));

            // Input for a new balloon waits until help is closed.
            while(helpShowing)
            {
                yield return new WaitForFixedUpdate();
            }

            api.Log("new_trial", levelId, trialNum);
            api.Log("balloon_type", levelId, balloonType);
			EnableInput();

			// Polls the flags each physics tick and exits once a bank or a pop sets stopInput.
			while(!stopInput)
			{
				if (inflatePressed)
				{
					yield return StartCoroutine(PumpBalloon());
					inflatePressed = false;
				}

				yield return new WaitForFixedUpdate();
			}

			// Only the banked path adds money and advances currentTrialNum here, because a pop
			// already advanced it in PumpBalloon.
			if (haveBanked == true)
			{	
                DisableInput();
				
                yield return StartCoroutine(balloonController.Bank());

                var textAnim = currentBankedText.GetComponent<AnimBase>();
                if (textAnim)
                {
                    StartCoroutine(textAnim.Animate());
                }

                audioManager.Play(bankSound, 1f);
				
                api.Log("banked", levelId, bankableCents);

				bankedTotalCents = bankedTotalCents + bankableCents;
				currentTrialNum++;
				updateText();
				numInflatedArray[balloonType]++;
                balloon.GetComponent<Image>().CrossFadeAlpha(0f, 0.5f, false);

				yield return new WaitForSeconds( postBankPause );
			}
          }

        currentTrialNum++;
        updateText();

        helpButton.SetActive(false);
        muteButton.SetActive(false);

        if (introController != null)
        {
            yield return StartCoroutine(introController.PlayOutro());
        }

        StartCoroutine(AudioUtils.FadeAudioOut(audioFadeSecs));
        yield return StartCoroutine(screenFade.FadeOut());

        // The maximum is every balloon banked after balloonChances minus one pumps. With 10
        // balloons per type, chances of 16, 8 and 4, and 1 cent per pump, it is 150 + 70 + 30 =
        // 250 cents, so each cent scores 2 points and a perfect run scores 500.
        var calculatedMaximumCents = (numberOfStrongBalloons * (balloonChances[0] - 1) * centsPerInflation)
                                    + (numberOfMediumBalloons * (balloonChances[1] - 1) * centsPerInflation)
                                    + (numberOfWeakBalloons * (balloonChances[2] - 1) * centsPerInflation);
        var pointsPerCent = 500f / calculatedMaximumCents;

        // The completion item is a fixed 500, and the banked item is scored out of 500 and
        // truncated by the int cast. Its quantity is in hundredths of the displayed value: 250
        // cents at a multiplier of 0.01 show as 2.50 and are reported as 250.
        var scoreItems = new List<SessionInfo.LevelScoreItem>
        {
            new SessionInfo.LevelScoreItem
            {
                name = I18n._("lbl", "Task Complete"),
                quantityHundredths = null,
                score = 500,
            },

            new SessionInfo.LevelScoreItem
            {
                name = levelScoreString,
                quantityHundredths = Mathf.RoundToInt(bankedTotalCents * cashDisplayMultiplier * 100f),
                score = (int) (bankedTotalCents * pointsPerCent),
            },
        };

        yield return StartCoroutine(DoLevelEnd(pleaseWaitText, scoreItems));
    }
}
