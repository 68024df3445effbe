/*
 * Points the shared GameLevel flow at the personality metrics instance and session uploader, and
 * logs start and end events tagged with the level id and no value.
 */
using GameCommon;
using UnityEngine;

public class PersonalityGameLevel : GameLevel {
    protected override GameMetricsApi.IAPI GetApi()
    {
		return SCAPI.personalityInstance;
    }

    protected override SessionUploader GetSessionUploader()
    {
		return LevelUtils.PersonalitySessionUploader();
    }

    protected override void LogLevelStart()
    {
		GameMetricsApi.IAPI api = GetApi();
		api.Log("start", levelId, null);
    }

    protected override void LogLevelEnd()
    {
		GameMetricsApi.IAPI api = GetApi();
		api.Log("end", levelId, null);
    }
}
