// Issue 4: the BalloonBurst level and the level summary, through the launcher's scene builders, against the server stand-in.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Each test starts from a fresh login and compares newplayer's uploaded personality events with
/// the summary screen.
/// </summary>
public class BalloonBurstTests {
    // Logged in as newplayer (balloonburst, then codebreaker) and through the level's 11 instruction pages.
    static GameRun Level() {
        var game = new GameRun("TitleScreen");
        Headless.RegisterScene("CodeBreaker", () => new GameObject("NextLevel"));
        game.PlayUntilScene("BalloonBurst", GameRun.Login("newplayer"));
        game.Play(0, Enumerable.Repeat("click Next", 11).ToArray());
        return game;
    }

    static string[] Uploaded() => GameRun.Uploaded("newplayer", "personality");

    [Fact]
    public void BankingEachBalloonAfterOnePumpScoresTheBankedMoney() {
        var game = Level();
        // Mute logs sound_muted, and Help shows the welcome page a second time before it is
        // skipped, and then the first balloon is pumped once and banked.
        game.Play(0, "click Mute", "wait 1", "key Space", "wait 0.5", "click Help", "click SkipInstructions", "key Return");
        for (int balloon = 1; balloon < 6; balloon++) game.Play(0, "wait 2", "key Space", "wait 0.5", "key Return");
        game.PlayUntilScene("CodeBreaker", "click Continue");

        string[] events = Uploaded();
        string trials = string.Concat(Enumerable.Range(0, 6).Select(i => $"new_trial={i} balloon_type=# inflate_balloon=5 banked=5 "));
        Assert.Contains("sound_muted", events);
        // sound_muted is dropped because its place is not pinned, and type digits are masked
        // because balloon types come in random order.
        Assert.Equal("start " + trials + "end level_score=509 game_score=509",
            Regex.Replace(string.Join(" ", events.Where(e => e != "sound_muted")), "balloon_type=\\d", "balloon_type=#"));
        // Sorted, the types show two balloons of each of the three.
        Assert.Equal(new[] { 0, 0, 1, 1, 2, 2 }, events.Where(e => e.StartsWith("balloon_type")).Select(e => e[^1] - '0').Order());
        string screen = game.screen.ToString();
        Assert.Equal(2, Regex.Matches(screen, "Instructions\\] Welcome to Galvofen Industries!").Count); // and again for help
        Assert.Contains("[ScoreNames] • Task Complete\n• Banked Money\n", screen);
        Assert.Contains("[ScoreQuantities] \n× 0.30\n", screen);
        // Six banks of 5 make 30, and 30 × 0.30 is the 9, so 500 + 9 gives the 509 in the upload.
        Assert.Contains("[Scores] 500\n9\n", screen);
        Assert.Contains("[Total] 509", screen);
        Assert.Equal("CodeBreaker", SceneManager.GetActiveScene().name);
    }

    // A balloon never bursts at its first pump and always by the pump its type's chance names; its money is lost.
    [Fact]
    public void PumpingOnBurstsEveryBalloonWithinItsChance() {
        var game = Level();
        // Indexed by balloon type digit.
        int[] chances = UnityEngine.Object.FindObjectOfType<BalloonBurstLevelController>().balloonChances;
        game.PlayUntilScene("LevelSummary", Enumerable.Repeat(new[] { "key Space", "wait 0.1" }, 700).SelectMany(c => c).ToArray());
        game.Play(5);

        // Skip(1) drops the "start" text before the first trial.
        var trials = string.Join(" ", Uploaded()).Split("new_trial=").Skip(1).ToArray();
        Assert.Equal(6, trials.Length);
        foreach (string trial in trials) {
            int pumps = Regex.Matches(trial, "inflate_balloon").Count;
            // The type digit is the first character after "balloon_type=".
            Assert.InRange(pumps, 1, chances[trial.Split("balloon_type=")[1][0] - '0'] - 1);
            Assert.Contains("popped", trial);
        }
        // Every balloon popped, so no money is banked and only the task's 500 counts.
        Assert.Contains("[Total] 500", game.screen.ToString());
    }
}
