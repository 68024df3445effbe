/*
 * Keeps the state of a single shared session: the ordered level plan, which levels are done, the
 * level in progress and the score details. Progress is always worked out by checking the levels
 * list against completedLevelIds, so the order of levels decides which level comes next.
 * RecordLevelCompleted updates both the set and lastCompletedLevelId, and ShouldShowBreakScreen
 * compares the type of that last level with the type of the next one. Clear resets everything, and
 * the private constructor calls it, so the single instance starts empty.
 */
using System.Collections.Generic;
using System.Linq;
using GameCommon.Aptitude;

public class SessionInfo {
    public static readonly SessionInfo instance = new SessionInfo();

    public class LevelInfo {
        public string id;
        public LevelType type;
        public float totalSeconds;
        public int totalItems;
        public Dictionary<int, NumericalReasoningChart> precursoryItemInfo;
    }

    public class LevelInProgress {
        public string id;
        public float? startTime;
        public int itemsRemaining;
    }

    public class LevelScoreItem {
        public string name;
        public int score;
        public int? quantityHundredths;
    }

    public string supportEmail;
    public string surveyUrl;
    public List<LevelInfo> levels;
    public LevelInProgress levelInProgress;
    public bool hasNoLevels;
    public bool hasStartedGame;

    public int gameScore { get; set; }
    public List<LevelScoreItem> currentLevelScoreItems { get; set; }
    public bool lastSessionUploadSuccessful { get; set; }

    /// <summary>
    /// Ids that are not in levels can be added here, and every count below ignores them; an id
    /// recorded twice is kept once.
    /// </summary>
    private HashSet<string> completedLevelIds = new HashSet<string>();
    private string lastCompletedLevelId;

    private SessionInfo() {
        Clear();
    }

    public bool allLevelsCompleted {
        // True on an empty plan, since All is true when there are no levels.
        get { return levels.All(level => completedLevelIds.Contains(level.id)); }
    }

    public bool atLastAptitudeLevel {
        // True only when exactly one aptitude level is still undone; with none left it is false.
        get { return levels.Count(level => level.type == LevelType.APTITUDE && !completedLevelIds.Contains(level.id)) == 1; }
    }

    public bool hasPersonalityLevels {
        get { return levels.Any(level => level.type == LevelType.PERSONALITY); }
    }

    public bool hasAptitudeLevels {
        get { return levels.Any(level => level.type == LevelType.APTITUDE); }
    }

    public int numCompletedLevels {
        get { return levels.Count(level => completedLevelIds.Contains(level.id)); }
    }

    // A break between the personality and aptitude blocks of the plan
    public bool ShouldShowBreakScreen() {
        // Example: with the plan P1, P2, A1, finishing P2 makes A1 the next level; its type
        // differs from P2's, so the break shows. allLevelsCompleted is checked first, so
        // GetNextLevelId never gives null to GetLevelTypeById here.
        return lastCompletedLevelId != null && !allLevelsCompleted
            && GetLevelTypeById(GetNextLevelId()) != GetLevelTypeById(lastCompletedLevelId);
    }

    public string GetNextLevelId() {
        LevelInfo next = levels.FirstOrDefault(level => !completedLevelIds.Contains(level.id));
        return next != null ? next.id : null;
    }

    public LevelType GetLevelTypeById(string id) {
        return GetLevelInfo(id).type;
    }

    public LevelInfo GetLevelInfo(string id) {
        return levels.FirstOrDefault(level => level.id == id);
    }

    public LevelInProgress GetLevelProgressInfo(string id) {
        // Null unless the stored in-progress level has this exact id.
        return levelInProgress != null && levelInProgress.id == id ? levelInProgress : null;
    }

    public void RecordLevelCompleted(string levelId) {
        completedLevelIds.Add(levelId);
        lastCompletedLevelId = levelId;
    }

    public void Clear() {
        supportEmail = null;
        surveyUrl = null;
        levels = new List<LevelInfo>();
        levelInProgress = null;
        hasNoLevels = false;
        hasStartedGame = false;
        gameScore = 0;
        currentLevelScoreItems = new List<LevelScoreItem>();
        lastSessionUploadSuccessful = false;
        completedLevelIds.Clear();
        lastCompletedLevelId = null;
    }
}
