// Runs the game as the launcher does (its config, start-up, scene builders and commands) on the engine stand-in,
// against the server stand-in on a loopback port; frames are stepped without real-time pacing.
using System.Text.Json.Nodes;
using Server;
using UnityEngine;
using UnityEngine.SceneManagement;

public sealed class GameRun {
    /// <summary>
    /// One server serves every run in the process. It is started on the first run, and its port is
    /// kept so RestartServer can reuse it.
    /// </summary>
    static MetricsServer server;
    static int port;
    public static readonly string serverState = Temp();

    public readonly StringWriter screen = new StringWriter();
    public readonly string dataFolder;
    readonly Commands commands = new Commands();

    // A new run of the game at that scene; the same data folder for a game started again.
    public GameRun(string scene, string dataFolder = null, bool newServerState = true) {
        if (server == null) {
            port = FreePort();
            server = new MetricsServer(Path.Combine(AppContext.BaseDirectory, "data"), serverState, TextWriter.Null);
            server.Start(port);
        }
        // Passing false keeps the earlier run's server records, for a game started again on the
        // same player.
        if (newServerState && Directory.Exists(serverState)) Directory.Delete(serverState, true);
        // Passing an earlier run's folder keeps its saved login.
        this.dataFolder = dataFolder ?? Temp();
        string folder = Temp();
        File.WriteAllText(Path.Combine(folder, "config.ini"),
            $"[game]\ndata_folder = {this.dataFolder}\n[api]\nenvironment = http://127.0.0.1:{port}/metrics\n");
        Headless.Reset();
        // Set before Boot so that the start-up output is captured too.
        Headless.screen = screen;
        Program.Boot(folder, string.Empty);
        SceneManager.LoadSceneAsync(scene);
    }

    // The server stand-in stopped (the game's requests fail to connect), then back on its port.
    public static void StopServer() => server.Stop();

    public static void RestartServer() => server.Start(port);

    // From the title screen to the player's first level: Play, the welcome message, the login, the terms, the instructions
    // and the honesty statement.
    public static string[] Login(string player) => new[] { "click Play", "click WelcomeOK", "type Username " + player, "click Submit",
        "click Accept", "click InstructionsOK", "click HonestyOK" };

    // From the title screen to the saved assessment, resumed.
    public static readonly string[] Resume = { "click Play", "click WelcomeOK", "click Resume" };

    // What the server stand-in keeps of the player's game ("personality" or "aptitude").
    public static JsonNode State(string player, string game) =>
        JsonNode.Parse(File.ReadAllText(Path.Combine(serverState, player, game + ".json")));

    // The events that the server got for the player's game, "event" or "event=value", from the first `from` on; those of the
    // instruction pages and of the game's requests left out.
    public static string[] Uploaded(string player, string game, string from = "start") =>
        State(player, game)["sessions"][0]["uploads"].AsArray().SelectMany(u => u["session_events"].AsArray())
            .Select(e => (string)e["event"] + (e["value"] == null ? "" : "=" + e["value"])).SkipWhile(e => e != from)
            .Where(e => !e.Contains("_instruction=") && !e.StartsWith("comm_") && !e.StartsWith("metrics_")).ToArray();

    public static string Temp() => Directory.CreateTempSubdirectory("skyrisecity").FullName;

    public static int FreePort() {
        // Port 0 lets the system choose a free loopback port, which is released for the server to
        // bind.
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int free = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return free;
    }

    // A plain object of the scene, to run a routine of the game's on.
    public class Host : MonoBehaviour { }

    // Feeds the lines as the launcher does, then runs frames until they are done and `seconds` more have passed
    // (in game time and in real time, for the server's replies); or until the given scene is reached.
    public void Play(float seconds, params string[] lines) {
        foreach (string line in lines) commands.Add(line);
        // At most 7200 frames, two minutes at 60 frames a second, so a command that never finishes
        // can't hang the test.
        for (int frame = 0; frame < 60 * 120 && !commands.idle; frame++) Step();
        var clock = System.Diagnostics.Stopwatch.StartNew();
        // Runs until both seconds × 60 frames and the same real time have passed; with 0 seconds
        // no frame runs.
        for (int frame = 0; frame < seconds * 60 || clock.Elapsed.TotalSeconds < seconds; frame++) Step();
    }

    public void PlayUntilScene(string scene, params string[] lines) {
        foreach (string line in lines) commands.Add(line);
        // Stops quietly at the cap if the scene is never reached; the caller's asserts catch it.
        for (int frame = 0; frame < 60 * 120 && SceneManager.GetActiveScene().name != scene; frame++) Step();
    }

    void Step() {
        Headless.Frame();
        commands.Step();
        Thread.Sleep(1); // the server's replies come back in real time
    }
}
