// Issue 5: the game summary, the break screen, a failed upload sent at the next login, and a resumed assessment.
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class AssessmentTests {
    const string BREAK = "[Break] We recommend that you now take a short break.";

    // Logged in as a new player, through BalloonBurst's pages and five of its balloons (each pumped once, then exchanged).
    static GameRun FiveBalloons(string player) {
        var game = new GameRun("TitleScreen");
        // StickyNotes gets a scene holding only a NextLevel object, so play can reach it and the
        // test can see it is active.
        Headless.RegisterScene("StickyNotes", () => new GameObject("NextLevel"));
        game.PlayUntilScene("BalloonBurst", GameRun.Login(player));
        game.Play(0, Enumerable.Repeat("click Next", 11).Concat(Enumerable.Repeat(new[] { "wait 2", "key Space", "wait 0.5", "key Return" }, 5).SelectMany(c => c)).ToArray());
        return game;
    }

    static GameRun Level(string player) {
        var game = FiveBalloons(player);
        // The sixth balloon, banked like the others, ends the level.
        game.PlayUntilScene("LevelSummary", "wait 2", "key Space", "wait 0.5", "key Return");
        return game;
    }

    [Fact]
    public void TheLastLevelLeadsToTheGameSummaryWhichUploadsAndEndsTheAssessment() {
        var game = Level("oneplayer");
        // 509 is BalloonBurst's score: 500 for the task and 9 for the banked money.
        game.PlayUntilScene("TitleScreen", "click Continue", "click ThankYouOK", "click Continue", "wait 3", "click Survey");

        string screen = game.screen.ToString();
        Assert.Contains("[ThankYou] That's all the tasks done. Thank you for your hard work today! - Galvofen", screen);
        Assert.Contains("[Score] 509", screen);
        Assert.Contains("[OpenURL] http://localhost:8000/survey", screen);
        Assert.EndsWith("end level_score=509 game_score=509 continue_pressed gameend", string.Join(" ", GameRun.Uploaded("oneplayer", "personality")));
        // Ending the assessment removes the saved login.
        Assert.Null(SCSavedLogin.Load(game.dataFolder));
        game.Play(1, GameRun.Login("oneplayer").Take(4).ToArray());
        Assert.Contains("[LoginError] You have already taken this assessment!", game.screen.ToString());
    }

    // The plan's personality block, then its aptitude block: a break between them.
    [Fact]
    public void TheBreakScreenComesBetweenPersonalityAndAptitudeLevels() {
        var game = Level("breakplayer");
        game.PlayUntilScene("StickyNotes", "click Continue", "wait 3", "key Return");
        Assert.Contains(BREAK, game.screen.ToString());
        Assert.Equal("StickyNotes", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ASessionThatFailedToUploadIsSentAtTheNextLogin() {
        var first = FiveBalloons("oneplayer");
        // With the server down at the last balloon, the session is kept in one unsent_session_
        // file.
        GameRun.StopServer();
        first.PlayUntilScene("LevelSummary", "wait 2", "key Space", "wait 0.5", "key Return");
        Assert.Single(Directory.GetFiles(first.dataFolder, "unsent_session_*"));

        // The same data folder and server state, so the saved login and the unsent file carry
        // over.
        var game = new GameRun("TitleScreen", first.dataFolder, newServerState: false);
        game.Play(1, "click Play", "click WelcomeOK");
        // The unsent session can't be sent yet, so login stops with this error.
        Assert.Contains("[LoginError] Please check your internet connection", game.screen.ToString());
        GameRun.RestartServer();
        game.Play(1, "click LoginErrorOK");
        Assert.Contains("[SavedLogin] You have a saved assessment", game.screen.ToString());
        Assert.Contains("end", GameRun.Uploaded("oneplayer", "personality"));
        // The file is deleted once its session is sent.
        Assert.Empty(Directory.GetFiles(first.dataFolder, "unsent_session_*"));
        game.PlayUntilScene("GameSummary", "click Resume"); // its only level done, the game summary is still to come
        Assert.Equal("GameSummary", SceneManager.GetActiveScene().name);
    }

    // Quitting at the break (its levels done, as the server says), then logging in again starts the next level.
    [Fact]
    public void LoggingInAgainGoesOnWhereTheAssessmentWasLeft() {
        var game = Level("breakplayer");
        game.PlayUntilScene("TitleScreen", "click Continue", "wait 3", "click Title");
        game.PlayUntilScene("StickyNotes", GameRun.Resume);
        Assert.Contains(BREAK, game.screen.ToString());
        Assert.Equal("StickyNotes", SceneManager.GetActiveScene().name);
    }
}
