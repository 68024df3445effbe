// Issue 15: the Research level through the launcher's scene builder, against the server stand-in.
using UnityEngine;
using Xunit;

public class ResearchTests {
    /// <summary>
    /// The index into this array is the answer value the level records: 0 for True, 1 for False and
    /// 2 for CannotSay, as the expected answers and answer_pressed events show.
    /// </summary>
    static readonly string[] Options = { "True", "False", "CannotSay" };

    /// <summary>
    /// The Next clicks step through the explanation pages shown after a practice answer. The
    /// practice items pass 2 and 3 pages here, and the scored items pass none.
    /// </summary>
    static IEnumerable<string> Answer(int option, int explanationPages = 0) =>
        new[] { "click Answer", "click " + Options[option], "click Confirm" }.Concat(Enumerable.Repeat("click Next", explanationPages));

    [Fact]
    public void PracticeThenEachStatementIsAnsweredFromTheDropDown() {
        var game = new GameRun("TitleScreen");
        game.PlayUntilScene("Research", GameRun.Login("researcher"));
        // After 16 instruction pages, the two practice items are answered 1 and then 2, and the
        // repeat offer is declined. Each of the six items gets PageDown, then PageUp (Prepend puts
        // the later call first), then answer i % 3. So items 301 to 306 get 0, 1, 2, 0, 1, 2.
        game.Play(0, Enumerable.Repeat("click Next", 16).Append("click PracticeStartOK").Concat(Answer(1, 2)).Concat(Answer(2, 3))
            .Append("click RepeatNo").Concat(Enumerable.Range(0, 6).SelectMany(i => Answer(i % 3).Prepend("click PageUp").Prepend("click PageDown")))
            .ToArray());
        game.PlayUntilScene("LevelSummary");
        game.Play(3);

        Assert.Equal("{\"301\":\"0\",\"302\":\"1\",\"303\":\"2\",\"304\":\"0\",\"305\":\"1\",\"306\":\"2\"}",
            GameRun.State("researcher", "aptitude")["levels"]["research"]["answers"].ToJsonString());
        // Only events from practicestart on are compared, so everything the login and instructions
        // uploaded is left out.
        string events = string.Join(" ", GameRun.Uploaded("researcher", "aptitude", "practicestart"));
        Assert.Equal("practicestart practice_item answer_menu_open answer_pressed=1 ok_pressed answer_menu_closed practice_response=1 "
            + "practice_item answer_menu_open answer_pressed=2 ok_pressed answer_menu_closed practice_response=2 practicefinished "
            + "repeat_instructions_no timer_started" + string.Concat(Enumerable.Range(0, 6).Select(i =>
                $" item={301 + i} answer_menu_open answer_pressed={i % 3} ok_pressed answer_menu_closed item_response={i % 3}"))
            + " end gameend items_complete timer_stopped level_score=1000 game_score=1000", events);
        Assert.Contains("[ScoreNames] • Task Complete\n", game.screen.ToString());
    }

    [Fact]
    public void APassageIsCutIntoPagesThatTurnDownAndUp() {
        var game = new GameRun("Research");
        // The passage content is set only after this click, so the instructions cannot overwrite
        // it.
        game.Play(0, "click Next"); // into the instructions, which clear the passage first
        var passage = UnityEngine.Object.FindObjectOfType<PaginatedPassage>();
        passage.enabled = true;
        passage.passageContent = string.Join("\n", Enumerable.Repeat("A line.", 11)); // 396 of the viewport's 400
        // One page means the down button stays hidden.
        Assert.Equal(1, passage.numPages);
        Assert.False(passage.downButton.gameObject.activeSelf);

        // 25 lines (900): pages of 90% of the viewport (360) after the first
        passage.passageContent = string.Join("\n", Enumerable.Repeat("A line.", 25));
        Assert.Equal(3, passage.numPages);
        var positions = new List<string>();
        // The third page-down is pressed on the last page and must leave the page and buttons
        // unchanged. The final page-up then returns to page 1.
        foreach (var turn in new Action[] { passage.OnPageDownPressed, passage.OnPageDownPressed, passage.OnPageDownPressed, passage.OnPageUpPressed }) {
            turn();
            // Half a second of play lets the scroll reach its page before the position is read.
            game.Play(0.5f);
            positions.Add(FormattableString.Invariant($"{passage.pageNumber}:{passage.scroll.verticalNormalizedPosition:0.00}:{passage.upButton.gameObject.activeSelf}:{passage.downButton.gameObject.activeSelf}"));
        }
        // The 0.28 comes from 900 minus 400, which leaves 500 to scroll. One page down moves 360
        // of that, which gives 1 - 360/500 = 0.28, with 1 at the top.
        Assert.Equal("1:0.28:True:True 2:0.00:True:False 2:0.00:True:False 1:0.28:True:True", string.Join(" ", positions));
    }
}
