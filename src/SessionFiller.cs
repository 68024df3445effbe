/*
 * Fills the shared SessionInfo from the personality and aptitude validation replies. A reply is
 * read only when its API code is not the "player not created" one. Levels the game knows are added
 * together with their server positions, and the merged list is then sorted by those positions. It
 * also records completed levels, the level in progress and contact details, and sets two flags:
 * whether levels were listed but none was known, and whether either session had already started.
 */
using System.Collections.Generic;
using GameCommon;
using GameCommon.Aptitude;
using GameMetricsApi;
using LitJson;
using UnityEngine;

// Reads the /session/validate replies: "levels" [{ "id", "position" in the whole plan, aptitude: "time_limit" s, "total_items",
// and for a level with chart images to download first, "charts" [{ "stem_id", "image_url" }] }],
// "completed" [ids], "in_progress" { "id", "seconds_used", "items_remaining" } (absent when none), "support_email", "survey_url".
public static class SessionFiller {
    /// <summary>
    /// API result codes: 1011 makes a reply be skipped, and 1015 and 1016 mark the game as already
    /// started.
    /// </summary>
    private const int API_CODE_PLAYER_NOT_CREATED = 1011;
    private const int API_CODE_SESSION_RESUMED = 1015;
    private const int API_CODE_PLAYER_ALREADY_CREATED = 1016;

    public static void FillSessionInfo(INetworkResponse responsePrs, INetworkResponse responseApt, int apiCodePrs, int apiCodeApt, string playerKey, string sessionKeyPrs, string sessionKeyApt) {
        SessionInfo info = SessionInfo.instance;
        var positions = new Dictionary<string, int>();
        int numListed = 0;
        // With this code the reply is skipped, so it adds no levels and nothing to numListed.
        if (apiCodePrs != API_CODE_PLAYER_NOT_CREATED) {
            numListed += Fill(info, responsePrs.serverResponse, LevelType.PERSONALITY, GlobalConsts.PERSONALITY_LEVEL_ID_TO_SCENE, positions);
        }
        if (apiCodeApt != API_CODE_PLAYER_NOT_CREATED) {
            numListed += Fill(info, responseApt.serverResponse, LevelType.APTITUDE, GlobalConsts.APTITUDE_LEVEL_ID_TO_SCENE, positions);
        }
        // positions has an entry for every added level, so the comparison finds both keys;
        // personality and aptitude levels interleave by position, e.g. positions 2, 1, 3 sort to
        // 1, 2, 3.
        info.levels.Sort((a, b) => positions[a.id].CompareTo(positions[b.id]));
        // numListed counts every listed level, unknown ids included, so this is true only when
        // levels were listed but none has a scene, e.g. 3 listed and 0 added.
        info.hasNoLevels = numListed > 0 && info.levels.Count == 0;
        // Either reply alone is enough to mark the game as started.
        info.hasStartedGame = apiCodePrs == API_CODE_SESSION_RESUMED || apiCodePrs == API_CODE_PLAYER_ALREADY_CREATED
            || apiCodeApt == API_CODE_SESSION_RESUMED || apiCodeApt == API_CODE_PLAYER_ALREADY_CREATED;
    }

    private static int Fill(SessionInfo info, JsonData response, LevelType type, IDictionary<string, string> levelIdToScene, Dictionary<string, int> positions) {
        // The aptitude reply is read second, so its support email and survey URL win when both
        // replies carry them.
        if (response.Keys.Contains("support_email")) {
            info.supportEmail = JsonUtils.ExpectStringProperty(response, "support_email");
        }
        if (response.Keys.Contains("survey_url")) {
            info.surveyUrl = JsonUtils.ExpectStringProperty(response, "survey_url");
        }

        // This full count, unknown ids included, is what the method returns for numListed.
        int numLevels = JsonUtils.ExpectListProperty(response, "levels").Count;
        for (int i = 0; i < numLevels; i++) {
            JsonData level = response["levels"][i];
            string id = JsonUtils.ExpectStringProperty(level, "id");
            // An id with no scene in the given map is skipped and gets no position.
            if (!levelIdToScene.ContainsKey(id)) {
                continue;
            }
            var levelInfo = new SessionInfo.LevelInfo { id = id, type = type };
            // Only aptitude levels carry a time limit, an item count and charts.
            if (type == LevelType.APTITUDE) {
                levelInfo.totalSeconds = JsonUtils.ExpectFloatProperty(level, "time_limit");
                levelInfo.totalItems = JsonUtils.ExpectIntProperty(level, "total_items");
                if (level.Keys.Contains("charts")) {
                    levelInfo.precursoryItemInfo = new Dictionary<int, NumericalReasoningChart>();
                    foreach (JsonData chart in JsonUtils.ExpectListProperty(level, "charts")) {
                        int stemId = JsonUtils.ExpectIntProperty(chart, "stem_id");
                        // Charts are keyed by stem id, so a repeated stem id keeps the last URL.
                        levelInfo.precursoryItemInfo[stemId] = new NumericalReasoningChart { stemId = stemId, imageUrl = JsonUtils.ExpectStringProperty(chart, "image_url") };
                    }
                }
            }
            positions[id] = JsonUtils.ExpectIntProperty(level, "position");
            info.levels.Add(levelInfo);
        }

        int numCompleted = JsonUtils.ExpectListProperty(response, "completed").Count;
        for (int i = 0; i < numCompleted; i++) {
            // Completed ids go to SessionInfo as listed, without the scene check that levels get.
            info.RecordLevelCompleted(JsonUtils.ExpectString(response["completed"][i]));
        }

        if (response.Keys.Contains("in_progress")) {
            JsonData inProgress = response["in_progress"];
            // A later reply with in_progress replaces the earlier one's, so the aptitude level
            // wins when both replies have one.
            info.levelInProgress = new SessionInfo.LevelInProgress {
                id = JsonUtils.ExpectStringProperty(inProgress, "id"),
                // TimeLimit counts on Time.time: the level's clock started this many seconds ago
                startTime = Time.time - JsonUtils.ExpectFloatProperty(inProgress, "seconds_used"),
                itemsRemaining = JsonUtils.ExpectIntProperty(inProgress, "items_remaining")
            };
        }
        return numLevels;
    }
}
