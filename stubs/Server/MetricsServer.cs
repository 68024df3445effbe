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
        CODE_ERROR_MISSING_SESSION_ID = 1018, CODE_ERROR_INVALID_VERSION = 1021;

    static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
    static readonly Dictionary<string, string> GameTypes = new() { ["/metrics/v1/"] = "personality", ["/metrics/v2/ability/"] = "aptitude" };

    record Reply(int Status, int Code, string Player, JsonObject Body = null);

    readonly Settings settings;
    readonly string stateDir;
    readonly TextWriter log;
    readonly Dictionary<string, Func<string, HttpListenerRequest, Reply>> routes;
    HttpListener listener;

    public MetricsServer(string dataDir, string stateDir, TextWriter log = null)
    {
        settings = JsonSerializer.Deserialize<Settings>(File.ReadAllText(Path.Combine(dataDir, "players.json")), Json);
        this.stateDir = stateDir;
        this.log = log ?? Console.Out;
        routes = new() { ["GET session/validate"] = Validate, ["POST upload_session"] = Upload };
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
        Reply reply;
        try {
            reply = prefix != null && routes.TryGetValue(request.HttpMethod + " " + path[prefix.Length..].TrimEnd('/'), out var route)
                ? route(GameTypes[prefix], request) : new Reply(404, CODE_ERROR_DOES_NOT_EXIST, null);
        } catch (Exception e) {
            Console.Error.WriteLine(e.Message);
            reply = new Reply(400, CODE_ERROR_INVALID_ARGS, null);
        }
        log.WriteLine($"{request.HttpMethod} {request.Url.AbsolutePath} {reply.Player ?? "-"} {reply.Code}");
        JsonObject body = reply.Body ?? new JsonObject();
        body["code"] = reply.Code;
        byte[] bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
        HttpListenerResponse response = context.Response;
        response.StatusCode = reply.Status;
        response.ContentType = "application/json";
        response.Headers["X-AS-Api-Code"] = reply.Code.ToString();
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

        // Progress from the uploaded events: "end" completes a level, "start" without "end" leaves it in progress.
        var state = new PlayerState(stateDir, key, type);
        var completed = new HashSet<string>(player.Completed ?? new List<string>());
        var started = new Dictionary<string, DateTimeOffset>();
        foreach (JsonNode e in state.Events) {
            string level = (string)e["level"];
            switch ((string)e["event"]) {
                case "start": started[level] = DateTimeOffset.Parse((string)e["created"]); break;
                case "end": completed.Add(level); break;
            }
        }
        // A session key sent by the game is that of a saved login: its session is resumed.
        JsonObject resumed = state.FindSession(query["session_key"]);
        int code = plan.All(l => completed.Contains(l.Id)) ? CODE_OK_GAME_COMPLETE
            : resumed != null || state.Events.Any() || plan.Any(l => completed.Contains(l.Id)) ? CODE_OK_GAME_IN_PROGRESS : CODE_OK_GAME_NOT_STARTED;
        JsonObject session = resumed
            ?? (code == CODE_OK_GAME_NOT_STARTED ? null : state.Sessions.LastOrDefault()?.AsObject()) ?? state.NewSession();

        var body = new JsonObject {
            ["session_key"] = (string)session["session_key"],
            ["server_time"] = DateTime.UtcNow.ToString("o"),
            ["levels"] = new JsonArray(plan.Select(l => Position(JsonSerializer.SerializeToNode(l, Json), player.Levels.IndexOf(l))).ToArray()),
            ["completed"] = new JsonArray(plan.Where(l => completed.Contains(l.Id)).Select(l => JsonValue.Create(l.Id)).ToArray()),
        };
        if (player.SupportEmail != null) {
            body["support_email"] = player.SupportEmail;
        }
        if (player.SurveyUrl != null) {
            body["survey_url"] = player.SurveyUrl;
        }
        Level current = plan.FirstOrDefault(l => started.ContainsKey(l.Id) && !completed.Contains(l.Id));
        if (current != null) {
            body["in_progress"] = new JsonObject {
                ["id"] = current.Id,
                ["seconds_used"] = Math.Round((DateTimeOffset.UtcNow - started[current.Id]).TotalSeconds, 1),
                ["items_remaining"] = current.TotalItems ?? 0,
            };
        }
        return new Reply(200, code, key, body);
    }

    static JsonNode Position(JsonNode level, int position)
    {
        level["position"] = position;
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
        using (var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String((string)upload["session_events"]["data"])), CompressionMode.Decompress))
        using (var reader = new StreamReader(gzip, Encoding.UTF8)) {
            upload["session_events"] = JsonNode.Parse(reader.ReadToEnd());
        }
        log.WriteLine($"{key} uploads: " + string.Join(" ", upload["session_events"].AsArray()
            .Select(e => (string)e["event"] + (e["value"] == null ? "" : "=" + e["value"]))));
        upload["received"] = DateTime.UtcNow.ToString("o");
        session["uploads"].AsArray().Add(upload);
        state.Save();
        return new Reply(200, CODE_OK_DATA_QUEUED, key);
    }
}
