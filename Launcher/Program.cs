// The start: plays the engine's part for the game's scripts, headless (see README).
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program {
    public const string FIRST_SCENE = "StartScreen";

    // dotnet run --project Launcher [--scene <name>] [<deep link>]
    public static int Main(string[] args) {
        // The scene defaults to FIRST_SCENE. "--scene" takes the next argument as the scene name,
        // and any other argument becomes the link, so the last one wins. For example, ["a", "b"]
        // gives link "b". A trailing "--scene" with no name after it fails the i + 1 < args.Length
        // check and is itself taken as the link.
        string scene = FIRST_SCENE;
        string link = string.Empty;
        for (int i = 0; i < args.Length; i++) {
            if (args[i] == "--scene" && i + 1 < args.Length) scene = args[++i];
            else link = args[i];
        }

        // Boot must run before the scene loads, because it registers the scenes and sets the data,
        // resources and application paths that the game's start-up code reads.
        Boot(AppContext.BaseDirectory, link);
        SceneManager.LoadSceneAsync(scene);

        var commands = new Commands();
        // Console input is read on its own thread so that a blocking ReadLine never stalls the
        // frame loop. Lines are only queued through commands.Add, and the main loop applies them
        // through commands.Step. Reading stops at end of input, and IsBackground stops the thread
        // from keeping the process alive once Main returns.
        new Thread(() => {
            string line;
            while ((line = Console.In.ReadLine()) != null) commands.Add(line);
        }) { IsBackground = true }.Start();

        var clock = System.Diagnostics.Stopwatch.StartNew();
        // The loop ends when the game asks to quit or when a console command sets quit. Either way
        // the process exits with 0.
        while (!Headless.quitRequested && !commands.quit) {
            Headless.Frame();
            commands.Step();
            // The loop paces frames against the wall clock. Time.time (seconds) is turned into
            // milliseconds, and the loop sleeps only while game time is ahead. For example,
            // Time.time 2.0 with 1950 ms elapsed gives a 50 ms sleep. When game time is behind,
            // frames run back to back.
            int ahead = (int)(Time.time * 1000 - clock.ElapsedMilliseconds);
            if (ahead > 0) Thread.Sleep(ahead);
        }
        return 0;
    }

    // Settings from config.ini in the given folder, the scenes, and the game's own start-up.
    public static void Boot(string folder, string link) {
        var config = new IniConfig(Path.Combine(folder, "config.ini"));
        string data = config.GetString("game", "data_folder", "~/.skyrisecity");
        // A leading "~" is replaced by the user profile folder. Substring(1) keeps the "/" that
        // follows it, so "~/.skyrisecity" becomes "<profile>/.skyrisecity".
        if (data.StartsWith("~")) {
            data = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + data.Substring(1);
        }
        // CreateDirectory does nothing if the folder already exists, so every start can call it.
        Directory.CreateDirectory(data);
        Headless.dataPath = data;
        Headless.resourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        Application.dataPath = folder;
        Application.absoluteURL = link;
        Scenes.Register();
        Headless.RunStartupMethods(typeof(TitleScreenController).Assembly);
    }
}
