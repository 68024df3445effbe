// Issue 16: the CoreData level, through the launcher's scene builder, against the server stand-in; and its keypad's rules.
using System.Text.RegularExpressions;
using Xunit;

public class CoreDataTests {
    // Logged in as coreplayer (coredata, then stickynotes) and through the intro's 2 pages and the instructions' 15.
    static GameRun Level() {
        var game = new GameRun("TitleScreen");
        game.PlayUntilScene("CoreData", GameRun.Login("coreplayer"));
        game.Play(0, Enumerable.Repeat("click Next", 17).ToArray());
        return game;
    }

    // Once the screen shows that text (the sequence is in; a minute at most), the commands.
    static void Answer(GameRun game, string shown, params string[] commands) {
        // 3000 steps of 0.02 s wait at most 60 s.
        for (int i = 0; i < 3000 && !game.screen.ToString().Contains(shown); i++) game.Play(0.02f);
        game.Play(0, commands.Prepend("wait 0.3").ToArray());
    }

    // The number typed on the keys, Return, and Return again to confirm.
    static string[] Type(string number) =>
        number.Select(c => c == '-' ? "key Minus" : "key Alpha" + c).Concat(new[] { "key Return", "wait 0.6", "key Return" }).ToArray();

    // The level's uploaded events from the timer's start.
    static string Uploaded() => string.Join(" ", GameRun.Uploaded("coreplayer", "aptitude", "timer_started"));

    [Fact]
    public void AnsweringEverySequenceCompletesTheLevel() {
        var game = Level();
        Answer(game, "[Number1] 3", Type("12"));
        // help left at its confirmation page brings the keypad back; the keypad's buttons answer too
        Answer(game, "Question 2/8", "click Help", "click Next", "click Next", "click Next", "click Next", "click Next", "click Next",
            "click SkipInstructions", "click Keypad3", "click Keypad2", "click Enter", "wait 0.6", "click ConfirmOK");
        // Backspace takes back a digit, and while confirming goes back to the keypad
        Answer(game, "Question 3/8", "key Alpha3", "key Alpha1", "key Backspace", "key Alpha0", "key Return", "wait 0.6", "key Backspace",
            "wait 0.6", "click Enter", "wait 0.6", "key Return");
        Answer(game, "Question 4/8", Type("36"));
        Answer(game, "Question 5/8", Type("-2"));
        Answer(game, "Question 6/8", Type("8"));
        Answer(game, "Question 7/8", Type("2"));
        Answer(game, "Question 8/8", Type("48"));
        game.PlayUntilScene("LevelSummary");
        game.Play(3);

        string Plain(int item, string answer) => $"item={item} " +
            string.Concat(answer.Select(c => c == '-' ? "plus_minus_pressed=-1 " : $"digit_pressed={c} ")) + $"enter_pressed enter_pressed item_response={answer} ";
        // An answer given on the keypad's buttons logs one enter_pressed, since ConfirmOK is not
        // logged as one. On item 203, Backspace at the confirmation adds delete_pressed and one
        // more enter_pressed.
        Assert.Equal("timer_started " + Plain(201, "12") + "item=202 digit_pressed=3 digit_pressed=2 enter_pressed item_response=32 "
            + "item=203 digit_pressed=3 digit_pressed=1 delete_pressed digit_pressed=0 enter_pressed delete_pressed enter_pressed enter_pressed item_response=30 "
            + Plain(204, "36") + Plain(205, "-2") + Plain(206, "8") + Plain(207, "2") + Plain(208, "48")
            + "end items_complete timer_stopped level_score=1000 game_score=1000", Uploaded());
        Assert.Equal("{\"201\":\"12\",\"202\":\"32\",\"203\":\"30\",\"204\":\"36\",\"205\":\"-2\",\"206\":\"8\",\"207\":\"2\",\"208\":\"48\"}",
            GameRun.State("coreplayer", "aptitude")["levels"]["coredata"]["answers"].ToJsonString());
        string screen = game.screen.ToString();
        // The fifth number, the one asked for, shows as "?".
        Assert.Contains("[Number1] 50\n[Number2] 45\n[Number3] 40\n[Number4] 35\n[Number5] ?\n[Number6] 25\n", screen);
        Assert.Contains("[ScoreNames] • Task Complete\n", screen);
        Assert.Contains("[Total] 1000", screen);
    }

    // At most three digits, no leading zero, no "-0"; a refused digit is still logged.
    [Fact]
    public void TheKeypadRefusesALeadingZeroMinusZeroAndAFourthDigit() {
        var game = Level();
        Answer(game, "[Number1] 3", "key Alpha0", "key Alpha5", "key Minus", "key Backspace", "key Minus", "key Alpha0",
            "click Keypad1", "click Keypad2", "click Keypad3", "click Keypad4", "key Alpha5", "key Return", "wait 0.6", "key Return");
        Answer(game, "Question 2/8", "wait 1");

        // The screen text from the first item up to its confirmation.
        string item = game.screen.ToString().Split("[Number1] 3\n")[1].Split("[Confirmation]")[0];
        // A key that is refused leaves the number as it was, so it adds no line here.
        Assert.Equal(new[] { "?", "0", "?", "-", "-1", "-12", "-123" }, Regex.Matches(item, @"\[Number4\] (.*)").Select(m => m.Groups[1].Value));
        Assert.StartsWith("timer_started item=201 digit_pressed=0 digit_pressed=5 delete_pressed plus_minus_pressed=-1 digit_pressed=0 "
            + "digit_pressed=1 digit_pressed=2 digit_pressed=3 digit_pressed=4 enter_pressed enter_pressed item_response=-123", Uploaded());
    }
}
