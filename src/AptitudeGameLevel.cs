/*
 * Base class for aptitude levels. It points the shared level code at the aptitude API and session
 * uploader, and disables the generic start and end logging in favour of explicit "start" and "end"
 * logs. It also builds a LevelStartInfo from session data.
 */
using GameCommon;

using GameMetricsApi;

using UnityEngine;
using Debug = UnityEngine.Debug;

public class AptitudeGameLevel : GameLevel
{
    protected override IAPI GetApi()
    {
        return SCAPI.aptitudeInstance;
    }

    protected override SessionUploader GetSessionUploader()
    {
        return LevelUtils.AptitudeSessionUploader();
    }

    /// <summary>
    /// Empty so the base level logs nothing on its own; subclasses call LogStartOfAptitudeLevel and
    /// LogEndOfAptitudeLevel at the points they choose.
    /// </summary>
    protected override void LogLevelStart() { }

    protected override void LogLevelEnd() { }

    protected void LogStartOfAptitudeLevel()
    {
        IAPI api = GetApi();
        api.Log("start", levelId);
    }

    /// <summary>
    /// Also logs "gameend" when the session is at its last aptitude level.
    /// </summary>
    protected void LogEndOfAptitudeLevel()
    {
        IAPI api = GetApi();
        api.Log("end", levelId);

        if(SessionInfo.instance.atLastAptitudeLevel)
        {
            api.Log("gameend", levelId);
        }
    }

    /// <summary>
    /// Missing level info falls back to 600 seconds and 10 items. Missing progress means a fresh
    /// start with every item remaining and no start time. Resuming is true exactly when progress
    /// info exists.
    /// </summary>
    protected LevelStartInfo GetLevelStartInfo()
    {
        SessionInfo.LevelInfo levelInfo = SessionInfo.instance.GetLevelInfo(levelId);
        SessionInfo.LevelInProgress progressInfo = SessionInfo.instance.GetLevelProgressInfo(levelId);

        const float defaultTimeLimit = 600f;
        float fullTimeLimit = levelInfo != null ? levelInfo.totalSeconds : defaultTimeLimit;
        float? startTime = progressInfo != null ? progressInfo.startTime : (float?) null;

        int totalItems = levelInfo != null ? levelInfo.totalItems : 10; // It will crash if there are no items
        int itemsRemaining = progressInfo != null ? progressInfo.itemsRemaining : totalItems;

        TimeLimit timer = new TimeLimit(fullTimeLimit, startTime);

        return new LevelStartInfo(timer, totalItems, itemsRemaining, progressInfo != null);
    }

    protected class LevelStartInfo
    {
        public readonly TimeLimit timeLimit;
        public readonly int totalItems;
        public readonly int itemsRemaining;
        public readonly bool resuming;

        public LevelStartInfo(TimeLimit timeLimit, int totalItems, int itemsRemaining, bool resuming)
        {
            this.timeLimit = timeLimit;
            this.totalItems = totalItems;
            this.itemsRemaining = itemsRemaining;
            this.resuming = resuming;
        }
    }
}
