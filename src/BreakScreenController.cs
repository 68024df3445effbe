/*
 * Shows a break screen between levels. Audio and screen fade in, then a continue dialog appears
 * alongside a title-screen button that fades in; afterwards the screen fades out and the next
 * scene loads asynchronously. The title-screen button sets quitGame and closes the dialog through
 * OkPressed, so both exits reach the same fade-out. GetNextScene then chooses the destination from
 * session state: the title screen on quit, the summary once all levels are done, and otherwise the
 * scene mapped from the next level's id and type.
 */
using GameCommon;
using GameCommon.Dialogs;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class BreakScreenController : MonoBehaviour
{
    [Header("Object References")]
    public ScreenFade screenFade;
    public MessageDialog messageDialog;
    public GameObject titleScreenButton;
    public GameObject loadingIndicator;

    [Header("Audio")]
    public SimpleAudioManager audioManager;
    public AudioClip backgroundLoop;
	[Range(0f, 1f)]
	public float backgroundVolume = 0.1f;

    private bool quitGame;

    public void Awake()
    {
        StartCoroutine(DoScreen());
    }

    public IEnumerator DoScreen()
    {
        if (backgroundLoop)
        {
            audioManager.PlayFancy(backgroundLoop, backgroundVolume, true);
        }

        StartCoroutine(AudioUtils.FadeAudioIn(1f));
        yield return StartCoroutine(screenFade.FadeIn());

        yield return new WaitForSeconds(1f);

        // The dialog's own button gets an extra listener that fades the title-screen button away
        // when the player continues.
        messageDialog.gameObject.GetComponentInChildren<Button>().onClick.AddListener(okButtonPressed);
        StartCoroutine(FadeButton(0f, 1f));
        
        string message = I18n._("msg", "We recommend that you now take a short break. Your progress has been saved so you" +
            " may leave the assessment and resume again later. Otherwise, press continue.");

        // The sequence pauses here until the dialog returns, either from its own button or from
        // the OkPressed call in TitleScreenButtonPressed.
        yield return messageDialog.DisplayMessage(message, I18n._("btn", "Continue"));

        yield return new WaitForSeconds(1f);

        StartCoroutine(AudioUtils.FadeAudioOut(1f));
        yield return StartCoroutine(screenFade.FadeOut());

        loadingIndicator.SetActive(true);

        var sceneLoader = SceneManager.LoadSceneAsync(this.GetNextScene());
        yield return sceneLoader;
    }

    public IEnumerator FadeButton(float from, float to)
    {
        titleScreenButton.SetActive(true);
        // Maps each value LerpOverTime yields onto the from-to range, one step per physics tick,
        // so the same method fades the button in or out.
        foreach (float val in LerpUtils.LerpOverTime(1f))
        {
            var currentVal = Mathf.Lerp(from, to, val);
            titleScreenButton.GetComponent<CanvasGroup>().alpha = currentVal;
            yield return new WaitForFixedUpdate();
        }
    }

    public void TitleScreenButtonPressed()
    {
        quitGame = true;
        StartCoroutine(FadeButton(1f, 0f));
        messageDialog.OkPressed();
    }

    public void okButtonPressed()
    {
        StartCoroutine(FadeButton(1f, 0f));
    }

    public string GetNextScene()
    {
        if (quitGame)
        {
            return "TitleScreen";
        }
        else
        {
            if (SessionInfo.instance.allLevelsCompleted)
            {
                return "GameSummary";
            }

            var nextLevelId = SessionInfo.instance.GetNextLevelId();
            // Every level type other than PERSONALITY uses the aptitude scene table.
            switch (SessionInfo.instance.GetLevelTypeById(nextLevelId))
            {
                case LevelType.PERSONALITY:
                    return GlobalConsts.PERSONALITY_LEVEL_ID_TO_SCENE[nextLevelId];

                default:
                    return GlobalConsts.APTITUDE_LEVEL_ID_TO_SCENE[nextLevelId];
            }
        }
    }

}
