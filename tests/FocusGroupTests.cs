// Issue 7: the FocusGroup level through the launcher's scene builder, against the server stand-in.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class FocusGroupTests {
    [Fact]
    public void EachFaceIsAnsweredByAnEmotionButton() {
        // GameRun.Login's clicks take focusplayer from the title screen through login, terms and
        // statements until the FocusGroup scene is active.
        var game = new GameRun("TitleScreen");
        game.PlayUntilScene("FocusGroup", GameRun.Login("focusplayer"));
        // Play(0, …) feeds the seven Next clicks and then steps frames until the command queue is
        // idle, with no extra time after.
        game.Play(0, Enumerable.Repeat("click Next", 7).ToArray());
        // The three clicks answer rounds 1 to 3, which the upload records as answer_pressed 3, 4
        // and -1 in that order; Continue on the summary then loads BalloonBurst.
        game.PlayUntilScene("BalloonBurst", "click Happy", "wait 0.5", "click Sad", "wait 0.5", "click Neutral", "click Continue");

        // Uploaded starts at the "start" event, so Skip(1) drops it and the joined string begins
        // at new_round=1.
        string events = string.Join(" ", GameRun.Uploaded("focusplayer", "personality").Skip(1));
        // The shown images vary between runs, so their digits are joined, e.g. "246", and must
        // match one of three allowed orders; the next assert masks them as image=# to compare
        // everything else exactly.
        var images = Regex.Matches(events, "image=(\\d)").Select(m => m.Groups[1].Value);
        Assert.Contains(string.Concat(images), new[] { "123", "456", "246" });
        Assert.Equal("new_round=1 image=# answer_pressed=3 image_response=3 new_round=2 image=# answer_pressed=4 image_response=4 "
            + "new_round=3 image=# answer_pressed=-1 image_response=-1 end level_score=1000 game_score=1000",
            Regex.Replace(events, "image=\\d", "image=#"));
        // With no answer scored, the summary names only Task Complete and its total equals the
        // uploaded level_score of 1000.
        Assert.Contains("[ScoreNames] • Task Complete\n", game.screen.ToString());
        Assert.Contains("[Total] 1000", game.screen.ToString());
    }

    [Fact]
    public void AMissingFaceImageShowsTheGamesErrorAndGoesBackToTheTitle() {
        // The scene load is asynchronous, so the builder registered after the constructor is used
        // once frames run.
        var game = new GameRun("FocusGroup");
        Headless.RegisterScene("FocusGroup", () => {
            FocusGroup.Build();
            // One round showing images 1 and 7 makes the level raise error L100, and the error's
            // OK leads back to TitleScreen.
            UnityEngine.Object.FindObjectOfType<FocusGroupLevelController>().sequencesJson = new TextAsset("[[1, 7]]");
        });
        game.PlayUntilScene("TitleScreen", "click LevelErrorOK");
        Assert.Contains("[LevelError] An error has occurred (code L100).", game.screen.ToString());
        Assert.Equal("TitleScreen", SceneManager.GetActiveScene().name);
    }
}
