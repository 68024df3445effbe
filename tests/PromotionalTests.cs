// Issue 13: the Promotional level through the launcher's scene builder, against the server stand-in; its sequence factory.
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class PromotionalTests {
    // "<event>=<brochure> " for each brochure.
    static string Each(string name, params int[] brochures) => string.Concat(brochures.Select(b => $"{name}={b} "));

    [Fact]
    public void TappedSequencesGrowWhileRightAndEachPartEndsAtItsLimit() {
        var game = new GameRun("TitleScreen");
        // Known sequences: the distractors on the first brochures, then the items to tap, brochure by brochure.
        Headless.RegisterScene("Promotional", () => {
            Promotional.Build();
            // n items and d distractors, brochure i % b, with the first d as distractors. For
            // example, 2 and 2 of 4 give 0 and 1 to skip, then 2 and 3 to tap.
            UnityEngine.Object.FindObjectOfType<PromotionalLevelController>().sequenceFactory = (n, d, max, b) =>
                Enumerable.Range(0, n + d).Select(i => new PromotionalSequenceItem(i % b, i >= d)).ToList();
        });
        game.PlayUntilScene("Promotional", GameRun.Login("promoplayer"));
        // The Brochure0 tap comes before the four instruction pages and must leave no event.
        game.Play(0, Enumerable.Repeat("click Next", 4).Prepend("click Brochure0").ToArray()); // a tap before the level starts is ignored
        // Part I: right, a wrong tap, right, right (the longest); part II: right, a distractor tapped, one tap too many.
        string[] taps = { "0 1 -", "1", "0 1 2 -", "0 1 2 3 -", "Next", "Next", "2 3 -", "0", "2 3 0 1" };
        game.PlayUntilScene("BalloonBurst", taps.SelectMany(t => t.Split(' ')).Select(t => t == "-" ? "wait 1.5"
            : t == "Next" ? "click Next" : "click Brochure" + t).Append("click Continue").ToArray());

        string events = string.Join(" ", GameRun.Uploaded("promoplayer", "personality"));
        string distract = Each("button_distract", 0, 1);
        Assert.Equal("start new_part=0 new_sequence=2 " + Each("button_glow", 0, 1) + Each("button_select", 0, 1) + "correct=2 "
            + "new_sequence=3 " + Each("button_glow", 0, 1, 2) + Each("button_select", 1) + "incorrect=1 "
            + "new_sequence=3 " + Each("button_glow", 0, 1, 2) + Each("button_select", 0, 1, 2) + "correct=3 "
            + "new_sequence=4 " + Each("button_glow", 0, 1, 2, 3) + Each("button_select", 0, 1, 2, 3) + "correct=4 new_part=2 "
            + "new_sequence=2 " + distract + Each("button_glow", 2, 3) + Each("button_select", 2, 3) + "correct=2 "
            + "new_sequence=3 " + distract + Each("button_glow", 2, 3, 0) + Each("button_select", 0) + "incorrect=1 "
            + "new_sequence=3 " + distract + Each("button_glow", 2, 3, 0) + Each("button_select", 2, 3, 0, 1) + "incorrect=4 "
            + "end level_score=800 game_score=800", events);
        string screen = game.screen.ToString();
        // The distractors 0 and 1 are stamped exclude, and the items 2 and 3 include.
        Assert.Contains("[Stamp] exclude Brochure0\n[Stamp] exclude Brochure1\n[Stamp] include Brochure2\n[Stamp] include Brochure3\n"
            + "[Stamp] correct Brochure3\n", screen);
        Assert.Contains("[ScoreNames] • Task Complete\n• Part I Sequences\n• Part II Sequences\n", screen);
        Assert.Contains("[Scores] 500\n200\n100\n", screen);
        Assert.Equal("BalloonBurst", SceneManager.GetActiveScene().name);
    }

    // Every sequence holds the items and distractors asked for, never more distractors in a row than allowed, and ends
    // on an item to tap.
    [Theory]
    [InlineData(3, 0, 1)]
    [InlineData(3, 5, 2)]
    public void SequencesKeepTheirDistractorsApartAndEndOnAnItemToTap(int items, int distractors, int maxInARow) {
        // Seeded, so the 100 sequences are the same on every run.
        var factory = new PromotionalSequenceFactory(new System.Random(1));
        for (int i = 0; i < 100; i++) {
            var sequence = factory.Generate(items, distractors, maxInARow, 4);
            string kinds = string.Concat(sequence.Select(item => item.include ? 'i' : 'd'));
            // Sorted, 'i' comes after 'd', so reversing puts the items first. This compares the
            // counts whatever their order.
            Assert.Equal(new string('i', items) + new string('d', distractors), string.Concat(kinds.Order().Reverse()));
            Assert.DoesNotContain(new string('d', maxInARow + 1), kinds);
            Assert.EndsWith("i", kinds);
            // Four brochures, numbered 0 to 3.
            Assert.All(sequence, item => Assert.InRange(item.brochureNum, 0, 3));
        }
    }
}
