// Issue 3: the start screen and logging in on the title screen, against the server stand-in.
using GameCommon;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LoginTests {
    /// <summary>
    /// BalloonBurst is rebuilt as a scene holding one empty object, so runs that reach the first
    /// level stop there; a given data folder with newServerState false lets a second run find the
    /// first run's saved login and server record.
    /// </summary>
    static GameRun TitleScreen(string dataFolder = null, bool newServerState = true) {
        var game = new GameRun("TitleScreen", dataFolder, newServerState);
        Headless.RegisterScene("BalloonBurst", () => new GameObject("FirstLevel"));
        return game;
    }

    [Fact]
    public void ChoosingWelshTranslatesTheTitleScreen() {
        var game = new GameRun("StartScreen");
        // The one-second wait lets the start screen settle before any input.
        game.Play(1, "wait 1");
        // A press outside the languages, then let go, chooses nothing.
        var spinner = UnityEngine.Object.FindObjectOfType<GameCommon.Dialogs.OptionSpinner>();
        var miss = new UnityEngine.EventSystems.PointerEventData(null) { pointerId = -1, pressPosition = new Vector2(5000, 5000) };
        spinner.OnPointerDown(miss);
        // Down and up are sent with the same event, so the spinner sees a whole press at (5000,
        // 5000).
        spinner.OnPointerUp(miss);
        // DownArrow moves the spinner from English to Welsh, and OK then Yes confirm it before
        // TitleScreen loads.
        game.PlayUntilScene("TitleScreen", "key DownArrow", "click LanguageOK", "click LanguageYes");
        game.Play(1);
        Assert.Contains("[LanguageConfirm] Defnyddio Cymraeg?", game.screen.ToString());
        Assert.Contains("[Play] Chwarae", game.screen.ToString());
        Assert.DoesNotContain("[Specs]", game.screen.ToString()); // this machine meets the specs
        // The locale is set through a static call and outlives this run, so it is put back to
        // en_GB for the tests that follow.
        I18n.ChangeLocale("en_GB");
    }

    // A device below the specs is warned and goes on; a data folder that can't be written to (/sys, even for root) quits.
    [Fact]
    public void TheStartScreenWarnsOfLowSpecsAndQuitsWithoutWriteAccess() {
        var game = new GameRun("StartScreen");
        Headless.RegisterScene("StartScreen", () => {
            StartScreen.Build();
            // The first spec entry now asks for a screen 4000 wide, which this run's screen falls
            // short of, so the Specs warning appears; its OK still leads to TitleScreen.
            UnityEngine.Object.FindObjectOfType<StartScreenController>().minSpecs[0].requirements.minScreenWidth = 4000;
        });
        game.PlayUntilScene("TitleScreen", "wait 1", "key Return", "click LanguageYes", "click SpecsOK");
        Assert.Contains("[Specs] Your device does not meet the minimum specifications", game.screen.ToString());
        Assert.Equal("TitleScreen", SceneManager.GetActiveScene().name);

        // Return keeps the highlighted language, and Yes confirms it; with /sys/kernel as the data
        // folder the permissions message shows, and its OK requests a quit instead of going on.
        game = new GameRun("StartScreen", "/sys/kernel");
        game.Play(1, "wait 1", "key Return", "click LanguageYes");
        Assert.Contains("[Specs] This app doesn't have the necessary access permissions to save your results.", game.screen.ToString());
        game.Play(1, "click SpecsOK");
        Assert.True(Headless.quitRequested);
    }

    [Fact]
    public void NewPlayerLoginReachesTheFirstLevel() {
        var game = TitleScreen();
        game.PlayUntilScene("BalloonBurst", GameRun.Login("newplayer"));

        Assert.Equal("BalloonBurst", SceneManager.GetActiveScene().name);
        // The server's level list for newplayer sets the order, balloonburst first, which is why
        // BalloonBurst is the scene reached.
        Assert.Equal(new[] { "balloonburst", "codebreaker", "stickynotes" }, SessionInfo.instance.levels.Select(l => l.id));
        Assert.Contains("[Welcome] Welcome to Skyrise City! I'm Galvofen, and I'll be your boss today.", game.screen.ToString());
        Assert.Contains("[Login] Starting assessment...", game.screen.ToString());
        // The saved login holds both session keys, one per game, and each must equal the key that
        // SCAPI's instance holds.
        var saved = SCSavedLogin.Load(game.dataFolder);
        Assert.Equal(SCAPI.personalityInstance.sessionKey, saved.sessionKeyPrs);
        Assert.Equal(SCAPI.aptitudeInstance.sessionKey, saved.sessionKeyApt);
        // The server keeps one JSON file per game under the player's folder.
        Assert.True(File.Exists(Path.Combine(GameRun.serverState, "newplayer", "personality.json")));
        Assert.True(File.Exists(Path.Combine(GameRun.serverState, "newplayer", "aptitude.json")));
    }

    [Fact]
    public void UnknownUsernameIsAskedAgain() {
        var game = TitleScreen();
        game.Play(1, "click Play", "click WelcomeOK", "type Username nobody", "click Submit", "click LoginErrorOK",
            "type Username newplayer", "click Submit");
        string screen = game.screen.ToString();
        Assert.Contains("[LoginError] Username not recognized", screen);
        // The order of the two messages shows that the second username was sent and accepted only
        // after the error was closed.
        Assert.True(screen.IndexOf("[Login] Starting assessment...") > screen.IndexOf("Username not recognized"));
    }

    [Fact]
    public void WrongPinOrCompletedPlayerShowsTheGamesMessage() {
        var game = TitleScreen();
        // 1111 is a wrong pin for pinplayer, giving code A1001A1001, and doneplayer has already
        // finished, so each error's text is checked in turn.
        game.Play(1, "click Play", "click WelcomeOK", "type Username pinplayer", "type Pin 1111", "click Submit", "click LoginErrorOK",
            "type Username doneplayer", "click Submit");
        Assert.Contains("[LoginError] There was an error verifying your username (Code A1001A1001)", game.screen.ToString());
        Assert.Contains("[LoginError] You have already taken this assessment!", game.screen.ToString());
    }

    [Fact]
    public void StartingAgainResumesTheSavedLogin() {
        var first = TitleScreen();
        // The run stops right after Accept, so a login is saved partway through the assessment,
        // and its personality key is kept for comparison.
        first.Play(1, "click Play", "click WelcomeOK", "type Username pinplayer", "type Pin 4321", "click Submit", "click Accept");
        string sessionKey = SCAPI.personalityInstance.sessionKey;

        // Same data folder and the server's state kept, so the title finds the saved login and
        // Resume continues the same session.
        var game = TitleScreen(first.dataFolder, newServerState: false);
        game.PlayUntilScene("BalloonBurst", GameRun.Resume);
        Assert.Contains("[SavedLogin] You have a saved assessment with username \"pinplayer\".", game.screen.ToString());
        Assert.Contains("[Login] Resuming assessment...", game.screen.ToString());
        Assert.Equal(sessionKey, SCAPI.personalityInstance.sessionKey);
    }

    [Fact]
    public void DecliningTheTermsGoesBackToTheTitle() {
        var game = TitleScreen();
        // Take(4) is Play, WelcomeOK, the username and Submit; Decline then replaces the rest of
        // the login.
        game.Play(1, GameRun.Login("newplayer").Take(4).Append("click Decline").ToArray());
        // Splitting on the scene header and subtracting one counts the loads: two means
        // TitleScreen at the start and again after declining.
        Assert.Equal(2, game.screen.ToString().Split("== scene TitleScreen ==").Length - 1);
        // Declining saves no login in the data folder.
        Assert.Null(SCSavedLogin.Load(game.dataFolder));
    }
}
