/*
 * Static level helpers that build session uploaders for the personality and aptitude APIs, each
 * with its own data subdirectory and the connectivity checker's StartChecks as the callback. They
 * also load the title scene and map the active scene's name back to a level type or id through
 * inverted id-to-scene tables.
 */
using System.Collections.Generic;
using System.Collections;


using UnityEngine;
using UnityEngine.SceneManagement;
using GameCommon;
using GameMetricsApi;

public static class LevelUtils
{
	/// <summary>
	/// Personality data passes a null subdirectory to GetDataDirectory, while aptitude data uses
	/// "aptitude".
	/// </summary>
	private const string SESSION_SUBDIR_PERSONALITY = null;
	private const string SESSION_SUBDIR_APTITUDE = "aptitude";

	public static GameCommon.SessionUploader PersonalitySessionUploader() {
        var api = SCAPI.personalityInstance;
        var dataDirectory = GameCommon.DeviceUtils.GetDataDirectory(SESSION_SUBDIR_PERSONALITY);
        // Passes StartChecks as a delegate bound to the current checker instance; it is not
        // invoked here.
        var doAfter = SCConnectivityChecker.instance.StartChecks;
        
		return new SessionUploader(api, dataDirectory, null, doAfter);
	}

    public static GameCommon.SessionUploader AptitudeSessionUploader() {
        var api = SCAPI.aptitudeInstance;
        var dataDirectory = DeviceUtils.GetDataDirectory(SESSION_SUBDIR_APTITUDE);
        var doAfter = SCConnectivityChecker.instance.StartChecks;

		return new SessionUploader(api, dataDirectory, null, doAfter);
	}

    public static IEnumerator ReturnToTitleScreen() {
        yield return SceneManager.LoadSceneAsync("TitleScreen");
        yield break;
    }

    public static LevelType? GetCurrentLevelType() {
        var levelName = SceneManager.GetActiveScene().name;
        // Both inverted maps, keyed by scene name, are rebuilt on every call.
        var personalityMap = GlobalConsts.PERSONALITY_LEVEL_ID_TO_SCENE.Inverse();
        var aptitudeMap = GlobalConsts.APTITUDE_LEVEL_ID_TO_SCENE.Inverse();

        // The personality table is checked first, so a scene listed in both tables reports
        // PERSONALITY; a scene listed in neither gives null.
        if (personalityMap.ContainsKey(levelName))
            return LevelType.PERSONALITY;

        if (aptitudeMap.ContainsKey(levelName))
            return LevelType.APTITUDE;


        return null;
    }

    /// <summary>
    /// Uses the same lookup order as GetCurrentLevelType and returns the level id mapped to the
    /// active scene name, or null.
    /// </summary>
    public static string GetCurrentLevelId() {
        var levelName = SceneManager.GetActiveScene().name;
        var personalityMap = GlobalConsts.PERSONALITY_LEVEL_ID_TO_SCENE.Inverse();
        var aptitudeMap = GlobalConsts.APTITUDE_LEVEL_ID_TO_SCENE.Inverse();

        if (personalityMap.ContainsKey(levelName))
            return personalityMap[levelName];

        if (aptitudeMap.ContainsKey(levelName))
            return aptitudeMap[levelName];


        return null;
    }
}
