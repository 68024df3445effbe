// Issue 10: the MaintenanceManager level through the launcher's scene builder, against the server stand-in.
using System.Text.RegularExpressions;
using UnityEngine.SceneManagement;
using Xunit;

public class MaintenanceManagerTests {
    // Logged in as maintplayer (maintenancemanager, then balloonburst), through the 15 pages, and the practice answered right.
    static GameRun Level() {
        // The field is static, so each level starts reading the screen from the practice again.
        read = 0;
        var game = new GameRun("TitleScreen");
        game.PlayUntilScene("MaintenanceManager", GameRun.Login("maintplayer"));
        // Thirteen Next clicks and two keys, Q and P, for the pages that ask for them: 15 pages.
        game.Play(0, Enumerable.Repeat("click Next", 5).Concat(new[] { "key Q", "click Next", "key P" })
            .Concat(Enumerable.Repeat("click Next", 7)).Append("click StartPracticeOK").ToArray());
        Answer(game, "rrrrrr");
        game.Play(0, "click StartTask", "wait 1", "key Return");
        return game;
    }

    // Answers each symbol that shows, in turn, as the plan says: r right, f right at once, w wrong, l late (once it is missed),
    // m not at all.
    static void Answer(GameRun game, string plan) {
        foreach (char answer in plan) {
            // Finds the next symbol without a tick or cross yet. Q answers electrician and P
            // answers engineer.
            string key = WaitFor(game, @"\[Screens\] [^\n]*\b(electrician|engineer)(?! tick| cross)") == "electrician" ? "Q" : "P";
            if (answer == 'w') key = key == "Q" ? "P" : "Q";
            // Waits until the symbol is shown as missed before answering.
            if (answer == 'l') WaitFor(game, @"\[Screens\] (cross) \| cross \| cross");
            // Right and wrong answers wait 0.4 s first; f answers at once.
            if (answer != 'm') game.Play(0, answer == 'r' || answer == 'w' ? "wait 0.4" : "wait 0", "key " + key);
        }
    }

    static int read; // how far the screen is read, from the practice on

    // Plays on until the screen shows the pattern, and gives its first group.
    static string WaitFor(GameRun game, string pattern) {
        // 6000 tries of 0.01 s, about a minute of game time, before giving up.
        for (int i = 0; i < 6000; i++) {
            string screen = game.screen.ToString();
            // Searches from the later of the last match and the practice, so neither the
            // instructions nor an answered symbol matches again.
            var match = new Regex(pattern).Match(screen, Math.Max(read, screen.IndexOf("[StartPractice]")));
            if (match.Success) {
                read = match.Index + match.Length;
                return match.Groups[1].Value;
            }
            game.Play(0, "wait 0.01");
        }
        throw new TimeoutException(pattern);
    }

    // The level's uploaded events, the symbol buttons' hits left out.
    static string[] Uploaded() => GameRun.Uploaded("maintplayer", "personality").Where(e => !e.StartsWith("symbolbuttonhit")).ToArray();

    [Fact]
    public void AnsweringRightWrongLateAndNotAtAllScoresTheCorrectAnswers() {
        var game = Level();
        // 17 correct hits: 6 in practice, 1 intro, 4 normal and 6 fast. Misses are the l and the
        // m; the l is also the one late reaction.
        Answer(game, "rl" + "rrmrwr" + "ffffff");
        game.PlayUntilScene("LevelSummary");
        game.Play(3);
        game.PlayUntilScene("BalloonBurst", "click Continue");

        string[] events = Uploaded();
        var counts = events.GroupBy(e => e.Split('=')[0]).ToDictionary(g => g.Key, g => g.Count());
        // Twenty trials: the practice's 6 plus the 14 of the plan.
        Assert.All(new[] { "newtrial", "symboltype", "symbollocation", "idletime", "betweentime" }, e => Assert.Equal(20, counts[e]));
        Assert.Equal((17, 1, 2, 1), (counts["correctbuttonhit"], counts["incorrectbuttonhit"], counts["symbolmissed"], counts["latereaction"]));
        Assert.Matches("^start practicestart .* practicefinished .* introfinished .* baselinert=\\d+ speedystart .* end level_score=892 game_score=892$",
            string.Join(" ", events));
        string screen = game.screen.ToString();
        Assert.Contains("[ScoreNames] • Task Complete\n• Correct Answers\n", screen);
        Assert.Contains("[ScoreQuantities] \n× 11\n", screen);
        Assert.Contains("[Scores] 500\n392\n", screen);
        Assert.Contains("[Total] 892", screen);
        Assert.Equal("BalloonBurst", SceneManager.GetActiveScene().name);
    }

    // Three trials in a row without an answer are played again at the end of their section; in the fast section, more
    // than two such rewinds in a row end the level.
    [Fact]
    public void TrialsWithoutAnAnswerAreRewoundAndEndTheFastSection() {
        var game = Level();
        // The two intro trials answered, then three missed in a row to force a rewind; the fast
        // section is never answered.
        Answer(game, "rr" + "mmmrrrrrr");
        game.PlayUntilScene("LevelSummary");
        game.Play(3);

        string[] events = Uploaded().SkipWhile(e => e != "introfinished").ToArray();
        string trials = "newtrial=1 newtrial=2 newtrial=3 rewindtrials=3 ";
        Assert.Equal("introfinished " + trials + "newtrial=1 newtrial=2 newtrial=3 newtrial=4 newtrial=5 newtrial=6 speedystart "
            + trials + trials + trials + "rewindsexceeded=2 end", string.Join(" ", events.Where(e => Regex.IsMatch(e, "^(newtrial|rewind|introf|speedy|end)"))));
        // Between the rewind and the fast section, each trial's type and location are collected.
        // Sorted, they give every pairing once.
        var normal = string.Join(" ", events).Split("rewindtrials=3")[1].Split("speedystart")[0].Split(" newtrial=").Skip(1)
            .Select(t => Regex.Match(t, "symboltype=(.) symbollocation=(.)").Result("$1$2")).Order();
        Assert.Equal(new[] { "11", "12", "13", "21", "22", "23" }, normal);
        Assert.Contains("[Total] 785", game.screen.ToString());
    }
}
