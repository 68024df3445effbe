// Issue 14: the StickyNotes level, the first aptitude level, through its scene builder against the server stand-in
// (played to the end, resumed, timed out), and the server's codes that its ItemBuffer handles.
using System.Collections;
using GameCommon.Aptitude;
using Xunit;

public class StickyNotesTests {
    // Logged in and through the level's 10 instruction pages.
    static GameRun Level(string player) {
        var game = new GameRun("TitleScreen");
        game.PlayUntilScene("StickyNotes", GameRun.Login(player));
        game.Play(0, Enumerable.Repeat("click Next", 10).ToArray());
        return game;
    }

    // The events the server got from the level's timer start on.
    static string Events(string player) => string.Join(" ", GameRun.Uploaded(player, "aptitude", "timer_started"));

    static string Answers(string player) => GameRun.State(player, "aptitude")["levels"]["stickynotes"]["answers"].ToJsonString();

    [Fact]
    public void EachConfirmedAnswerReachesTheServerUntilTheLastItem() {
        var game = Level("mixedplayer");
        // Answer2 and then Answer1 before OK: both presses are uploaded, but only the last one
        // counts as the response.
        game.Play(0, "click Answer2", "click Answer1", "click OK");
        // Item n gets Answer{n % 4 + 1}, whose index is n % 4. Item 105 gets 0, for example.
        for (int item = 1; item < 10; item++) game.Play(0, $"click Answer{item % 4 + 1}", "click OK");
        game.PlayUntilScene("LevelSummary");
        game.Play(1);

        // Answer indexes count from 0, so Answer1 is stored as "0".
        var answers = Enumerable.Range(0, 10).Select(i => $"\"{101 + i}\":\"{i % 4}\"");
        Assert.Equal("{" + string.Join(",", answers) + "}", Answers("mixedplayer"));
        var items = Enumerable.Range(1, 9).Select(i => $"item={101 + i} answer_pressed={i % 4} ok_pressed item_response={i % 4} ");
        Assert.Equal("timer_started item=101 answer_pressed=1 answer_pressed=0 ok_pressed item_response=0 " + string.Concat(items)
            + "end gameend items_complete timer_stopped level_score=1000 game_score=1000", Events("mixedplayer"));
        string screen = game.screen.ToString();
        // The clock starts at 10:00 on the first item.
        Assert.Contains("[Question] Question 1/10\n[Timer] 10:00\n", screen);
        Assert.Contains("[Note4] . . . / . . LB1 / . . .\n[Note5] . . . / . . . / . . .\n[Answer1] . . . / . . . / . . LB1\n", screen);
        Assert.Contains("[ScoreNames] • Task Complete\n", screen);
    }

    // An answer given but not sent when the game stopped is sent, from the .answers file, with the next one.
    [Fact]
    public void ResumingSkipsTheItemsAnsweredAndKeepsTheClockRunning() {
        var first = Level("mixedplayer");
        first.Play(1, "click Answer1", "click OK");
        // Only a hundredth of a second is played, so item 102's answer is written locally but not
        // uploaded.
        first.Play(0.01f, "click Answer2", "click OK"); // stopped while the note fades out, before the answer is sent

        // The same data folder and the kept server state let the resumed run find both the
        // .answers file and the level started on the server.
        var game = new GameRun("TitleScreen", first.dataFolder, newServerState: false);
        game.PlayUntilScene("StickyNotes", GameRun.Resume);
        game.Play(1, "click Answer3", "click OK");

        // Item 102's held answer is sent along with item 103's.
        Assert.Equal("{\"101\":\"0\",\"102\":\"1\",\"103\":\"2\"}", Answers("mixedplayer"));
        string screen = game.screen.ToString();
        Assert.Contains("[Question] Question 2/10\n", screen); // as the server knows it
        Assert.Contains("[Question] Question 3/10\n[Note1] SB3 . . / . . . / . . .\n", screen);
        // No fresh 10:00 shows, because the resumed level goes on with the time already used.
        Assert.DoesNotContain("[Timer] 10:00", screen);
        Assert.DoesNotContain("[Instructions]", screen);
    }

    [Fact]
    public void TheTimeLimitEndsTheLevel() {
        var game = Level("quicknotes");
        // The time runs out while item 102 is up, so it has no response and the events end with
        // time_elapsed.
        game.PlayUntilScene("LevelSummary", "click Answer1", "click OK");

        Assert.Equal("{\"101\":\"0\"}", Answers("quicknotes"));
        Assert.Equal("timer_started item=101 answer_pressed=0 ok_pressed item_response=0 item=102 "
            + "end gameend time_elapsed timer_stopped level_score=1000 game_score=1000", Events("quicknotes"));
        Assert.Contains("[Timer] 00:00", game.screen.ToString());
    }

    // Begin on a level started elsewhere fetches its items (1039); an item answered elsewhere first is fetched past (1040);
    // the bank used up before the level's item count ends the items (1031); Begin on a completed level finds none (1026).
    [Fact]
    public void TheItemBufferFetchesAgainOnAStartedLevelOrAnsweredItemAndEndsWhenNoneAreLeft() {
        var game = new GameRun("TitleScreen");
        game.PlayUntilScene("StickyNotes", GameRun.Login("quicknotes")); // the level waits on its instructions
        var host = UnityEngine.Object.FindObjectOfType<StickyNotesLevelController>();
        var errors = new List<string>();
        // Any reported error is collected and answered with an empty routine, so the final
        // Assert.Empty catches it.
        ItemBuffer<AbstractReasoningSequence, int> Buffer() => new(SCAPI.aptitudeInstance, "stickynotes",
            message => { errors.Add(message); return Enumerable.Empty<object>().GetEnumerator(); }, LevelUtils.ReturnToTitleScreen,
            host.StartCoroutine, new AbstractReasoningSequenceFactory(), 0, 12, null);
        // A coroutine moves forward only while the game plays, so frames of 0.02 s are played
        // until it finishes.
        void Run(IEnumerator routine) {
            bool done = false;
            host.StartCoroutine(Then(routine, () => done = true));
            while (!done) game.Play(0.02f);
        }

        // Two buffers on the same level and player act as two separate sessions.
        ItemBuffer<AbstractReasoningSequence, int> first = Buffer(), second = Buffer();
        Run(first.Begin());
        // The level was already started by the first buffer, so this Begin fetches its items
        // (1039).
        Run(second.Begin());
        Assert.Equal(101, second.currentItem.id);
        first.Answer(0);
        Run(first.End());
        second.Answer(1);
        // Item 101 was answered by the first buffer, so this advance fetches past it (1040). Its
        // answer of 1 is not kept.
        Run(second.Advance());
        Run(second.End());
        Assert.Equal(102, second.currentItem.id);
        Assert.Equal("{\"101\":\"0\"}", Answers("quicknotes"));
        // The loop keeps answering until the bank runs out (1031), after 10 items.
        while (!second.itemsCompleted) {
            second.Answer(2);
            Run(second.Advance());
        }
        Assert.Equal(10, second.itemNumber);
        var third = Buffer();
        // The level is now complete, so Begin finds no items (1026).
        Run(third.Begin());
        Assert.True(third.itemsCompleted);
        Assert.Empty(errors);
    }

    /// <summary>
    /// Yielding the routine nests it, so after runs only once the routine has finished.
    /// </summary>
    static IEnumerator Then(IEnumerator routine, Action after) {
        yield return routine;
        after();
    }
}
