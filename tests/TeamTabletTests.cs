// Issue 12: the TeamTablet level, through the launcher's scene builder, against the server stand-in.
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Strategy = TeamTabletLevelController.OpponentStrategy;

public class TeamTabletTests {
    // Logged in as tabletplayer (teamtablet, then balloonburst), in the level as built and then changed.
    static GameRun Level(Action<TeamTabletLevelController> change) {
        var game = new GameRun("TitleScreen");
        // The change is made to the controller right after the scene is built, before the level is
        // played.
        Headless.RegisterScene("TeamTablet", () => {
            TeamTablet.Build();
            change(UnityEngine.Object.FindObjectOfType<TeamTabletLevelController>());
        });
        game.PlayUntilScene("TeamTablet", GameRun.Login("tabletplayer"));
        return game;
    }

    // The 18 rounds, the player's price of each given by its round number; the mid-game dialog comes before round 10.
    static string[] Rounds(Func<int, string> price) => Enumerable.Range(0, 18)
        .SelectMany(i => new[] { i == 9 ? "click MidGameOK" : "#", "click " + price(i), "click Confirm", "click OutcomeOK" }).ToArray();

    static string[] Uploaded() => GameRun.Uploaded("tabletplayer", "personality");

    // Low, High, High, Low, ... against tit for tat (High first, then the player's last price): all four outcomes.
    [Fact]
    public void PlayingEveryRoundUploadsBothTeamsChoicesAndScoresTheProfit() {
        var game = Level(level => { });
        game.Play(0, Enumerable.Repeat("click Next", 18).Concat(new[] { "click Help", "click SkipInstructions" }).ToArray());
        // The repeating L, H, H, L against the player's previous price gives every pairing. Each
        // side totals 590, for example 60 + 10 + 40 + 60 = 170 over the first four rounds.
        Func<int, string> price = i => "LHHL"[i % 4] == 'L' ? "Low" : "High";
        game.PlayUntilScene("LevelSummary", Rounds(price));
        game.PlayUntilScene("BalloonBurst", "click Continue");

        string rounds = string.Concat(Enumerable.Range(0, 18).Select(i =>
            $"new_trial={i} player_{price(i).ToLower()} opponent_{(i == 0 ? "high" : price(i - 1).ToLower())} "));
        // The level score of 773 is the 500 shown for completion plus the 273 shown beside the
        // 590.
        Assert.Equal("start mode_t4t " + rounds + "player_score=590 opponent_score=590 end level_score=773 game_score=773",
            string.Join(" ", Uploaded()));
        string screen = game.screen.ToString();
        Assert.Contains("[Instructions] Each round, click <color=#F7A800>Low price</color>", screen);
        Assert.Contains("[MidGame] Halfway there!", screen);
        Assert.Contains("[Outcome] Team Jupiter set a high retail price.\nYou made $60, while the other team made $10.", screen);
        Assert.Contains("[Outcome] Team Jupiter set a low retail price.\nYou made $10, while the other team made $60.", screen);
        Assert.Contains("[Outcome] Team Jupiter also set a high retail price.\nYou both made a profit of $40.", screen);
        Assert.Contains("[Outcome] Team Jupiter also set a low retail price.\nBoth teams made a profit of $20.", screen);
        Assert.Contains("[ScoreQuantities] \n× 590\n", screen);
        Assert.Contains("[Scores] 500\n273\n", screen);
        Assert.Equal("BalloonBurst", SceneManager.GetActiveScene().name);
    }

    // Against a player who always sets a low price: the shuffle sets half the rounds high, and the random opponent sets
    // a high price more than once (tit for tat: only the first), but in 1 game of 13,000.
    [Fact]
    public void TheShuffledAndTheRandomOpponentPickApartFromThePlayer() {
        foreach (var strategy in new[] { Strategy.EqualShuffle, Strategy.Random }) {
            var game = Level(level => {
                level.opponentStrategy = strategy;
                // With no think time and no instructions, Rounds starts at round 1 and nothing
                // waits.
                level.opponentMinThinkTime = level.opponentMaxThinkTime = 0;
                level.doInstructions = false;
            });
            game.PlayUntilScene("LevelSummary", Rounds(i => "Low"));
            int high = Uploaded().Count(e => e == "opponent_high");
            // The shuffle puts exactly half of the 18 rounds at a high price.
            if (strategy == Strategy.EqualShuffle) Assert.Equal(9, high);
            else Assert.InRange(high, 2, 18);
            Assert.Equal(18, Uploaded().Count(e => e == "player_low"));
        }
    }
}
