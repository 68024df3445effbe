// Issue 25: GameCommon's parts that no level of the launcher reaches in these ways: a map's key given a taken value, the
// phone's hand choice shown twice, a passage's words coloured past its rich-text tags, fades from a partial alpha.
using GameCommon;
using GameCommon.Dialogs;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameCommonTests {
    [Fact]
    public void AKeyGivenAValueThatIsTakenKeepsItsOwn() {
        // Both entries are added through the collection initializer, so each key and value starts
        // out in both directions.
        var levels = new BiDictionary<string, string> { { "navigation", "Navigation" }, { "research", "Research" } };
        // Assigning a value that already belongs to another key must throw and leave both mappings
        // as they were, which the next two asserts check from each side.
        Assert.Throws<ArgumentException>(() => levels["navigation"] = "Research");
        Assert.Equal("Navigation", levels["navigation"]);
        Assert.Equal("navigation", levels.Inverse()["Navigation"]);
    }

    [Fact]
    public void TheHandChoiceIsAnsweredEachTimeItShows() {
        Headless.Reset();
        var dialog = UI.Object("Hand", null, false).AddComponent<BinaryChoiceDialog>();
        dialog.messageText = UI.Text("Hand", dialog.transform);
        dialog.leftButton = UI.Button("LeftHand", dialog.transform, "Left", dialog.LeftButtonPressed);
        dialog.rightButton = UI.Button("RightHand", dialog.transform, "Right", dialog.RightButtonPressed);
        dialog.confirmButton = UI.Button("HandOK", dialog.transform, "OK", dialog.OkPressed);
        var host = UI.Add<GameRun.Host>("Host");
        var commands = new Commands();
        // Right then left, expecting 1 and 0, checks that a dialog shown and closed once still
        // reports a fresh choice the second time.
        foreach (var (hand, choice) in new[] { ("RightHand", 1), ("LeftHand", 0) }) {
            // answer is reset for each pass, so the first pass's value can't satisfy the second
            // assert.
            int? answer = null;
            host.StartCoroutine(dialog.DisplayChoice(a => answer = a));
            commands.Add("click " + hand);
            commands.Add("click HandOK");
            // The 600-frame cap keeps a dialog that never closes from hanging the test; answer
            // then stays null and the assert fails.
            for (int frame = 0; frame < 600 && dialog.gameObject.activeSelf; frame++) { // until it is closed
                Headless.Frame();
                commands.Step();
            }
            Assert.Equal(choice, answer);
        }
    }

    [Fact]
    public void ColoursAndFadesReachTheirTargets() {
        Headless.Reset();
        // The tags are not drawn, so "Bees hum" gives 8 characters of 4 vertices each, 32 colours
        // in all.
        var passage = UI.Text("Passage", null, "<b>Bees</b> hum");
        ColourUtils.ChangeTMPSubstringColour(passage, "hum", new Color32(255, 0, 0, 255));
        // "hum" starts at visible character 5, not at string index 12, so vertices 0–19 keep red 0
        // and the last 12 become 255.
        Assert.Equal(Enumerable.Repeat(0, 20).Concat(Enumerable.Repeat(255, 12)), passage.textInfo.meshInfo[0].colors32.Select(c => (int)c.r));

        var card = UI.Add<Image>("Card");
        // Both fades start from a partial alpha of 0.5 and run for 0.5 seconds, the image up to 1
        // and the group down to 0.
        card.color = new Color(1f, 1f, 1f, 0.5f);
        var hud = UI.Add<CanvasGroup>("HUD");
        hud.alpha = 0.5f;
        var host = UI.Add<GameRun.Host>("Host");
        host.StartCoroutine(FadeUtils.FadeOverTime(1f, 0.5f, card));
        host.StartCoroutine(FadeUtils.FadeOverTime(0f, 0.5f, hud));
        // Sixty frames are stepped, and the assert requires both alphas to land exactly on their
        // targets rather than near them.
        for (int frame = 0; frame < 60; frame++) Headless.Frame();
        Assert.Equal((1f, 0f), (card.color.a, hud.alpha));
    }
}
