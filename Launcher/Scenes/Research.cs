// The Research scene: read a passage (PageDown, PageUp) and judge each statement on it: click Answer, then True, False
// or CannotSay, then Confirm (Cancel closes the list). Two practice statements, with their answers explained, come first.
using GameCommon;
using GameCommon.Aptitude;
using GameCommon.Dialogs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds the Research level: a controller with sounds and loading indicators, a Gui group holding
/// the paginated passage, statement, statement number with its progress bar, timer and answer
/// modal, then the dialogs and three sets of instructions. The desktop instructions receive the
/// level's own passage, texts and buttons, each with a dimmable, plus an example statement on the
/// practice passage. The two practice sets highlight phrases of that passage, and their instruction
/// controllers become the explanations of the two practice statements.
/// </summary>
public static class Research {
    /// <summary>
    /// Every example and practice item gets this text as its passage, and each practice highlight
    /// below is quoted word for word from it.
    /// </summary>
    const string PRACTICE_PASSAGE = "Greenfield Bakery opened its first shop in 2015 and now has six shops across the region. "
        + "All of its bread is baked overnight in one central kitchen and delivered to the shops before they open at seven.\n\n"
        + "Last spring the bakery began to sell its bread online. Online orders are collected from the shops rather than "
        + "delivered, and the bakery says it has no plans to offer home delivery this year.";

    public static void Build() {
        var level = Level.Root<ResearchLevelController>("Research");
        var root = level.transform;
        level.backgroundSound = UI.Clip("research_bgm");
        level.backgroundVolume = 0.5f;
        level.audioManager = UI.AudioManager(root);
        level.screenFade = UI.ScreenFade(root);
        level.sceneLoadingIndicator = Level.PleaseWait(root);
        level.itemLoadingIndicator = UI.Add<Image>("ItemLoading", root, false).gameObject;
        // The event system is kept only to be handed to the instructions.
        var eventSystem = UI.Add<EventSystem>("EventSystem", root);
        // Background and Gui are each the single dimmable in their arrays.
        level.instructionsBackground = new[] { UI.Add<UIDimmable>("Background", root) };
        var gui = UI.Add<UIDimmable>("Gui", root);
        level.instructionsGui = new[] { gui };

        level.passage = Passage(gui.transform);
        level.questionText = UI.Text("Statement", gui.transform);
        level.itemNumberText = UI.Text("StatementNumber", gui.transform);
        // The statement bar is a child of the statement number text, not of Gui.
        level.itemNumberProgress = Level.ProgressBar("StatementBar", level.itemNumberText.transform);
        (level.timerText, level.timerProgress, level.timerAnim) = Level.Timer(gui.transform);

        // The modal is given a function that makes its option buttons inside the list it passes,
        // in the order True, False, CannotSay.
        var modal = level.answerModal = Level.AnswerModal(gui.transform,
            list => new[] { Option("True", list), Option("False", list), Option("CannotSay", list) });
        level.confirmButton = modal.confirm;

        level.messageDialog = UI.MessageDialog("Message", root);
        level.startPracticeDialog = UI.MessageDialog("PracticeStart", root,
            "_(Now try two practice statements. They have no time limit.)lbl", "_(Start)btn");
        // The dialog's two buttons are RepeatYes and RepeatNo, labelled Yes and No.
        level.repeatPracticeDialog = UI.YesNoDialog("RepeatPractice", root, "RepeatYes", "_(Yes)btn", "RepeatNo", "_(No)btn");
        level.repeatPracticeDialog.messageText.text = "_(Would you like to see the instructions and practise again?)lbl";

        var actions = Level.Instructions<SCResearchInstructionActions>(root, "desktop");
        level.desktopInstructionController = actions.GetComponent<InstructionController>();
        // The same help button is kept by both the level and the instructions.
        level.helpButton = actions.helpButton = Level.Help(gui.transform, level.desktopInstructionController, null,
            level.OnHelpStarted, level.OnHelpFinished).button;
        actions.passage = level.passage;
        // These GetComponent calls find the dimmables that Passage and PageButton added, while the
        // texts below get new ones added here.
        actions.passageDimmable = level.passage.GetComponent<UIDimmable>();
        actions.pageUpButton = level.passage.upButton;
        actions.pageUpDimmable = level.passage.upButton.GetComponent<UIDimmable>();
        actions.pageDownButton = level.passage.downButton;
        actions.pageDownDimmable = level.passage.downButton.GetComponent<UIDimmable>();
        actions.pageIndicatorDimmable = level.passage.pageIndicatorContainer.GetComponent<UIDimmable>();
        actions.questionContentText = level.questionText;
        actions.questionDimmable = level.questionText.gameObject.AddComponent<UIDimmable>();
        actions.questionNumberText = level.itemNumberText;
        actions.questionNumberDimmable = level.itemNumberText.gameObject.AddComponent<UIDimmable>();
        actions.questionNumberProgress = level.itemNumberProgress;
        actions.timeRemainingText = level.timerText;
        actions.timeRemainingDimmable = level.timerText.gameObject.AddComponent<UIDimmable>();
        actions.timeRemainingProgress = level.timerProgress;
        actions.eventSystem = eventSystem;
        // The example statement is about the practice passage, so the walkthrough shows a real
        // passage.
        actions.exampleQuestion = Item("Greenfield Bakery has six shops.");
        actions.questionsPerPassage = 3;
        actions.answermodal = modal;
        actions.answerButton = modal.trigger;
        actions.answerDimmable = modal.gameObject.AddComponent<UIDimmable>();
        actions.confirmButton = modal.confirm;

        var practice1 = Level.Instructions<SCResearchPractice1Actions>(root, "practice1");
        practice1.passage = level.passage;
        // Both highlights are phrases of the practice passage that bear on whether each shop bakes
        // its own bread.
        practice1.PassageHighlight1 = "All of its bread is baked overnight in one central kitchen";
        practice1.PassageHighlight2 = "delivered to the shops before they open";
        var practice2 = Level.Instructions<SCResearchPractice2Actions>(root, "practice2");
        practice2.passage = level.passage;
        practice2.PassageHighlight1 = "now has six shops across the region";
        practice2.PassageHighlight2 = "began to sell its bread online";
        practice2.PassageHighlight3 = "Online orders are collected from the shops";
        // The first practice statement is explained by the practice1 instructions and the second
        // by practice2.
        level.practiceQuestions = new[] {
            Practice("Each shop bakes its own bread.", practice1.GetComponent<InstructionController>()),
            Practice("Online sales have grown since last spring.", practice2.GetComponent<InstructionController>()),
        };
    }

    // The passage's text "Passage" grows with its text inside a viewport of 600 x 400 (ten lines of 33 characters).
    static PaginatedPassage Passage(Transform parent) {
        var passage = UI.Add<PaginatedPassage>("PassagePanel", parent);
        passage.gameObject.AddComponent<UIDimmable>();
        passage.scroll = UI.Add<ScrollRect>("Scroll", passage.transform);
        // The viewport is 600 by 400 units, and the passage text is placed inside it.
        passage.scroll.viewport = (RectTransform)UI.Object("Viewport", passage.scroll.transform).transform;
        passage.scroll.viewport.sizeDelta = new Vector2(600f, 400f);
        passage.textObject = UI.Text("Passage", passage.scroll.viewport);
        // The size fitter sets the text's height from its content, which is what gives the scroll
        // rect something to scroll.
        passage.textObject.gameObject.AddComponent<ContentSizeFitter>();
        passage.scroll.content = passage.textObject.rectTransform;
        // With both anchors at the top and stretched across, a zero size makes the text exactly as
        // wide as the viewport and leaves its height to the fitter.
        passage.scroll.content.anchorMin = new Vector2(0f, 1f);
        passage.scroll.content.anchorMax = new Vector2(1f, 1f);
        passage.scroll.content.sizeDelta = Vector2.zero;
        // The up button is labelled "^" and the down button "v".
        passage.upButton = PageButton("PageUp", "^", passage, passage.OnPageUpPressed);
        passage.downButton = PageButton("PageDown", "v", passage, passage.OnPageDownPressed);
        passage.pageIndicatorContainer = (RectTransform)UI.Object("Pages", passage.transform).transform;
        passage.pageIndicatorContainer.gameObject.AddComponent<UIDimmable>();
        // The page image is only a hidden model that the page indicators are made from.
        passage.pageIndicatorTemplate = UI.Add<Image>("Page", passage.transform, false);
        passage.pageIndicatorOn = new Sprite { name = "page_on" };
        passage.pageIndicatorOff = new Sprite { name = "page_off" };
        return passage;
    }

    // Shown only when there is a page that way: its label prints as it comes into view.
    static UIButton PageButton(string name, string label, PaginatedPassage passage, UnityEngine.Events.UnityAction onClick) {
        // Only the plain button's game object is kept; the method returns the UIButton added to
        // it.
        var button = UI.Button(name, passage.transform, label, onClick).gameObject;
        button.AddComponent<UIDimmable>();
        return button.AddComponent<UIButton>();
    }

    static Button Option(string name, Transform list) {
        // The label key is the name, except CannotSay which becomes "_(Cannot say)btn"; True gives
        // "_(True)btn".
        var option = UI.Button(name, list, "_(" + (name == "CannotSay" ? "Cannot say" : name) + ")btn");
        option.gameObject.AddComponent<UIButton>();
        return option;
    }

    static VerbalReasoningComprehension Item(string statement) {
        // Every item made here has passage id 1 and the same practice passage.
        return new VerbalReasoningComprehension { passageId = 1, passageText = PRACTICE_PASSAGE, questionText = statement };
    }

    /// <summary>
    /// The same instruction controller serves as both the desktop and the mobile explanation.
    /// </summary>
    static ResearchExampleQuestion Practice(string statement, InstructionController answerInstructions) {
        return new ResearchExampleQuestion {
            item = Item(statement), answerDesktopInstructions = answerInstructions, answerMobileInstructions = answerInstructions,
        };
    }
}
