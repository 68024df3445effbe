// One builder a scene: what each Unity scene of the game holds.
using UnityEngine;

/// <summary>
/// Register pairs each scene name with the static Build method that creates that scene's objects,
/// handing Headless eighteen name and builder pairs. Each name here matches the root object its
/// builder creates, such as "StartScreen" for StartScreen.Build, and StartScreen's controller names
/// "TitleScreen" as the scene that follows it.
/// </summary>
public static class Scenes {
    public static void Register() {
        Headless.RegisterScene("StartScreen", StartScreen.Build);
        Headless.RegisterScene("TitleScreen", TitleScreen.Build);
        Headless.RegisterScene("BalloonBurst", BalloonBurst.Build);
        Headless.RegisterScene("LevelSummary", LevelSummary.Build);
        Headless.RegisterScene("FocusGroup", FocusGroup.Build);
        Headless.RegisterScene("CodeBreaker", CodeBreaker.Build);
        Headless.RegisterScene("TicketMaster", TicketMaster.Build);
        Headless.RegisterScene("PowerSource", PowerSource.Build);
        Headless.RegisterScene("GameSummary", GameSummary.Build);
        Headless.RegisterScene("BreakScreen", BreakScreen.Build);
        Headless.RegisterScene("Navigation", Navigation.Build);
        Headless.RegisterScene("Promotional", Promotional.Build);
        Headless.RegisterScene("MaintenanceManager", MaintenanceManager.Build);
        Headless.RegisterScene("Research", Research.Build);
        Headless.RegisterScene("TeamTablet", TeamTablet.Build);
        Headless.RegisterScene("StickyNotes", StickyNotes.Build);
        Headless.RegisterScene("Analysis", Analysis.Build);
        Headless.RegisterScene("CoreData", CoreData.Build);
    }
}
