// Issue 17: the Analysis level through the launcher's scene builder, against the server stand-in, and its chart image cache.
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds its own game or HTTP listener, and the chart files under Charts are the bytes
/// that cached charts must match exactly.
/// </summary>
public class AnalysisTests {
    /// <summary>
    /// The reference chart images for the analysis level, one PNG per stem id, under the test
    /// output's data folder.
    /// </summary>
    static readonly string Charts = Path.Combine(AppContext.BaseDirectory, "data", "charts", "analysis");

    /// <summary>
    /// Option is zero-based, so Answer(2, 1) gives click Answer, click Option3, click Confirm,
    /// click Next.
    /// </summary>
    static IEnumerable<string> Answer(int option, int explanationPages = 0) =>
        new[] { "click Answer", $"click Option{option + 1}", "click Confirm" }.Concat(Enumerable.Repeat("click Next", explanationPages));

    // Logged in as chartplayer: the level's notice that charts are to be downloaded.
    static GameRun Level() {
        var game = new GameRun("TitleScreen");
        game.PlayUntilScene("Analysis", GameRun.Login("chartplayer"));
        return game;
    }

    /// <summary>
    /// Where the game caches a chart for a stem id, under its own data folder.
    /// </summary>
    static string Cached(GameRun game, int stemId) => Path.Combine(game.dataFolder, "aptitude_images", $"analysis_{stemId}.png");

    [Fact]
    public void ChartsAreDownloadedThenPracticeThenEachQuestionIsAnswered() {
        var game = Level();
        // The download notice, six pages, two practice items each answered with option index 2 and
        // one explanation page, no repeat of the instructions, the first item answered with 0, and
        // then the second item's answer menu opened, so its chart is on screen for the size check.
        game.Play(0, Enumerable.Repeat("click Next", 6).Prepend("click MessageOK").Append("click PracticeStartOK")
            .Concat(Answer(2, 1)).Concat(Answer(2, 1)).Append("click RepeatNo").Concat(Answer(0)).Append("click Answer").ToArray());
        var chart = UnityEngine.Object.FindObjectOfType<AnalysisLevelController>().chartImage.sprite.bounds.size;
        Assert.Equal((3.55f, 1.22f), (chart.x, chart.y));
        // Items two to six get options 1 to 5, and the first item in this list skips its "click
        // Answer" because the menu is already open, so items 401 to 406 get 0 to 5.
        game.Play(0, Enumerable.Range(1, 5).SelectMany(i => Answer(i).Skip(i == 1 ? 1 : 0)).ToArray());
        game.PlayUntilScene("LevelSummary");
        // Three seconds of play so the summary is shown before the screen is read.
        game.Play(3);

        Assert.All(new[] { 1, 2 }, stemId => Assert.Equal(File.ReadAllBytes(Path.Combine(Charts, $"{stemId}.png")), File.ReadAllBytes(Cached(game, stemId))));
        Assert.Equal("{\"401\":\"0\",\"402\":\"1\",\"403\":\"2\",\"404\":\"3\",\"405\":\"4\",\"406\":\"5\"}",
            GameRun.State("chartplayer", "aptitude")["levels"]["analysis"]["answers"].ToJsonString());
        // Only events from "practicestart" on are compared.
        string events = string.Join(" ", GameRun.Uploaded("chartplayer", "aptitude", "practicestart"));
        Assert.Equal("practicestart" + string.Concat(Enumerable.Repeat(" practice_item answer_menu_open answer_pressed=2 ok_pressed answer_menu_closed practice_response=2", 2))
            + " practicefinished repeat_instructions_no timer_started" + string.Concat(Enumerable.Range(0, 6).Select(i =>
                $" item={401 + i} answer_menu_open answer_pressed={i} ok_pressed answer_menu_closed item_response={i}"))
            + " end gameend items_complete timer_stopped level_score=1000 game_score=1000", events);
        string screen = game.screen.ToString();
        Assert.Contains("[Downloaded] 50%\n", screen);
        Assert.Contains("[Question] What share of the year's visitors came in the summer months (June to August)?\n", screen);
        Assert.Contains("[Option1] 20%\n[Option2] 25%\n[Option3] 30%\n[Option4] 35%\n[Option5] 40%\n[Option6] 45%\n", screen);
        Assert.Contains("[ScoreNames] • Task Complete\n", screen);
    }

    // A valid chart in the cache is used as it is; a broken one is fetched again, once the server is back.
    [Fact]
    public void CachedChartsAreUsedAndABrokenOneIsFetchedAgainWhenTheServerIsBack() {
        var game = Level();
        // Chart 2's bytes stand in for stem 1's cache: a valid image that differs from the
        // server's chart 1, so its use shows the cache is taken as it is.
        byte[] kept = File.ReadAllBytes(Path.Combine(Charts, "2.png"));
        Directory.CreateDirectory(Path.GetDirectoryName(Cached(game, 1)));
        File.WriteAllBytes(Cached(game, 1), kept);
        // Not an image, so stem 2 must be fetched again.
        File.WriteAllText(Cached(game, 2), "broken");
        GameRun.StopServer();
        game.Play(2, "click MessageOK");
        Assert.EndsWith("[LevelError] Please check your internet connection\n[LevelErrorOK] OK\n", game.screen.ToString());
        GameRun.RestartServer();
        // OK on the error retries the download, now with the server running.
        game.Play(2, "click LevelErrorOK");

        Assert.Contains("[Instructions] Your next task is in the analysis department.", game.screen.ToString());
        Assert.Equal(kept, UnityEngine.Object.FindObjectOfType<AptitudeImageDownloader>().spritesDictionary[1]);
        // The broken file has been replaced by the server's chart 2.
        Assert.Equal(kept, File.ReadAllBytes(Cached(game, 2)));
    }

    // Replies that the server stand-in doesn't send: a chart streamed without its length, JSON whose type names its charset.
    [Fact]
    public void AChartWithoutItsLengthAndJsonWithItsCharsetAreRead() {
        int port = GameRun.FreePort();
        var server = new System.Net.HttpListener();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        byte[] chart = File.ReadAllBytes(Path.Combine(Charts, "1.png"));
        Task.Run(() => {
            for (int request = 0; request < 2; request++) {
                var context = server.GetContext();
                bool image = context.Request.Url.AbsolutePath.EndsWith(".png");
                byte[] body = image ? chart : "{\"code\":1030}"u8.ToArray();
                context.Response.ContentType = image ? "image/png" : "application/json; charset=utf-8";
                // A chunked reply carries no Content-Length, so the image is read to the end of
                // the stream.
                if (image) context.Response.SendChunked = true;
                else context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body);
                context.Response.Close();
            }
        });
        // The engine world is reset, since this test builds its Host without a GameRun.
        Headless.Reset();
        var api = new GameMetricsApi.API("skyrisecity", "1.30.3", GameMetricsApi.GameType.ABILITY, $"http://127.0.0.1:{port}/");
        GameCommon.AptitudeImageResponse downloaded = null;
        UI.Add<GameRun.Host>("Host").StartCoroutine(GameCommon.MetricsApiUtils.DownloadAptitudeImageFromURL(api,
            new GameCommon.Aptitude.NumericalReasoningChart { imageUrl = $"http://127.0.0.1:{port}/1.png" }, response => downloaded = response));
        Until(() => downloaded != null);
        Assert.Equal(GameCommon.BaseAptitudeResponse.Type.Success, downloaded?.type);
        Assert.Equal(chart, downloaded.bytes);

        var reply = api.DownloadFromURL($"http://127.0.0.1:{port}/reply");
        Until(() => reply.isFinished);
        Assert.Equal(1030, (int)reply.serverResponse["code"]);
        server.Close();

        // Frames, in real time too for the replies, for at most 3000.
        static void Until(Func<bool> done) {
            // The sleep gives the listener's thread time between frames, and a timeout doesn't
            // fail here, so the assertions that follow do.
            for (int frame = 0; frame < 3000 && !done(); frame++) {
                Headless.Frame();
                Thread.Sleep(1);
            }
        }
    }
}
