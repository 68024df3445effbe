// Issue 6: the CodeBreaker level, through the launcher's scene builder, against the server stand-in.
using UnityEngine.SceneManagement;
using Xunit;

public class CodeBreakerTests {
    // Logged in as lockpicker (codebreaker, then balloonburst) and through the level's 9 instruction pages (Space at the 3rd).
    static GameRun Level() {
        var game = new GameRun("TitleScreen");
        game.PlayUntilScene("CodeBreaker", GameRun.Login("lockpicker"));
        game.Play(0, "click Next", "click Next", "key Space", "click Next", "click Next", "click Next", "click Next", "click Next", "click Next");
        return game;
    }

    // Space over the target of the first `digits` digits: half a turn (0.6 s) after each spin starts, which is 0.5 s after
    // a hit, 2 s after a lock opens.
    static string[] Hits(int digits) =>
        Enumerable.Range(0, digits).SelectMany(i => new[] { i == 0 ? "wait 0.6" : i % 5 == 0 ? "wait 2.6" : "wait 1.1", "key Space" }).ToArray();

    static string Uploaded() => string.Join(" ", GameRun.Uploaded("lockpicker", "personality"));

    [Fact]
    public void HittingEveryDigitOpensAllLocks() {
        var game = Level();
        game.Play(0, Hits(20));
        game.PlayUntilScene("BalloonBurst", "click SummaryOK", "click Continue");

        string hits = string.Concat(Enumerable.Range(1, 20).Select(i => $"timesovertarget=1 gaugehit={i} "));
        Assert.Equal("start newround=1 " + hits + "end level_score=1000 game_score=1000", Uploaded());
        string screen = game.screen.ToString();
        Assert.Contains("[Summary] You opened all the locks! Congratulations, well done!", screen);
        Assert.Contains("[ScoreQuantities] \n\n× 20\n", screen);
        // 20 digits × 12.5 make 250. Together with the 500 for the task and 250 for opening all
        // the locks, the score is 1000.
        Assert.Contains("[Scores] 500\n250\n250\n", screen);
    }

    // A miss starts a new round, which offers Quit; the furthest digit of all rounds scores 12.5 a digit, rounded down.
    [Fact]
    public void QuittingAfterAMissScoresTheFurthestDigit() {
        var game = Level();
        // After seven hits, Space comes 0.4 s early and misses. Quit is first declined, then
        // confirmed.
        game.Play(0, Hits(7).Concat(new[] { "wait 0.7", "key Space", "click Next", "click Quit", "click QuitNo", "wait 0.5", "click Quit", "click QuitYes" }).ToArray());
        game.PlayUntilScene("LevelSummary", "click SummaryOK");
        game.Play(3);

        Assert.Contains("gaugehit=7 timesovertarget=0 gaugemiss=7 newround=2 showskipdialog skipno showskipdialog skipyes", Uploaded());
        // 7 digits × 12.5 make 87.5, rounded down to 87, and 500 + 87 = 587.
        Assert.EndsWith("end level_score=587 game_score=587", Uploaded());
        string screen = game.screen.ToString();
        Assert.Contains("[Summary] You didn't manage to open all the locks, but you did complete <b>7</b> code digits.\n\nWell done!", screen);
        Assert.Contains("[ScoreQuantities] \n\n× 7\n", screen);
        Assert.Contains("[Scores] 500\n0\n87\n", screen);
    }
}
