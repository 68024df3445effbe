// Issue 11: the TicketMaster level, through its scene builder, against the server stand-in; and its trial order.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static TicketMasterTrial.Group;
using static TicketMasterTrial.Position;

public class TicketMasterTests {
    /// <summary>
    /// The Trial helper builds a trial from its position and from the groups its number and its
    /// image are drawn from.
    /// </summary>
    static TicketMasterTrial Trial(TicketMasterTrial.Position position, TicketMasterTrial.Group number, TicketMasterTrial.Group image) =>
        new TicketMasterTrial { position = position, numberGroup = number, imageGroup = image };

    // Plays until the n-th ticket since the countdown is on screen.
    static void Ticket(GameRun game, int n) {
        // The count covers the first "[Countdown] 1" match plus one per ticket number shown after
        // it, so it exceeds n only once the n-th ticket is on screen. For n = 1 that means the
        // countdown plus one number, 2 > 1. The loop plays in 20 ms steps until then.
        while (Regex.Matches(game.screen.ToString(), @"\[Countdown\] 1|\[(Top|Bottom)Number\]").SkipWhile(m => m.Value != "[Countdown] 1").Count() <= n)
            game.Play(0.02f);
    }

    [Fact]
    public void TopTicketsAreJudgedByNumberAndBottomOnesByPicture() {
        var game = new GameRun("TitleScreen");
        // BalloonBurst is registered as a bare scene so that Continue on the summary has a next
        // level to load.
        Headless.RegisterScene("BalloonBurst", () => new GameObject("NextLevel"));
        game.PlayUntilScene("TicketMaster", GameRun.Login("ticketplayer"));
        // The factory is replaced after the scene loads and before play starts, so the level runs
        // these five fixed trials instead of generated ones.
        UnityEngine.Object.FindObjectOfType<TicketMasterLevelController>().trialListFactory = (_, _, _, _) => new List<TicketMasterTrial> {
            Trial(TOP, A, B), Trial(BOTTOM, B, A), Trial(TOP, B, A), Trial(BOTTOM, A, B), Trial(BOTTOM, A, B) };
        // Each Q or P key comes after half a second on an instruction page that waits for that
        // key, and Space starts the trials.
        game.Play(0, "click Next", "click Next", "wait 0.5", "key Q", "wait 0.5", "key P", "click Next", "wait 0.5", "key Q",
            "wait 0.5", "key P", "click Next", "click Next", "click Next", "wait 0.5", "key Space");
        Ticket(game, 1);
        // The first ticket, top with number group A, is answered Q and counts as correct.
        game.Play(0, "wait 0.2", "key Q");
        Ticket(game, 2);
        game.Play(0, "wait 0.2", "key P", "wait 1.4", "key Q"); // and too early for the third, which is not shown
        Ticket(game, 4); // the fourth is missed
        // The fifth ticket is answered P and counts as correct, which ends the level.
        game.PlayUntilScene("LevelSummary", "wait 0.2", "key P");
        game.PlayUntilScene("BalloonBurst", "click Continue");

        var events = GameRun.Uploaded("ticketplayer", "personality");
        // Each tuple holds the position, image group, number group, number and outcome, with TOP,
        // BOTTOM, A and B uploaded as 0, 1, 0 and 1. For example, Trial(TOP, A, B) uploads as pos
        // 0, image group 1, number group 0 and number 2.
        var trials = new[] { (0, 1, 0, 2, "correct"), (1, 0, 1, 1, "incorrect"), (0, 0, 1, 1, "early"), (1, 1, 0, 2, "missed"), (1, 1, 0, 2, "correct") }
            .Select((t, i) => $"new_trial={i} trial_pos={t.Item1} trial_image_group={t.Item2} trial_number_group={t.Item3} trial_image_num=0 trial_number={t.Item4} {t.Item5} ");
        // The level score of 512 is 500 for completing the task plus 12 for the two correct
        // answers, which matches the screen's scores.
        Assert.Equal("start " + string.Concat(trials) + "end level_score=512 game_score=512", string.Join(" ", events));
        string screen = game.screen.ToString();
        Assert.Contains("[Instructions] Answer as quickly and as accurately as you can.", screen); // past the pages that wait for Q and P
        Assert.Contains("[TopError] Too\nEarly", screen);
        Assert.Contains("[BottomError] Too\nSlow", screen);
        Assert.Contains("[ScoreNames] • Task Completed\n• Correct Answers\n", screen);
        Assert.Contains("[ScoreQuantities] \n× 2\n", screen);
        Assert.Contains("[Scores] 500\n12\n", screen);
        Assert.Equal("BalloonBurst", SceneManager.GetActiveScene().name);
    }

    // The phone's instructions (the launcher builds the desktop ones): both tickets' overlays say too early on page 8.
    [Fact]
    public void ThePhoneInstructionsShowTooEarlyOnBothTickets() {
        // Reset clears the played scene, so the instruction actions are built here on their own.
        Headless.Reset();
        var actions = UI.Add<SCTicketMasterInstrucionActions>("Instructions");
        actions.topItem = UI.Object("Top");
        actions.bottomItem = UI.Object("Bottom");
        actions.topErrorOverlay = UI.Object("TopError", null, false);
        UI.Text("TopError", actions.topErrorOverlay.transform);
        actions.bottomErrorOverlay = UI.Object("BottomError", null, false);
        UI.Text("BottomError", actions.bottomErrorOverlay.transform);
        // Page 8 is shown with no callback, so only the overlays' text is checked.
        actions.DoInstruction(8, null);
        Assert.All(new[] { actions.topErrorOverlay, actions.bottomErrorOverlay },
            overlay => Assert.Equal("Too\nEarly", overlay.GetComponentInChildren<GameCommon.TextWrapper>().text));
    }

    // Top intro trials, then bottom ones, then blocks of repeats (each where the trial before was) between switch runs.
    [Fact]
    public void TrialsStartWithTheIntroBlocksThenSwitchInRunsOfTheGivenLengths() {
        // Twenty seeds cover different shuffles of the runs.
        for (int seed = 0; seed < 20; seed++) {
            // The arguments are 3 top intro trials, 2 bottom ones and 5 repeats, plus runs of
            // switches keyed by length: two runs of 1 and one run of 3. That makes 5 + 5 + 5 = 15
            // trials.
            var trials = new TicketMasterTrialsFactory(new System.Random(seed)).Generate(3, 2, 5, new Dictionary<int, int> { [1] = 2, [3] = 1 });
            bool[] top = trials.Select(t => t.position == TOP).ToArray();
            Assert.Equal(new[] { true, true, true, false, false }, top.Take(5));
            // From trial 5 on, R marks a trial in the same position as the one before it, and S
            // marks a switch.
            string mixed = string.Concat(Enumerable.Range(5, top.Length - 5).Select(i => top[i] == top[i - 1] ? 'R' : 'S'));
            Assert.Equal(5, mixed.Count(c => c == 'R'));
            Assert.StartsWith("R", mixed);
            // Splitting on R leaves the switch runs. Ordering them makes the check independent of
            // where the shuffle placed each run.
            Assert.Equal(new[] { "S", "S", "SSS" }, mixed.Split('R', StringSplitOptions.RemoveEmptyEntries).Order());
        }
    }
}
