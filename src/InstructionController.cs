using System.Collections;
using GameCommon;
using GameMetricsApi;
using LitJson;
using UnityEngine;

// Shows a level's instruction pages one by one in its box, and runs their actions (the InstructionActions beside it).
// The pages ship with the game in Resources/instructions/<level id>.json: { "<pages>": { "<number>": "<text>", ... }, ... },
// numbered as the actions number them. A page goes on with a tap (Next), Return, or when an action says so.
public class InstructionController : MonoBehaviour
{
    [Tooltip("Which pages of the level's file this shows, e.g. desktop")]
    public string pages;
    public InstructionBox instructionBox;
    public GameObject dismissButton;

    public bool AllowScreenTap { get; set; }
    public bool ContinueInstructions { get; set; }

    private bool tapped;
    private bool dismissed;

    public void ScreenTapped()
    {
        tapped = true;
    }

    public void DismissPressed()
    {
        dismissed = true;
    }

    // The pages numbered from startIndex up to (not including) maxIndex, or to the last.
    public IEnumerator ShowInstructions(string levelId, int startIndex = 0, int? maxIndex = null, bool show_dismiss_option = false)
    {
        var log = SCAPI.GetLoggerForScene();
        var actions = GetComponent<InstructionActions>();
        JsonData texts = JsonMapper.ToObject(Resources.Load<TextAsset>("instructions/" + levelId).text)[pages];
        int shown = startIndex;

        AllowScreenTap = true;
        ContinueInstructions = false;
        dismissed = false;
        instructionBox.gameObject.SetActive(true);
        dismissButton.SetActive(show_dismiss_option);
        actions.Setup();

        foreach (string key in texts.Keys)
        {
            int n = int.Parse(key);
            if (n < startIndex || n >= maxIndex || dismissed)
            {
                continue;
            }

            shown = n;
            instructionBox.Show(I18n._((string)texts[key]));
            actions.DoInstruction(n, instructionBox);
            log(API.EVENT_SHOW_INSTRUCTION, levelId, n);
            tapped = false;
            do
            {
                yield return null;
            } while (!ContinueInstructions && !dismissed && !(AllowScreenTap && (tapped || Input.GetKeyDown(KeyCode.Return))));
            ContinueInstructions = false;
        }

        log(API.EVENT_DISMISS_INSTRUCTION, levelId, shown);
        actions.CleanUp();
        dismissButton.SetActive(false);
        instructionBox.gameObject.SetActive(false);
    }
}
