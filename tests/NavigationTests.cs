// Issue 8: the Navigation level through its scene builder against the server stand-in, and its trial generator.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static NavigationLevelTrial.TrialTypes;

public class NavigationTests {
    static readonly string[] NONE = { };

    // Answers each trial shown until `done` with the commands `answer(noGo, rightKey)` gives; how many were shown.
    static int Trials(GameRun game, Func<bool> done, Func<bool, string, string[]> answer) {
        var level = UnityEngine.Object.FindObjectOfType<NavigationLevelController>();
        int shown = 0;
        // Polls every 0.02 s.
        for (; !done(); game.Play(0, "wait 0.02")) {
            // Only trials whose target is showing count as shown.
            if (!level.targetSquare.activeSelf) continue;
            shown++;
            // A no-go trial is told by the middle flankers' sprite. A negative x scale means the
            // target points left.
            game.Play(0, answer(level.midFlankers.GetComponentInChildren<Image>().sprite == level.goNoGoImage,
                level.target.transform.localScale.x < 0 ? "key LeftArrow" : "key RightArrow"));
            while (level.targetSquare.activeSelf) game.Play(0, "wait 0.02");
        }
        return shown;
    }

    [Fact]
    public void TrialsAreUploadedAndCorrectAnswersScored() {
        var game = new GameRun("TitleScreen");
        game.PlayUntilScene("Navigation", GameRun.Login("navigator"));
        game.Play(0, "click Next", "click Next", "click Next", "key RightArrow", "wait 0.1", "click Next", "key LeftArrow", "wait 0.1");
        // The arrow keys leave the scroll stopped part way, not back at the start.
        Assert.True(UnityEngine.Object.FindObjectOfType<GameCommon.AutoScrolling>().transform.localPosition.x < 0); // stopped where they were
        game.Play(0, Enumerable.Repeat("click Next", 10).Append("click StartPracticeOK").ToArray());
        var level = UnityEngine.Object.FindObjectOfType<NavigationLevelController>();
        int go = 0, noGo = 0;
        // Practice: the first trial missed, so it comes again at the end.
        Assert.Equal(9, Trials(game, () => level.repeatPracticeDialog.gameObject.activeSelf, (isNoGo, key) => isNoGo || go++ == 0 ? NONE : new[] { key }));
        game.Play(0, "click StartTask", "wait 0.5", "key LeftArrow RightArrow");
        // Main: a go trial answered wrong, one missed, one answered then pressed again too early; a no-go pressed.
        go = 0;
        Assert.Equal(79, Trials(game, () => SceneManager.GetActiveScene().name != "Navigation", (isNoGo, key) =>
            isNoGo ? (noGo++ == 0 ? new[] { key } : NONE)
            : go++ switch { 0 => new[] { key == "key LeftArrow" ? "key RightArrow" : "key LeftArrow" }, 1 => NONE, 2 => new[] { key, "wait 0.95", key }, _ => new[] { key } }));
        game.PlayUntilScene("BalloonBurst", "click Continue");

        string events = string.Join(" ", GameRun.Uploaded("navigator", "personality"));
        Assert.Matches("^start show_repeat_instructions (new_trial=\\d+ trial_type=[0-3] target_direction=[01] has_multiple_lines=[01] "
            + "(correct|incorrect|early|missed incorrect) ){80}end level_score=975 game_score=975$", events);
        Assert.Equal(string.Join(" ", Enumerable.Range(0, 80)), string.Join(" ", Regex.Matches(events, "new_trial=(\\d+)").Select(m => m.Groups[1])));
        // " correct" with its space can't match "incorrect". Of the 80 trials, 76 are correct, 2
        // plainly incorrect, 1 "missed incorrect" and 1 early.
        Assert.Equal(new[] { 76, 3, 1, 1 }, new[] { " correct", " incorrect", " missed", " early" }.Select(e => Regex.Matches(events, e).Count));
        string screen = game.screen.ToString();
        Assert.Contains("[TooSlow] Too early", screen);
        Assert.Contains("[ScoreNames] • Task Complete\n• Correct Answers\n", screen);
        Assert.Contains("[ScoreQuantities] \n× 76\n", screen);
        Assert.Contains("[Scores] 500\n475\n", screen);
    }

    // The phone's instructions (the launcher builds the desktop ones): the overlay says too early on page 11.
    [Fact]
    public void ThePhoneInstructionsShowTooEarly() {
        Headless.Reset();
        var actions = UI.Add<SCNavigationInstructionActions>("Instructions");
        actions.midFlankers = UI.Object("Middle");
        actions.topFlankers = UI.Object("Top");
        actions.bottomFlankers = UI.Object("Bottom");
        actions.target = UI.Object("Target");
        actions.errorOverlay = UI.Object("ErrorOverlay", null, false);
        UI.Text("ErrorOverlay", actions.errorOverlay.transform);
        actions.DoInstruction(11, null);
        Assert.Equal("Too Early", actions.errorOverlay.GetComponentInChildren<GameCommon.TextWrapper>().text);
    }

    // Each type's share of the trials, half each way, half of those on three lines; the rest Congruent. The intro is
    // single-line, its first trials (drawn at random) go trials.
    [Fact]
    public void GeneratorDealsTheSharesAfterASingleLineIntro() {
        // 95% of 80 is 76 dealt by shares, each type split 4 ways by direction and lines.
        // Congruent 24 gives 6 a kind, Incongruent 6, Neutral 16 gives 4, GoNoGo 12 gives 3. The
        // last 4 are Congruent.
        var shares = new Dictionary<NavigationLevelTrial.TrialTypes, int> { { Congruent, 30 }, { Incongruent, 30 }, { Neutral, 20 }, { GoNoGo, 15 } };
        var factory = new NavigationTrialFactory();
        var trials = factory.Generate(80, 5, 2, shares);

        Assert.Equal(80, trials.Count);
        var perKind = trials.Take(76).GroupBy(t => (t.trial, t.direction, t.hasMultipleLines)).ToDictionary(g => g.Key, g => g.Count());
        Assert.Equal(16, perKind.Count);
        // The array is indexed by the type's enum value.
        Assert.All(perKind, kind => Assert.Equal(new[] { 6, 6, 4, 3 }[(int)kind.Key.trial], kind.Value));
        Assert.All(trials.Skip(76), t => Assert.Equal(Congruent, t.trial));
        // The first 5 trials are the single-line intro, and the first 2 are never GoNoGo.
        Assert.All(trials.Take(5), t => Assert.False(t.hasMultipleLines));
        Assert.All(trials.Take(2), t => Assert.NotEqual(GoNoGo, t.trial));
        Assert.True(Enumerable.Range(0, 20).Select(_ => factory.Generate(80, 5, 2, shares)[0]).Select(t => (t.trial, t.direction)).Distinct().Count() > 1);
        // At 21, the shares add to 101%.
        shares[GoNoGo] = 21;
        Assert.Throws<NavigationTrialFactory.InvalidPercentagesException>(() => factory.Generate(80, 5, 2, shares));
    }
}
