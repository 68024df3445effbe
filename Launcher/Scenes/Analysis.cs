// The Analysis scene: its charts are downloaded first (MessageOK starts it); then a question on each chart: click Answer, then
// one of its options (Option1 to Option6), then Confirm (Cancel closes the list). Two practice questions, with their answers
// explained, come first.
using System.Linq;
using GameCommon;
using GameCommon.Aptitude;
using GameCommon.Dialogs;
using UnityEngine;
using UnityEngine.UI;

public static class Analysis {
    public static void Build() {
        var level = Level.Root<AnalysisLevelController>("Analysis");
        var root = level.transform;
        level.backgroundSound = UI.Clip("analysis_bgm");
        level.backgroundVolume = 0.5f;
        level.audioManager = UI.AudioManager(root);
        level.screenFade = UI.ScreenFade(root);
        level.sceneLoadingIndicator = Level.PleaseWait(root);
        // The item-loading image starts inactive.
        level.itemLoadingIndicator = UI.Add<Image>("ItemLoading", root, false).gameObject;
        level.instructionsBackground = new[] { UI.Add<UIDimmable>("Background", root) };
        var gui = UI.Add<UIDimmable>("Gui", root);
        level.instructionsGui = new[] { gui };

        level.imageDownloadProgress = Level.ProgressBar("DownloadBar", root, false);
        // The "Downloaded" text gets a Percent component that points at the download bar, so the
        // text follows the bar's progress every frame.
        UI.Text("Downloaded", level.imageDownloadProgress.transform).gameObject.AddComponent<Percent>().bar = level.imageDownloadProgress;
        level.chartImage = UI.Add<Image>("Chart", gui.transform);
        level.questionText = UI.Text("Question", gui.transform);
        level.itemNumberText = UI.Text("QuestionNumber", gui.transform);
        level.itemNumberProgress = Level.ProgressBar("QuestionBar", level.itemNumberText.transform);
        (level.timerText, level.timerProgress, level.timerAnim) = Level.Timer(gui.transform);

        // Enumerable.Range(1, 6) yields 1 to 6. These six buttons, "Option1" to "Option6", are
        // created inside the modal's list window with empty labels.
        var modal = level.answerModal = Level.AnswerModal(gui.transform,
            list => Enumerable.Range(1, 6).Select(i => UI.Button("Option" + i, list, string.Empty)).ToArray());
        // The answer buttons are the same GameObjects as the modal's drop-down options, each given
        // a UIButton. The level and the modal therefore act on one set of buttons.
        level.answerButtons = modal.dropdownOptions.Select(option => option.gameObject).ToArray();
        foreach (var option in level.answerButtons) option.AddComponent<UIButton>();
        // The level's confirm button is the modal's own "Confirm" button.
        level.confirmButton = modal.confirm;

        level.messageDialog = UI.MessageDialog("Message", root);
        level.startPracticeDialog = UI.MessageDialog("PracticeStart", root,
            "_(Now try two practice questions. They have no time limit.)lbl", "_(Start)btn");
        level.repeatPracticeDialog = UI.YesNoDialog("RepeatPractice", root, "RepeatYes", "_(Yes)btn", "RepeatNo", "_(No)btn");
        level.repeatPracticeDialog.messageText.text = "_(Would you like to see the instructions and practise again?)lbl";

        level.desktopInstructions = Level.Instructions<Level.TextPages>(root, "desktop").GetComponent<InstructionController>();
        level.helpButton = Level.Help(gui.transform, level.desktopInstructions, null, level.OnHelpStarted, level.OnHelpFinished).button;
        // The stem ids 1 and 2 link each practice question to its chart sprite and its answer
        // pages, "practice1" and "practice2".
        level.practiceQuestions = new[] {
            Practice(1, "Which region sold the most in 2020?", new[] { "North", "South", "East", "West" }, root),
            Practice(2, "How many visitors did the museum have in June?", new[] { "1,000", "1,500", "2,000", "2,500" }, root),
        };
    }

    // A practice question on the placeholder chart practice<stem id>, its answer explained by the pages practice<stem id>.
    static AnalysisExampleQuestion Practice(int stemId, string question, string[] options, Transform root) {
        // A single controller serves as both the desktop and the mobile answer explanation.
        var answer = Level.Instructions<Level.TextPages>(root, "practice" + stemId).GetComponent<InstructionController>();
        return new AnalysisExampleQuestion {
            item = new NumericalReasoningChartQuestion { stemId = stemId, questionText = question, options = options.ToList() },
            chartImage = new Sprite { name = "practice" + stemId },
            answerDesktopInstructions = answer, answerMobileInstructions = answer,
        };
    }

    // The headless screen's picture of the download bar: the share of the charts downloaded.
    class Percent : MonoBehaviour {
        /// <summary>
        /// The bar whose progress is shown. It must be set before the first LateUpdate.
        /// </summary>
        public ProgressIndicator bar;

        /// <summary>
        /// LateUpdate runs after the frame's Update calls, so the text shows that frame's progress.
        /// Mathf.RoundToInt rounds halves to even. For example, 0.456 gives "46%" and 0.125 gives
        /// "12%".
        /// </summary>
        void LateUpdate() => GetComponent<TextWrapper>().text = Mathf.RoundToInt(bar.progress * 100) + "%";
    }
}
