// Issue 9: the PowerSource level, through the launcher's scene builders, against the server stand-in.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class PowerSourceTests {
    // Logged in as powerplayer (powersource, then balloonburst) and through the level's 4 instruction pages.
    static GameRun Level() {
        var game = new GameRun("TitleScreen");
        // BalloonBurst is rebuilt as a scene holding one empty object, so finishing the level
        // stops there.
        Headless.RegisterScene("BalloonBurst", () => new GameObject("NextLevel"));
        game.PlayUntilScene("PowerSource", GameRun.Login("powerplayer"));
        game.Play(0, Enumerable.Repeat("click Next", 4).ToArray());
        return game;
    }

    static string[] Uploaded() => GameRun.Uploaded("powerplayer", "personality");

    [Fact]
    public void EachClickIsASelectionAndTheSummaryScoresThePowerGenerated() {
        var game = Level();
        // The four positions are the first four picks; Help shows the instructions again and
        // SkipInstructions closes them without making a pick.
        game.Play(0, "click Position0", "click Position1", "click Position2", "click Position3", "click Help", "click SkipInstructions");
        // Six more picks on Position0 bring the count to ten, followed by EndOK and then Continue
        // on the summary.
        game.PlayUntilScene("BalloonBurst", Enumerable.Repeat("click Position0", 6).Append("click EndOK").Append("click Continue").ToArray());

        string[] events = Uploaded();
        // Each pick uploads these seven fields in this order; only names are compared here,
        // because the values depend on the decks.
        string selection = "selection_num selection_position selection_made reward penalty net total ";
        Assert.Equal("start deck_at_position_0 deck_at_position_1 deck_at_position_2 deck_at_position_3 "
            + string.Concat(Enumerable.Repeat(selection, 10)) + "end level_score game_score", string.Join(" ", events.Select(e => e.Split('=')[0])));
        // The pairs read pick 1 at position 0 up to pick 4 at position 3, then picks 5 to 10 at 0,
        // so the help round was not counted as a pick.
        Assert.Equal("1 0 2 1 3 2 4 3 5 0 6 0 7 0 8 0 9 0 10 0", string.Join(" ", events
            .Where(e => e.StartsWith("selection_num") || e.StartsWith("selection_position")).Select(e => e.Split('=')[1])));
        // The last uploaded total is the final power level; the score adds 500 to total / 10 in
        // integer division, e.g. 2357 gives 235 and a total of 735.
        int total = int.Parse(events.Last(e => e.StartsWith("total")).Split('=')[1]);
        string screen = game.screen.ToString();
        Assert.Equal(10, Regex.Matches(screen, "\\[Net\\] ").Count);
        // The instruction text shows twice: once at the start and once from Help.
        Assert.Equal(2, Regex.Matches(screen, "Instructions\\] Your next task is in the power station").Count); // and again for help
        Assert.Contains($"[End] Final power level: {total} kWh", screen);
        Assert.Contains($"[ScoreQuantities] \n× {total}\n", screen);
        Assert.Contains($"[Scores] 500\n{total / 10}\n", screen);
        Assert.Contains($"[Total] {500 + total / 10}", screen);
        Assert.Equal("BalloonBurst", SceneManager.GetActiveScene().name);
    }

    // Each deck keeps its own place: a pick costs that deck's next penalty, round and round its cards.
    [Fact]
    public void PenaltiesCycleThroughEachDecksCards() {
        var game = Level();
        // The decks are read from the controller before any pick, and deck_at_position_p tells
        // which of them sits at position p.
        var decks = UnityEngine.Object.FindObjectOfType<PowerSourceLevelController>().decks;
        int[] positions = { 0, 1, 0, 0, 1, 0, 0, 1, 0, 0 };
        game.PlayUntilScene("LevelSummary", positions.Select(p => "click Position" + p).Append("click EndOK").ToArray());

        var events = Uploaded().Where(e => e.Contains('=')).Select(e => e.Split('=')).ToLookup(e => e[0], e => int.Parse(e[1]));
        // cards[d] counts picks per deck, so a deck's nth pick costs penalty n modulo its card
        // count; with 3 penalties, the 4th pick wraps back to the first.
        var cards = new int[4];
        // The expected running total starts at 2000, and each pick adds that deck's reward minus
        // its penalty.
        int total = 2000;
        var expected = positions.SelectMany(p => {
            int d = events["deck_at_position_" + p].Single();
            var deck = decks[d];
            int penalty = deck.cardPenalties[cards[d]++ % deck.cardPenalties.Length];
            total += deck.rewardPerCard - penalty;
            return new[] { d, deck.rewardPerCard, penalty, deck.rewardPerCard - penalty, total };
        }).ToArray();
        var names = new[] { "selection_made", "reward", "penalty", "net", "total" };
        // The lookup keeps each name's values in upload order, so ElementAt(i) gives pick i's five
        // values to compare with the expected ones.
        Assert.Equal(expected, Enumerable.Range(0, 10).SelectMany(i => names.Select(n => events[n].ElementAt(i))));
    }
}
