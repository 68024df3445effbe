// The Promotional scene: watch the stamps on the brochures (Brochure0..3), then click the brochures stamped "include" in
// their order; in the second part leave out those stamped "exclude".
using GameCommon;
using GameCommon.Animations;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the Promotional level: the controller gets its sequence limits, pauses and sounds, then
/// four brochure buttons in a row, each with a flashing overlay, and a stamp indicator that is
/// shared with the level's animations. A Stamp component prints the shown stamp and the brochure
/// beneath it after every frame, matching them by x position. The help button is made and then
/// hidden, and the mute button is added without keeping it.
/// </summary>
public static class Promotional {
    public static void Build() {
        var level = Level.Root<PromotionalLevelController>("Promotional");
        var root = level.transform;
        level.maxConsecutiveFailures = 2;
        level.minSequenceLength = 2;
        level.maxSequenceLength = 4;
        level.sequenceIncrease = 1;
        level.numDistractors = 2;
        level.endTimeoutSeconds = 1f;
        level.preSequencePause = 1f;
        level.postAnswerPause = 1f;
        level.sequenceItemPause = 0.75f;
        level.postSequenceItemPause = 0.3f;
        level.backgroundVolume = 0.5f;
        level.backgroundSound = UI.Clip("promotional_bgm");
        level.clickSound = UI.Clip("click");
        level.audioManager = UI.AudioManager(root);
        level.screenFade = UI.ScreenFade(root);
        level.loadingIndicator = Level.PleaseWait(root);
        // Unlike the other objects, the loading indicator is shown as soon as the scene is built.
        level.loadingIndicator.SetActive(true);
        level.frame = UI.Add<Image>("Frame", root);
        level.background = UI.Add<Image>("Background", root);
        // An empty array is given rather than none at all.
        level.boxes = new GameObject[0];

        // Each brochure's child 0 is its overlay, flashed white (a tap), green (right) or red (wrong).
        level.brochures = new Button[4];
        for (int i = 0; i < 4; i++) {
            // The index is copied so each brochure's click reports its own number.
            int number = i;
            var brochure = level.brochures[i] = UI.Add<Button>("Brochure" + i, root);
            brochure.gameObject.AddComponent<Image>();
            // The x positions are 200 * i - 300, i.e. -300, -100, 100 and 300, so no two brochures
            // share an x, which Stamp.At relies on.
            brochure.transform.localPosition = new Vector3(200f * i - 300f, 0f, 0f);
            brochure.onClick.AddListener(() => level.BrochureTapped(number));
            var overlay = UI.Add<Image>("Overlay", brochure.transform, false);
            // The overlay starts as fully transparent white.
            overlay.color = new Color(1f, 1f, 1f, 0f);
            var flash = overlay.gameObject.AddComponent<UIPunchColourAnim>();
            // Flash colour 0 is white, 1 green and 2 red; each ends at the overlay's transparent
            // colour.
            flash.startColours = new[] { Color.white, new Color(0f, 1f, 0f, 1f), Color.red };
            flash.endColours = new[] { overlay.color, overlay.color, overlay.color };
        }

        var indicator = UI.Add<BrochureIndicator>("StampIndicator", root, false);
        // The animations hold the same indicator object as the Stamp component below.
        root.gameObject.AddComponent<SCPromotionalLevelAnimations>().indicator = indicator;
        UI.Add<Image>("StampImage", indicator.transform);
        indicator.enterAnim = indicator.gameObject.AddComponent<PunchAnim>();
        indicator.includeSprite = new Sprite { name = "include" };
        indicator.excludeSprite = new Sprite { name = "exclude" };
        indicator.correctSprite = new Sprite { name = "correct" };
        indicator.stampSounds = new[] { UI.Clip("stamp") };
        indicator.correctSound = UI.Clip("correct");
        indicator.wrongSound = UI.Clip("wrong");
        indicator.audioManager = level.audioManager;
        indicator.imageScale = 1f;
        // The cross is a child of the root, not of the indicator, so it shows or hides on its own.
        indicator.cross = UI.Add<Image>("Cross", root, false).gameObject;
        var stamp = UI.Text("Stamp", root).gameObject.AddComponent<Stamp>();
        stamp.indicator = indicator;
        stamp.brochures = level.brochures;

        var actions = Level.Instructions<Level.TextPages>(root, "desktop");
        level.desktopInstructionController = actions.GetComponent<InstructionController>();
        level.helpButton = Level.Help(root, level.desktopInstructionController, null, level.HelpStarted, level.HelpEnded);
        // The help button starts hidden.
        level.helpButton.gameObject.SetActive(false);
        // The mute button is added under the root, and the returned object is not kept.
        Level.Mute(root);
    }

    // The headless screen's picture of the stamp: "<stamp> <brochure>", e.g. "include Brochure2", or "wrong <brochure>" for
    // the cross.
    class Stamp : MonoBehaviour {
        public BrochureIndicator indicator;
        public Button[] brochures;

        void LateUpdate() {
            string text = string.Empty;
            // The stamp's name comes from the first Image found in the indicator or its children.
            if (indicator.gameObject.activeSelf) text = indicator.GetComponentInChildren<Image>().sprite.name + At(indicator.transform);
            // When the cross shows, its text replaces the stamp's, even if the indicator is shown
            // too.
            if (indicator.cross.activeSelf) text = "wrong" + At(indicator.cross.transform);
            GetComponent<TextWrapper>().text = text;
        }

        /// <summary>
        /// The brochure whose world x equals the given object's world x supplies the name, e.g. "
        /// Brochure2" for the one placed third from the left.
        /// </summary>
        string At(Transform stamp) => " " + System.Array.Find(brochures, b => b.transform.position.x == stamp.position.x).name;
    }
}
