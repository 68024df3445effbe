// Stands in for the game's metrics/datahub server: answers the routes that src/GameMetricsApi/API.cs calls, on loopback.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading;

namespace Server;

public class MetricsServer
{
    // API codes, as named in src/GameMetricsApi/API.cs
    const int CODE_ERROR_INVALID_ARGS = 1001, CODE_ERROR_DOES_NOT_EXIST = 1002, CODE_ERROR_PLAYER_DOES_NOT_EXIST = 1011,
        CODE_OK_DATA_QUEUED = 1013, CODE_OK_GAME_NOT_STARTED = 1014, CODE_OK_GAME_IN_PROGRESS = 1015, CODE_OK_GAME_COMPLETE = 1016,
        CODE_ERROR_MISSING_SESSION_ID = 1018, CODE_ERROR_INVALID_VERSION = 1021, CODE_ERROR_ALL_ITEMS_COMPLETED = 1026,
        CODE_OK_ITEMS_ENCLOSED = 1030, CODE_OK_NO_MORE_ITEMS = 1031, CODE_ERROR_TIME_ELAPSED = 1032, CODE_ERROR_LEVEL_NOT_STARTED = 1036,
        CODE_ERROR_UNEXPECTED_ANSWER = 1037, CODE_ERROR_LEVEL_ALREADY_STARTED = 1039, CODE_ERROR_ITEM_ALREADY_ANSWERED = 1040,
        CODE_ERROR_DUPLICATE_REQUEST = 1041;
    // Items are handed out this many at a time; answers sent this long after the time limit still count (they were in flight).
    const int BATCH = 3, GRACE_SECONDS = 5;

    static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
    static readonly Dictionary<string, string> GameTypes = new() { ["/metrics/v1/"] = "personality", ["/metrics/v2/ability/"] = "aptitude" };

    record Reply(int Status, int Code, string Player, JsonObject Body = null, string Note = null);

    readonly Settings settings;
    readonly string dataDir, stateDir;
    readonly TextWriter log;
    readonly Dictionary<string, Func<string, HttpListenerRequest, Reply>> routes;
    readonly Dictionary<string, JsonArray> banks; // level id -> data/items/<level id>.json: [ { "item_id", "item" } ]
    readonly HashSet<string> requestIds = new(); // "<session key> <X-AS-Request-ID>" of the item requests received
    HttpListener listener;

    public MetricsServer(string dataDir, string stateDir, TextWriter log = null)
    {
        settings = JsonSerializer.Deserialize<Settings>(File.ReadAllText(Path.Combine(dataDir, "players.json")), Json);
        this.dataDir = dataDir;
        this.stateDir = stateDir;
        this.log = log ?? Console.Out;
        banks = Directory.GetFiles(Path.Combine(dataDir, "items"), "*.json")
            .ToDictionary(Path.GetFileNameWithoutExtension, f => JsonNode.Parse(File.ReadAllText(f)).AsArray());
        routes = new() {
            ["GET session/validate"] = Validate, ["POST upload_session"] = Upload,
            ["POST session/start-level"] = (type, request) => ItemRequest(type, request, StartLevel),
            ["GET session/items"] = (type, request) => ItemRequest(type, request, Items),
            ["POST session/items/answers"] = (type, request) => ItemRequest(type, request, Items),
        };
    }

    public void Start(int port)
    {
        listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/metrics/");
        listener.Prefixes.Add($"http://localhost:{port}/metrics/");
        listener.Start();
        HttpListener current = listener;
        new Thread(() => Serve(current)) { IsBackground = true }.Start();
    }

    public void Stop() => listener.Close();

    void Serve(HttpListener current)
    {
        while (current.IsListening) {
            HttpListenerContext context;
            try {
                context = current.GetContext();
            } catch (Exception) {
                return; // stopped
            }
            Handle(context);
        }
    }

    void Handle(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        string path = request.Url.AbsolutePath.TrimEnd('/') + "/";
        string prefix = GameTypes.Keys.FirstOrDefault(path.StartsWith);
        string chart = Path.Combine(dataDir, request.Url.AbsolutePath["/metrics/".Length..]);
        if (path.StartsWith("/metrics/charts/") && File.Exists(chart)) {
            Send(context, 200, "image/png", File.ReadAllBytes(chart));
            log.WriteLine($"{request.HttpMethod} {request.Url.AbsolutePath} - 200");
            return;
        }
        Reply reply;
        try {
            reply = prefix != null && routes.TryGetValue(request.HttpMethod + " " + path[prefix.Length..].TrimEnd('/'), out var route)
                ? route(GameTypes[prefix], request) : new Reply(404, CODE_ERROR_DOES_NOT_EXIST, null);
        } catch (Exception e) {
            Console.Error.WriteLine(e.Message);
            reply = new Reply(400, CODE_ERROR_INVALID_ARGS, null);
        }
        log.WriteLine($"{request.HttpMethod} {request.Url.AbsolutePath} {reply.Player ?? "-"} {reply.Code}{reply.Note}");
        JsonObject body = reply.Body ?? new JsonObject();
        body["code"] = reply.Code;
        context.Response.Headers["X-AS-Api-Code"] = reply.Code.ToString();
        Send(context, reply.Status, "application/json", Encoding.UTF8.GetBytes(body.ToJsonString()));
    }

    static void Send(HttpListenerContext context, int status, string contentType, byte[] bytes)
    {
        HttpListenerResponse response = context.Response;
        response.StatusCode = status;
        response.ContentType = contentType;
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes);
        response.Close();
    }

    Player FindPlayer(string key) => settings.Players.FirstOrDefault(p => p.Key == key);

    // GET session/validate/?player_key=&pin=&session_key=&game_id=&game_version=&session_meta=
    Reply Validate(string type, HttpListenerRequest request)
    {
        var query = request.QueryString;
        string key = query["player_key"];
        if (Version.Parse(query["game_version"]) < Version.Parse(settings.MinGameVersion)) {
            return new Reply(400, CODE_ERROR_INVALID_VERSION, key, new JsonObject { ["app_download_url"] = settings.AppDownloadUrl });
        }
        Player player = FindPlayer(key);
        if (player == null) {
            return new Reply(404, CODE_ERROR_PLAYER_DOES_NOT_EXIST, key);
        }
        if (!string.IsNullOrEmpty(player.Pin) && player.Pin != query["pin"]) {
            return new Reply(400, CODE_ERROR_INVALID_ARGS, key);
        }
        List<Level> plan = player.Levels.Where(l => l.Type == type).ToList();
        if (plan.Count == 0) {
            return new Reply(404, CODE_ERROR_PLAYER_DOES_NOT_EXIST, key); // not a player of this game type
        }

        var state = new PlayerState(stateDir, key, type);
        HashSet<string> completed = Completed(player, state);
        // A session key sent by the game is that of a saved login: its session is resumed.
        JsonObject resumed = state.FindSession(query["session_key"]);
        // The game is complete once its "gameend" came (all levels done is not enough: the game summary is still to come).
        int code = state.Events.Any(e => (string)e["event"] == "gameend") || plan.All(l => player.Completed?.Contains(l.Id) == true) ? CODE_OK_GAME_COMPLETE
            : resumed != null || state.Events.Any() || state.Levels.Count > 0 || plan.Any(l => completed.Contains(l.Id)) ? CODE_OK_GAME_IN_PROGRESS : CODE_OK_GAME_NOT_STARTED;
        JsonObject session = resumed
            ?? (code == CODE_OK_GAME_NOT_STARTED ? null : state.Sessions.LastOrDefault()?.AsObject()) ?? state.NewSession();

        var body = new JsonObject {
            ["session_key"] = (string)session["session_key"],
            ["server_time"] = DateTime.UtcNow.ToString("o"),
            ["levels"] = new JsonArray(plan.Select(l => Charts(Position(JsonSerializer.SerializeToNode(l, Json), player.Levels.IndexOf(l)))).ToArray()),
            ["completed"] = new JsonArray(plan.Where(l => completed.Contains(l.Id)).Select(l => JsonValue.Create(l.Id)).ToArray()),
        };
        if (player.SupportEmail != null) {
            body["support_email"] = player.SupportEmail;
        }
        if (player.SurveyUrl != null) {
            body["survey_url"] = player.SurveyUrl;
        }
        // An aptitude level started (start-level) and not completed is in progress.
        Level current = plan.FirstOrDefault(l => state.Levels[l.Id] != null && !completed.Contains(l.Id));
        if (current != null) {
            JsonObject progress = state.Levels[current.Id].AsObject();
            body["in_progress"] = new JsonObject {
                ["id"] = current.Id,
                ["seconds_used"] = Math.Round(Seconds(progress), 1),
                ["items_remaining"] = current.TotalItems - progress["answers"].AsObject().Count,
            };
        }
        return new Reply(200, code, key, body);
    }

    static JsonNode Position(JsonNode level, int position)
    {
        level["position"] = position;
        return level;
    }

    // The chart images of a level's items, data/charts/<level id>/<stem id>.png, which the game downloads before the level.
    JsonNode Charts(JsonNode level)
    {
        string dir = Path.Combine(dataDir, "charts", (string)level["id"]);
        if (Directory.Exists(dir)) {
            level["charts"] = new JsonArray(Directory.GetFiles(dir, "*.png").Order().Select(f => new JsonObject {
                ["stem_id"] = int.Parse(Path.GetFileNameWithoutExtension(f)), ["image_url"] = $"/charts/{level["id"]}/{Path.GetFileName(f)}" }).ToArray());
        }
        return level;
    }

    // POST upload_session/ with SessionData.ToJson(): session_events { compression_method 1, data: base64 of gzipped JSON events }
    Reply Upload(string type, HttpListenerRequest request)
    {
        JsonObject upload = JsonNode.Parse(request.InputStream).AsObject();
        string key = (string)upload["player_key"];
        if (FindPlayer(key) == null) {
            return new Reply(404, CODE_ERROR_PLAYER_DOES_NOT_EXIST, key);
        }
        var state = new PlayerState(stateDir, key, type);
        JsonObject session = state.FindSession((string)upload["session_key"]);
        if (session == null) {
            return new Reply(404, CODE_ERROR_MISSING_SESSION_ID, key);
        }
        session["uploads"].AsArray().Add(Received(upload));
        state.Save();
        return new Reply(200, CODE_OK_DATA_QUEUED, key);
    }

    // The upload with its events decoded (base64 of gzipped JSON) and the time it came.
    JsonObject Received(JsonObject upload)
    {
        using (var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String((string)upload["session_events"]["data"])), CompressionMode.Decompress))
        using (var reader = new StreamReader(gzip, Encoding.UTF8)) {
            upload["session_events"] = JsonNode.Parse(reader.ReadToEnd());
        }
        log.WriteLine($"{upload["player_key"]} uploads: " + string.Join(" ", upload["session_events"].AsArray()
            .Select(e => (string)e["event"] + (e["value"] == null ? "" : "=" + e["value"]))));
        upload["received"] = DateTime.UtcNow.ToString("o");
        return upload;
    }

    // Levels done: completed in players.json, ended by an "end" event, or (aptitude) with all items answered or the time up.
    HashSet<string> Completed(Player player, PlayerState state)
    {
        var completed = new HashSet<string>(player.Completed ?? new List<string>());
        completed.UnionWith(state.Events.Where(e => (string)e["event"] == "end").Select(e => (string)e["level"]));
        completed.UnionWith(player.Levels.Where(l => state.Levels[l.Id] is JsonObject p && (Done(l, p) || TimeUp(l, p))).Select(l => l.Id));
        return completed;
    }

    // A level's progress (PlayerState.Levels): the items are handed out in the bank's order, at most its total_items.
    static double Seconds(JsonObject progress) => (DateTimeOffset.UtcNow - DateTimeOffset.Parse((string)progress["started"])).TotalSeconds;

    int ItemCount(Level level) => Math.Min(level.TotalItems ?? int.MaxValue, banks[level.Id].Count);

    bool Done(Level level, JsonObject progress) => progress["answers"].AsObject().Count >= ItemCount(level);

    bool TimeUp(Level level, JsonObject progress) => !Done(level, progress) && Seconds(progress) > level.TimeLimit + GRACE_SECONDS;

    // An item request (POST body, or GET query) of a level of the player's plan in a session of theirs; a request id seen before
    // is refused, the events sent are kept with the session as an upload; then it is handled on the player's state, saved.
    Reply ItemRequest(string type, HttpListenerRequest request, Func<Player, Level, PlayerState, JsonObject, Reply> handle)
    {
        var query = request.QueryString;
        JsonObject args = request.HttpMethod == "POST" ? JsonNode.Parse(request.InputStream).AsObject()
            : new JsonObject(query.AllKeys.Select(k => KeyValuePair.Create(k, (JsonNode)query[k])));
        string key = (string)args["player_key"];
        Player player = FindPlayer(key);
        if (player == null) {
            return new Reply(404, CODE_ERROR_PLAYER_DOES_NOT_EXIST, key);
        }
        Level level = player.Levels.FirstOrDefault(l => l.Id == (string)args["level_id"] && l.Type == type);
        if (level == null) {
            return new Reply(404, CODE_ERROR_DOES_NOT_EXIST, key);
        }
        var state = new PlayerState(stateDir, key, type);
        JsonObject session = state.FindSession((string)args["session_key"]);
        if (session == null) {
            return new Reply(404, CODE_ERROR_MISSING_SESSION_ID, key);
        }
        if (!requestIds.Add(session["session_key"] + " " + request.Headers["X-AS-Request-ID"])) {
            return new Reply(409, CODE_ERROR_DUPLICATE_REQUEST, key);
        }
        if (args["session_events"] != null) {
            session["uploads"].AsArray().Add(Received(args));
        }
        Reply reply = handle(player, level, state, args);
        state.Save();
        return args["answers"] is JsonArray answers
            ? reply with { Note = " answers" + string.Concat(answers.Select(a => $" {a["item_id"]}={a["answer"]}")) } : reply;
    }

    // POST session/start-level/: starts the level's clock and hands out its first items, once.
    Reply StartLevel(Player player, Level level, PlayerState state, JsonObject args)
    {
        JsonObject progress = state.Levels[level.Id]?.AsObject();
        bool completed = Completed(player, state).Contains(level.Id);
        if (progress == null && !completed) {
            state.Levels[level.Id] = progress = new JsonObject { ["started"] = DateTime.UtcNow.ToString("o"), ["handed_out"] = 0, ["answers"] = new JsonObject() };
            return Current(player.Key, level, progress);
        }
        return new Reply(400, progress != null && TimeUp(level, progress) ? CODE_ERROR_TIME_ELAPSED
            : completed ? CODE_ERROR_ALL_ITEMS_COMPLETED : CODE_ERROR_LEVEL_ALREADY_STARTED, player.Key);
    }

    // GET session/items/?player_key=&session_key=&game_id=&level_id=, and POST session/items/answers/ { answers: [ { item_id, answer } ] }
    // (kept): the items handed out and not answered yet.
    Reply Items(Player player, Level level, PlayerState state, JsonObject args)
    {
        JsonObject progress = state.Levels[level.Id]?.AsObject();
        if (progress == null || TimeUp(level, progress)) {
            return new Reply(400, progress == null ? CODE_ERROR_LEVEL_NOT_STARTED : CODE_ERROR_TIME_ELAPSED, player.Key);
        }
        if (args["answers"] is JsonArray sent) {
            var handedOut = banks[level.Id].Take((int)progress["handed_out"]).Select(i => i["item_id"].ToString()).ToList();
            if (sent.Any(a => !handedOut.Contains(a["item_id"].ToString()))) {
                return new Reply(400, CODE_ERROR_UNEXPECTED_ANSWER, player.Key);
            }
            JsonObject answers = progress["answers"].AsObject();
            var repeated = sent.Where(a => answers.ContainsKey(a["item_id"].ToString())).ToList();
            foreach (JsonNode a in sent.Except(repeated)) {
                answers[a["item_id"].ToString()] = (string)a["answer"];
            }
            if (repeated.Count > 0) {
                return new Reply(400, CODE_ERROR_ITEM_ALREADY_ANSWERED, player.Key);
            }
        }
        return Current(player.Key, level, progress);
    }

    // The items handed out and not answered yet; when all are answered, the next batch is handed out; none left: 1031.
    Reply Current(string key, Level level, JsonObject progress)
    {
        JsonObject answers = progress["answers"].AsObject();
        if (answers.Count == (int)progress["handed_out"]) {
            progress["handed_out"] = Math.Min(answers.Count + BATCH, ItemCount(level));
        }
        var items = banks[level.Id].Take((int)progress["handed_out"]).Where(i => !answers.ContainsKey(i["item_id"].ToString()));
        return items.Any() ? new Reply(200, CODE_OK_ITEMS_ENCLOSED, key, new JsonObject { ["items"] = new JsonArray(items.Select(i => i.DeepClone()).ToArray()) })
            : new Reply(200, CODE_OK_NO_MORE_ITEMS, key);
    }
}
