// The TicketMaster scene: a ticket shows at the top (answer by its number: even Q, odd P) or at the bottom (answer by its
// picture: rounded Q, edgy P). Each ticket shows its number and, named, its picture.
using System.Collections.Generic;
using GameCommon;
using GameCommon.Dialogs;
using UnityEngine;
using UnityEngine.UI;

public static class TicketMaster {
    /// <summary>
    /// Build wires the controller, the animations and the desktop instruction actions to the
    /// objects made here, often through chained assignments, so each of them holds the same
    /// instance of a ticket, feedback text or key hint.
    /// </summary>
    public static void Build() {
        var level = Level.Root<TicketMasterLevelController>("TicketMaster");
        var root = level.transform;
        var animations = level.gameObject.AddComponent<SCTicketMasterLevelAnimations>();
        level.switchTrials = new List<TicketMasterLevelController.SwitchTrialSpec> {
            new() { runLength = 1, quantity = 4 }, new() { runLength = 2, quantity = 4 }, new() { runLength = 3, quantity = 3 } };
        level.numIntroTrialsPerPos = 15;
        level.numMixedTrials = 50;
        // Group A (rounded pictures, even numbers) is answered with Q, the yes key, and group B
        // (edgy pictures, odd numbers) with P; the instruction actions get these same arrays as
        // roundedShapes and edgyShapes.
        level.imageGroupA = Sprites("circle", "oval", "egg", "cloud");
        level.imageGroupB = Sprites("triangle", "square", "star", "hexagon");
        level.numberGroupA = new[] { "2", "4", "6", "8" };
        level.numberGroupB = new[] { "1", "3", "5", "7" };
        level.preventButtonMashing = true;
        level.backgroundVolume = 0.5f;
        level.backgroundSound = UI.Clip("ticketmaster_bgm");
        level.successSound = UI.Clip("success");
        level.errorSound = UI.Clip("error");
        level.slowSound = UI.Clip("slow");
        level.desktopCountdownSound = UI.Clip("countdown");
        level.audioManager = UI.AudioManager(root);
        level.screenFade = UI.ScreenFade(root);
        level.pleaseWaitText = Level.PleaseWait(root);

        // The ticket object is shared by the controller and the animations, and its number text
        // comes back through the out parameter.
        level.topItem = animations.topSymbol = Ticket("Top", root, out level.topItemText);
        level.bottomItem = animations.bottomSymbol = Ticket("Bottom", root, out level.bottomItemText);
        // The error overlays have empty text and go only to the animations and the instruction
        // actions, while Correct and Incorrect are shared with the controller too.
        animations.topError = Feedback("TopError", root);
        animations.bottomError = Feedback("BottomError", root);
        level.correct = animations.correct = Feedback("Correct", root, "Correct");
        level.incorrect = animations.incorrect = Feedback("Incorrect", root, "Incorrect");
        level.topInstruction = Feedback("TopHint", root, "_(Top ticket: its number. Even: Q, odd: P)lbl");
        level.bottomInstruction = Feedback("BottomHint", root, "_(Bottom ticket: its picture. Rounded: Q, edgy: P)lbl");
        level.remainingText = UI.Text("Remaining", root);
        // Yes reports answer 1 and No reports answer 0, matching the Q and P desktop keys set
        // below.
        level.yesButton = UI.Button("Yes", root, "_(Yes)btn", () => level.AnswerSelected(1));
        level.noButton = UI.Button("No", root, "_(No)btn", () => level.AnswerSelected(0));

        // The key hints sit under an object that starts inactive, so they stay hidden until that
        // object is switched on.
        level.desktopObjects = UI.Object("KeyHints", root, false);
        level.leftKeyboardUIKey = Level.Key(level.desktopObjects.transform, KeyCode.Q, "_(Q: yes)lbl");
        level.rightKeyboardUIKey = Level.Key(level.desktopObjects.transform, KeyCode.P, "_(P: no)lbl");
        level.desktopYesKey = KeyCode.Q;
        level.desktopNoKey = KeyCode.P;
        // The start dialog is built inactive, and its PressKeysToContinueDialog listens only for
        // Space.
        var start = UI.Object("StartDialog", root, false);
        UI.Text("StartDialog", start.transform, "_(Press Space to start)lbl");
        level.desktopStartGameDialog = start.AddComponent<PressKeysToContinueDialog>();
        level.desktopStartGameDialog.keys = new[] { KeyCode.Space };
        // The single countdown text is deactivated right after it is made.
        level.countdownTexts = new[] { UI.Text("Countdown", root) };
        level.countdownTexts[0].gameObject.SetActive(false);

        // Here yes and no point at the Q and P key hints rather than at the Yes and No buttons,
        // and desktopInstructions is the InstructionController on the actions' own object.
        var actions = Level.Instructions<SCTicketMasterDesktopInstructionActions>(root, "desktop");
        level.desktopInstructions = actions.instructionController = actions.GetComponent<InstructionController>();
        actions.topItem = level.topItem;
        actions.bottomItem = level.bottomItem;
        actions.yesButton = level.leftKeyboardUIKey;
        actions.noButton = level.rightKeyboardUIKey;
        actions.roundedShapes = level.imageGroupA;
        actions.edgyShapes = level.imageGroupB;
        actions.topErrorOverlay = animations.topError;
        actions.bottomErrorOverlay = animations.bottomError;
    }

    /// <summary>
    /// Each name becomes an empty Sprite that carries only that name, which PictureName later shows
    /// as text.
    /// </summary>
    static Sprite[] Sprites(params string[] names) {
        return System.Array.ConvertAll(names, name => new Sprite { name = name });
    }

    // "<position>Ticket" with its number "<position>Number" (the first text in it) and picture "<position>Picture".
    static GameObject Ticket(string position, Transform parent, out TextWrapper number) {
        // The ticket starts inactive, and its Image is the one whose sprite PictureName reads.
        var ticket = UI.Add<Image>(position + "Ticket", parent, false);
        number = UI.Text(position + "Number", ticket.transform);
        // PictureName sits on the ticket's own object, so it runs only while that ticket is
        // active.
        var picture = ticket.gameObject.AddComponent<PictureName>();
        picture.image = ticket;
        picture.text = UI.Text(position + "Picture", ticket.transform);
        return ticket.gameObject;
    }

    /// <summary>
    /// The feedback object starts inactive and holds one text of the same name, which is empty
    /// unless a text is given.
    /// </summary>
    static GameObject Feedback(string name, Transform parent, string text = "") {
        var feedback = UI.Object(name, parent, false);
        UI.Text(name, feedback.transform, text);
        return feedback;
    }

    // The headless screen has no pictures: this shows an image's sprite by its name.
    class PictureName : MonoBehaviour {
        public Image image;
        public TextWrapper text;

        /// <summary>
        /// Each frame, after the updates have run, the picture text is set to the current sprite's
        /// name, or to an empty string when there is no sprite.
        /// </summary>
        void LateUpdate() {
            text.text = image.sprite == null ? "" : image.sprite.name;
        }
    }
}
