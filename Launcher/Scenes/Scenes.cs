// One builder a scene: what each Unity scene of the game holds.
using UnityEngine;

public static class Scenes {
    public static void Register() {
        Headless.RegisterScene("StartScreen", StartScreen.Build);
        Headless.RegisterScene("TitleScreen", TitleScreen.Build);
        Headless.RegisterScene("BalloonBurst", BalloonBurst.Build);
        Headless.RegisterScene("LevelSummary", LevelSummary.Build);
        Headless.RegisterScene("FocusGroup", FocusGroup.Build);
        Headless.RegisterScene("CodeBreaker", CodeBreaker.Build);
        Headless.RegisterScene("TicketMaster", TicketMaster.Build);
        Headless.RegisterScene("StickyNotes", StickyNotes.Build);
        Headless.RegisterScene("CoreData", CoreData.Build);
    }
}
