// The StickyNotes scene: four sticky notes with a pattern of symbols and an empty fifth; click the answer note that comes
// next ("Answer1".."Answer4"), then "OK". A note shows its symbols row by row (see AbstractItemDisplay).
using System.Linq;
using GameCommon;
using UnityEngine;
using UnityEngine.UI;

public static class StickyNotes {
    public static void Build() {
        // Builds the level controller and its UI, then the instructions' example, which reuses the
        // note and answer helpers below.
        var level = Level.Root<StickyNotesLevelController>("StickyNotes");
        var root = level.transform;
        level.itemFadeTime = 0.3f;
        level.audioFadeOutSecs = 1f;
        level.backgroundVolume = 0.5f;
        level.backgroundSound = UI.Clip("stickynotes_bgm");
        level.audioManager = UI.AudioManager(root);
        level.screenFade = UI.ScreenFade(root);
        level.sceneLoadingIndicator = Level.PleaseWait(root);
        // The message dialog is the level's own LevelErrorDialog, not a new dialog made here.
        level.messageDialog = level.LevelErrorDialog;
        level.introImage = UI.Add<Image>("IntroImage", root);
        level.outroImage = UI.Add<Image>("OutroImage", root);
        level.timerText = UI.Text("Timer", root);
        // The timer flash alternates white and red twice a second, but starts disabled so the
        // timer shows steady until enabled.
        level.timerTextFlash = level.timerText.gameObject.AddComponent<UIAnimateGraphicColor>();
        level.timerTextFlash.colors = new[] { Color.white, Color.red };
        level.timerTextFlash.framesPerSecond = 2f;
        level.timerTextFlash.enabled = false;
        level.itemNumberText = UI.Text("Question", root);

        level.itemGroup = UI.Add<CanvasGroup>("Notes", root);
        level.itemLoadingIndicators = UI.Add<Image>("ItemLoading", root, false).gameObject;
        level.questionScreens = new GameObject[5];
        // Five note screens, "Note1" to "Note5", each with a text child of the same name for its
        // pattern.
        for (int i = 0; i < 5; i++) level.questionScreens[i] = Note("Note" + (i + 1), level.itemGroup.transform).gameObject;
        level.answerButtons = new GameObject[4];
        for (int i = 0; i < 4; i++) {
            // The loop variable is copied so each lambda keeps its own index; capturing i itself
            // would leave every button reporting 4 once the loop ends.
            int answer = i;
            // Button names count from 1 but AnswerSelected gets 0 to 3, so "Answer1" reports 0.
            var button = UI.Button("Answer" + (i + 1), level.itemGroup.transform, string.Empty, () => level.AnswerSelected(answer));
            // The AbstractItemDisplay writes its pattern into the button's own label, found among
            // its children.
            button.gameObject.AddComponent<AbstractItemDisplay>().text = button.GetComponentInChildren<TextWrapper>();
            level.answerButtons[i] = AnswerLook(button.gameObject);
        }
        level.okButton = UI.Button("OK", level.itemGroup.transform, "_(OK)btn", level.AnswerConfirmed).gameObject;

        var actions = Level.Instructions<StickyNotesInstructionsActions>(root, "desktop");
        level.desktopInstructionsController = actions.GetComponent<InstructionController>();
        actions.itemFadeTime = level.itemFadeTime;
        // An orange shade (0.97, 0.66, 0), used also as the timer flash colour in the example.
        actions.exampleColour = new Color(0.97f, 0.66f, 0f, 1f);
        actions.timerTextAnimation = level.timerTextFlash;
        actions.timerTextFlashColour = actions.exampleColour;
        // The example (the triangles' images are the notes'): a triangle going round the edge; the next note has it below.
        actions.itemContainer = UI.Add<CanvasGroup>("Example", root);
        // The example container starts fully transparent.
        actions.itemContainer.alpha = 0f;
        // The triangle steps top-left, top-centre, top-right, then middle-right, so the next step
        // is bottom-right, the pattern of options[0].
        actions.wanderingTriangles = new[] { "LB1 . . / . . . / . . .", ". LB1 . / . . . / . . .", ". . LB1 / . . . / . . .", ". . . / . . LB1 / . . ." }
            .Select((pattern, i) => Example("Example" + (i + 1), actions.itemContainer.transform, pattern)).ToArray();
        var options = new[] { ". . . / . . . / . . LB1", "LB1 . . / . . . / . . .", ". . . / . LB1 . / . . .", ". . . / . . . / LB1 . ." }
            .Select((pattern, i) => Example("ExampleAnswer" + (i + 1), actions.itemContainer.transform, pattern)).ToArray();
        actions.answerTriangleImage = options[0];
        // Only options[0] gets the answer look, and that component is kept as the correct answer;
        // the other three options are plain images.
        actions.correctAnswerButton = AnswerLook(options[0].gameObject).GetComponent<StickyNotesAnswerButton>();
        // The example's OK is only a text, not a button, and starts hidden.
        actions.okButton = UI.Text("ExampleOK", actions.itemContainer.transform, "_(OK)btn").gameObject;
        actions.okButton.SetActive(false);

        var help = Level.Help(root, level.desktopInstructionsController, null, level.OnHelpStart, level.OnHelpEnd);
        // The help button starts non-interactable, and the level and its instructions share this
        // one button.
        help.button.interactable = false;
        level.helpButton = actions.helpButton = help.button;
        Level.Mute(root);
    }

    /// <summary>
    /// A note is an AbstractItemDisplay whose text child has the note's name.
    /// </summary>
    static AbstractItemDisplay Note(string name, Transform parent) {
        var note = UI.Add<AbstractItemDisplay>(name, parent);
        note.text = UI.Text(name, note.transform);
        return note;
    }

    /// <summary>
    /// An example note is an image whose text child shows the fixed pattern given.
    /// </summary>
    static Image Example(string name, Transform parent, string pattern) {
        var note = UI.Add<Image>(name, parent);
        UI.Text(name, note.transform, pattern);
        return note;
    }

    // An answer note's look (on an object with an Image): highlighted while selected.
    static GameObject AnswerLook(GameObject note) {
        var look = note.AddComponent<StickyNotesAnswerButton>();
        // Both sprites are new objects with only a name set; StickyNotesAnswerButton swaps between
        // them.
        look.normalSprite = new Sprite { name = "note" };
        look.highlightedSprite = new Sprite { name = "note_selected" };
        return note;
    }
}
