// Stands in for the game's metrics/datahub server: its players (data/players.json) and what they uploaded (the state folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server;

record Level(string Id, string Type, int? TimeLimit, int? TotalItems);
record Player(string Key, string Pin, string SupportEmail, string SurveyUrl, List<Level> Levels, List<string> Completed);
record Settings(string MinGameVersion, string AppDownloadUrl, List<Player> Players);

// The sessions of one player for one game type, in <state>/<player>/<type>.json:
// { "sessions": [ { "session_key", "created", "uploads": [ the body of upload_session, start-level or items/answers with its events decoded, "received" ] } ],
//   "levels": { "<aptitude level id>": { "started" (start-level), "handed_out": n first items of the bank, "answers": { "<item id>": "answer" } } } }
class PlayerState
{
    readonly string file;
    readonly JsonObject root;

    public PlayerState(string stateDir, string player, string type)
    {
        file = Path.Combine(stateDir, player, type + ".json");
        root = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)).AsObject() : new JsonObject { ["sessions"] = new JsonArray() };
    }

    public JsonArray Sessions => root["sessions"].AsArray();

    public JsonObject Levels => (root["levels"] ??= new JsonObject()).AsObject();

    public IEnumerable<JsonNode> Events => Sessions.SelectMany(s => s["uploads"].AsArray()).SelectMany(u => u["session_events"].AsArray());

    public JsonObject FindSession(string key) => Sessions.FirstOrDefault(s => (string)s["session_key"] == key)?.AsObject();

    public JsonObject NewSession()
    {
        var session = new JsonObject { ["session_key"] = Guid.NewGuid().ToString("N"), ["created"] = DateTime.UtcNow.ToString("o"), ["uploads"] = new JsonArray() };
        Sessions.Add(session);
        Save();
        return session;
    }

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
    }
}
