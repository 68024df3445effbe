/*
 * Holds one lazily made API per game type for the whole run and routes log calls to them. LogBoth
 * sends an event to both APIs, while GetLoggerForScene picks the one for the current level's type.
 * The environment is read from config.ini in the data folder each time an instance is made, and
 * falls back to "prod".
 */
using System.IO;
using GameMetricsApi;
using UnityEngine;

// The game's two metrics APIs, personality and ability, made on first use against the environment that config.ini names.
public static class SCAPI {
    public const string GAME_ID = "skyrisecity";
    public const string GAME_VERSION = "1.30.3";

    public delegate void MetricsLogger(string eventType, string level = null, int? value = null, string timestamp = null);

    private static IAPI _personalityInstance;
    private static IAPI _aptitudeInstance;

    public static IAPI personalityInstance {
        // The first read builds the instance and later reads return it, so the environment is
        // fixed at first use.
        get { return _personalityInstance ?? (_personalityInstance = new API(GAME_ID, GAME_VERSION, GameType.PERSONALITY, Environment())); }
    }

    public static IAPI aptitudeInstance {
        get { return _aptitudeInstance ?? (_aptitudeInstance = new API(GAME_ID, GAME_VERSION, GameType.ABILITY, Environment())); }
    }

    public static void LogBoth(string eventType, int? value = null) {
        personalityInstance.Log(eventType, null, value);
        aptitudeInstance.Log(eventType, null, value);
    }

    public static MetricsLogger GetLoggerForScene() {
        // Any level type other than APTITUDE logs to the personality API.
        return LevelUtils.GetCurrentLevelType() == LevelType.APTITUDE ? (MetricsLogger)aptitudeInstance.Log : personalityInstance.Log;
    }

    private static string Environment() {
        return new IniConfig(Path.Combine(Application.dataPath, "config.ini")).GetString("api", "environment", "prod");
    }
}
