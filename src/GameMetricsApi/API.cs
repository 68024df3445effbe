/*
 * Client for a game metrics server. It keeps session events in memory and sends validation,
 * uploads, level starts, item fetches and answer submissions through an INetwork handler. Each
 * request method builds its URL with CreateUrl, then calls DoAndLogRequest, which logs the
 * exchange as events, adds request-ID and session headers and starts the request. The method then
 * returns a NetworkResponse over the instance's handler. CreateSession sets the keys the item
 * endpoints use and resets the clock, the request-ID register and the event list.
 */
using System;
using UnityEngine;
using System.Text;
using BestHTTP;
using BestHTTP.Cookies;
using BestHTTP.Forms;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using LitJson;
using BestHTTP.Decompression.Zlib;
using System.Diagnostics;
using System.Linq;

namespace GameMetricsApi
{
	/// <summary>
	/// Represents the API object.
	/// </summary>
	public class API : IAPI
	{
		public const string EVENT_GAME_START = "gamestart";
		public const string EVENT_GAME_END = "gameend";
		public const string EVENT_LEVEL_START = "start";
		public const string EVENT_LEVEL_END = "end";
		public const string EVENT_LEVEL_SCORE = "level_score";
		public const string EVENT_GAME_SCORE = "game_score";
		public const string EVENT_SHOW_INSTRUCTION = "show_instruction";
		public const string EVENT_DISMISS_INSTRUCTION = "dismiss_instruction";
		public const string EVENT_SHOW_REPEAT_INSTRUCTIONS = "show_repeat_instructions";
		public const string EVENT_REPEAT_INSTRUCTIONS_NO = "repeat_instructions_no";
		public const string EVENT_REPEAT_INSTRUCTIONS_YES = "repeat_instructions_yes";

		public const int CODE_ERROR_MISSING_ARGS = 1000;
		public const int CODE_ERROR_INVALID_ARGS = 1001;
		public const int CODE_ERROR_DOES_NOT_EXIST = 1002;
		public const int CODE_ERROR_MISSING_PLAYER_KEY = 1010;
		public const int CODE_ERROR_PLAYER_DOES_NOT_EXIST = 1011;
		public const int CODE_OK_BLOCKED_DEVICE = 1012;
		public const int CODE_OK_DATA_QUEUED = 1013;
		public const int CODE_OK_GAME_NOT_STARTED = 1014;
		public const int CODE_OK_GAME_IN_PROGRESS = 1015;
		public const int CODE_OK_GAME_COMPLETE = 1016;
		public const int CODE_ERROR_PLAYER_KEY_EXPIRED = 1017;
		public const int CODE_ERROR_MISSING_SESSION_ID = 1018;
		public const int CODE_ERROR_INVALID_VERSION = 1021;
		public const int CODE_ERROR_ALL_ITEMS_COMPLETED = 1026;
		public const int CODE_OK_ITEMS_ENCLOSED = 1030;
		public const int CODE_OK_NO_MORE_ITEMS = 1031;
		public const int CODE_ERROR_TIME_ELAPSED = 1032;
		public const int CODE_ERROR_DIFFERENT_LEVEL_IN_PROGRESS = 1033;
		public const int CODE_ERROR_ITEM_BANK_DEPLETED = 1034;
		public const int CODE_ERROR_LEVEL_TYPE_INVALID = 1035;
		public const int CODE_ERROR_LEVEL_NOT_STARTED = 1036;
		public const int CODE_ERROR_UNEXPECTED_ANSWER = 1037;
		public const int CODE_ERROR_INVALID_SETUP = 1038;
		public const int CODE_ERROR_LEVEL_ALREADY_STARTED = 1039;
		public const int CODE_ERROR_ITEM_ALREADY_ANSWERED = 1040;
		public const int CODE_ERROR_DUPLICATE_REQUEST = 1041;
		public const int CODE_ERROR_DISPLAY_MESSAGE = 1042;

		public const int COMPRESSION_NONE = 0;
		public const int COMPRESSION_GZIP = 1;


		/// <summary>
		/// GenerateRequestId shifts right by 12 minus each tap, i.e. by 0, 1, 2 and 8. The feedback
		/// bit is therefore the XOR of bits 0, 1, 2 and 8. The first entry equals the register
		/// width, which gives it a shift of zero.
		/// </summary>
		static readonly int[] REQ_ID_LFSR_TAPS = new int[] { REQ_ID_LFSR_BITS, 11, 10, 4 };  // bit numbers, -1 for indexing

		// Base urls
		static API()
		{
			// Each template has a {0} slot at the start of the host, which GetBaseUrl fills with
			// routingPrefix. The keys are the environment names GetBaseUrl accepts; any other
			// environment must be a literal http or https URL.
			BASE_URLS = new Dictionary<string, string> {
				{ "prod", "https://{0}datahub.brimedex.com" },
				{ "staging", "https://{0}staging.brimedex.com" },
				{ "dev", "https://{0}datahub-dev.brimedex.com" },
				{ "local", "http://{0}localhost:8000/metrics" },
				{ "standby", "https://{0}fra1-datadub-blue.brimedex.com" }
			};

			// Path segment placed between the base URL and the endpoint. A GameType missing here
			// makes CreateUrl log an error and throw APIException.
			GAME_TYPE_URLS = new Dictionary<GameType, string> {
				{ GameType.PERSONALITY, "/v1" },
				{ GameType.ABILITY, "/v2/ability" }
			};
		}

		/// <summary>
		/// Logging headers
		/// </summary>
		const string HEADER_SESSION = "X-AS-Session-Key";
		const string HEADER_IDENTIFIER = "X-AS-Request-ID";
		/// <summary>
		/// Rolling request ID values
		/// </summary>
		const int REQ_ID_LFSR_BITS = 12;
		const int REQ_ID_SEC_BITS = 18;

		static Dictionary<string, string> BASE_URLS;
		static Dictionary<GameType, string> GAME_TYPE_URLS;

		private string _gameVersion;
		private INetwork networkHandler;
		/// <summary>
		/// Timestamps are startTime plus this stopwatch's elapsed time, so event times follow the
		/// anchor clock rather than re-reading the system clock.
		/// </summary>
		private Stopwatch stopwatch;
		private DateTime startTime;
		/// <summary>
		/// Current 12-bit shift-register state, nonzero and below 4096, advanced once per generated
		/// request ID.
		/// </summary>
		private short requestIdLfsr;
		private string routingPrefix = string.Empty;

		/// <summary>
		/// Only game identity, environment and network are fixed here. Player key, pin and session
		/// key stay null until CreateSession, and session metadata becomes "{}" when none is given.
		/// An invalid gameVersion throws ArgumentException before other fields are set.
		/// </summary>
		public API(string gameId, string gameVersion, GameType gameType, string environment = "prod", ProxyInfo proxy = null, Dictionary<string, string> sessionMeta = null, INetwork networkHandler = null)
		{
			this.gameVersion = gameVersion;
			this.gameId = gameId;
			this.gameType = gameType;
			this.environment = environment;
			this.proxy = proxy;
			this.networkHandler = networkHandler ?? new BestHTTPNetwork(proxy);
			this.sessionEventCount = 0;
			this.InitialiseStopwatch();
			this.InitialiseRequestIdGenerator();
			this.SetSessionMetaString(sessionMeta);
			this.ClearSessionEvents();
		}

		/// <summary>
		/// Snapshot sent by UploadSession, StartLevel and SubmitItemAnswers when no session data is
		/// passed. Compression is always GZIP here, so its events serialise as base64 gzip data.
		/// </summary>
		public ISessionData currentSessionData
		{
			get
			{
				// Make a deep enough copy so that changes to the returned value don't affect this object's state
				var eventData = new List<ISessionEvent>();
				foreach (var sessionEvent in sessionEvents)
				{
					eventData.Add(new SessionEvent() { eventType = sessionEvent.eventType, level = sessionEvent.level, value = sessionEvent.value, timestamp = sessionEvent.timestamp, id = sessionEvent.id });
				}

				var sessionData = new SessionData() {
					gameId = this.gameId,
					gameVersion = this.gameVersion,
					sessionKey = this.sessionKey,
					sessionCreated = this.sessionCreated,
					sessionEvents = eventData,
					sessionMeta = this.sessionMeta,
					playerKey = this.playerKey,
					pin = this.pin,
					compressionMethod = COMPRESSION_GZIP
				};

				return sessionData;
			}
		}

		/// <summary>
		/// ClearSessionEvents swaps in a new list rather than emptying this one, so a reference
		/// taken earlier keeps the old events.
		/// </summary>
		public List<ISessionEvent> sessionEvents
		{
			get;
			private set;
		}

		public string gameId
		{
			get;
			private set;
		}

		public string gameVersion
		{
			get
			{
				return _gameVersion;
			}
			private set
			{
				_gameVersion = this.NormaliseGameVersion(value);
			}
		}

		public string sessionMeta
		{
			get;
			private set;
		}

		public string playerKey
		{
			get;
			private set;
		}

		public string pin
		{
			get;
			private set;
		}

		public string sessionKey
		{
			get;
			private set;
		}

		public bool gameStarted
		{
			get;
			private set;
		}

		public string sessionCreated
		{
			get;
			private set;
		}

		public GameType gameType
		{
			get;
			private set;
		}

		public string environment
		{
			get;
			private set;
		}

		public ProxyInfo proxy
		{
			get;
			private set;
		}

		/// <summary>
		/// Next event id. Only the constructor zeroes it, so ids keep increasing across
		/// CreateSession and ClearSessionEvents calls.
		/// </summary>
		public int sessionEventCount
		{
			get;
			private set;
		}

		/// <summary>
		/// Sends a GET with the given keys in the query string instead of the stored ones.
		/// </summary>
		public INetworkResponse ValidateSession(string playerKey, string sessionKey = "", string pin = "", int[] requestId = null)
		{
			// DoAndLogRequest copies caller headers over its defaults, so this replaces the stored
			// sessionKey in the session header, even with an empty string.
			Dictionary<string, string> headers = new Dictionary<string, string> { { API.HEADER_SESSION, sessionKey } };
			string url = this.CreateUrl(null, gameType, "/session/validate");
			string args = string.Format("player_key={0}&pin={1}&session_key={2}&game_id={3}&game_version={4}&session_meta={5}",
									   BestHTTPNetwork.EscapeURL(playerKey), BestHTTPNetwork.EscapeURL(pin), BestHTTPNetwork.EscapeURL(sessionKey),
									   BestHTTPNetwork.EscapeURL(this.gameId), BestHTTPNetwork.EscapeURL(this.gameVersion),
									   BestHTTPNetwork.EscapeURL(this.sessionMeta));
			url = string.Format("{0}?{1}", url, args);
			this.DoAndLogRequest(url, null, headers, requestId, true);
			return new NetworkResponse(networkHandler);
		}

		public INetworkResponse UploadSession(ISessionData sessionData = null, int[] requestId = null)
		{
			Dictionary<string, string> headers = new Dictionary<string, string> { { "content-type", "application/json" } };
			string url = this.CreateUrl(null, this.gameType, "/upload_session");
			ISessionData session = sessionData ?? this.currentSessionData;
			// The body is serialised before DoAndLogRequest logs this request, so the
			// communication events it adds only go out with a later payload. StartLevel and
			// SubmitItemAnswers behave the same way.
			this.DoAndLogRequest(url, Encoding.UTF8.GetBytes(session.ToJson()), headers, requestId, true);
			return new NetworkResponse(networkHandler);
		}

		public INetworkResponse StartLevel(string level, ISessionData sessionData = null, int[] requestId = null)
		{
			Dictionary<string, string> headers = new Dictionary<string, string> { { "content-type", "application/json" } };
			string url = this.CreateUrl(null, this.gameType, "/session/start-level");
			string jsonString = this.MakeItemPostJson(level, sessionData ?? this.currentSessionData);
			this.DoAndLogRequest(url, Encoding.UTF8.GetBytes(jsonString), headers, requestId, true);
			return new NetworkResponse(networkHandler);
		}

		/// <summary>
		/// Uses the stored playerKey and sessionKey set by CreateSession, and passes no extra
		/// headers, so only the default headers apply.
		/// </summary>
		public INetworkResponse FetchCurrentItems(string level, int[] requestId = null)
		{
			string url = this.CreateUrl(null, gameType, "/session/items");
			string args = string.Format("player_key={0}&session_key={1}&game_id={2}&level_id={3}",
									   BestHTTPNetwork.EscapeURL(playerKey), BestHTTPNetwork.EscapeURL(sessionKey),
									   BestHTTPNetwork.EscapeURL(gameId), BestHTTPNetwork.EscapeURL(level));
			url = string.Format("{0}?{1}", url, args);
			this.DoAndLogRequest(url, null, null, requestId, true);
			return new NetworkResponse(networkHandler);
		}

		public INetworkResponse SubmitItemAnswers(string level, IDictionary<int, string> answers, ISessionData sessionData = null, int[] requestId = null)
		{
			Dictionary<string, string> headers = new Dictionary<string, string> { { "content-type", "application/json" } };
			string url = this.CreateUrl(null, this.gameType, "/session/items/answers");
			string jsonString = this.MakeItemPostJson(level, answers, sessionData ?? this.currentSessionData);
			this.DoAndLogRequest(url, Encoding.UTF8.GetBytes(jsonString), headers, requestId, true);
			return new NetworkResponse(networkHandler);
		}

		/// <summary>
		/// Absolute http or https URLs are used unchanged. A relative path is appended straight
		/// after the environment base URL, without the game-type path, and its trailing slash is
		/// dropped: "/img/a.png/" becomes base plus "/img/a.png". Caching is off unless requested.
		/// </summary>
		public INetworkResponse DownloadFromURL(string inputUrl, bool useCache = false)
		{
			Dictionary<string, string> headers = new Dictionary<string, string> { { "accept", "image/*" } };
			bool isAbsolute = Regex.IsMatch(inputUrl, @"^https?://", RegexOptions.IgnoreCase);
			string url = inputUrl;
			if (!isAbsolute)
			{
				url = string.Format("{0}{1}", this.GetBaseUrl(this.environment).TrimEnd('/'), inputUrl.TrimEnd('/'));
			}
			this.DoAndLogRequest(url, null, headers, null, useCache);
			return new NetworkResponse(networkHandler);
		}

		/// <summary>
		/// Each event takes the counter as its id before the counter is incremented, so ids run 0,
		/// 1, 2 and so on. The timestamp defaults to GenerateTimestamp.
		/// </summary>
		public void Log(string eventType, string level = null, int? value = null, string timestamp = null)
		{
			SessionEvent sessionEvent = new SessionEvent
			{
				eventType = eventType,
				level = level,
				value = value,
				id = this.sessionEventCount,
				timestamp = timestamp ?? this.GenerateTimestamp()
			};
			this.sessionEvents.Add(sessionEvent);
			this.sessionEventCount += 1;
		}

		public void ClearSessionEvents()
		{
			this.sessionEvents = new List<ISessionEvent>();
		}

		/// <summary>
		/// A null sessionKey becomes a fresh GUID as 32 hex digits, while an empty string is kept.
		/// The clock is re-anchored at serverStartTime when given, the register is reseeded and
		/// events are cleared. sessionMeta is replaced, not merged, and only when a dictionary is
		/// passed.
		/// </summary>
		public void CreateSession(string playerKey, string sessionKey = null, string pin = "", Dictionary<string, string> sessionMeta = null, DateTime? serverStartTime = null)
		{
			this.playerKey = playerKey;
			this.pin = pin;
			this.sessionKey = sessionKey ?? System.Guid.NewGuid().ToString("N");
			this.InitialiseStopwatch(serverStartTime);
			this.InitialiseRequestIdGenerator();
			if (sessionMeta != null)
			{
				this.SetSessionMetaString(sessionMeta);
			}
			this.ClearSessionEvents();
			this.sessionCreated = this.GenerateTimestamp();
			this.gameStarted = true;
		}

		/// <summary>
		/// ISO 8601 round-trip text. Because startTime is UTC, the strings end in "Z".
		/// </summary>
		public string GenerateTimestamp()
		{
			double timer = stopwatch.Elapsed.TotalMilliseconds;
			return this.startTime.AddMilliseconds(timer).ToString("o");
		}

		/// <summary>
		/// Advances the register and places it under Unix seconds modulo 2^18. Example: register 1
		/// has bit 0 set and bits 1, 2 and 8 clear, so the feedback bit is 1 and the register
		/// becomes 2048. With a seconds value of 5 the ID is 5 &lt;&lt; 12 | 2048 = 22528.
		/// </summary>
		public int GenerateRequestId()
		{
			int time = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds % (1 << REQ_ID_SEC_BITS);
			int lsb = (this.requestIdLfsr >> REQ_ID_LFSR_BITS - API.REQ_ID_LFSR_TAPS[0] ^
				 this.requestIdLfsr >> REQ_ID_LFSR_BITS - API.REQ_ID_LFSR_TAPS[1] ^
				 this.requestIdLfsr >> REQ_ID_LFSR_BITS - API.REQ_ID_LFSR_TAPS[2] ^
				 this.requestIdLfsr >> REQ_ID_LFSR_BITS - API.REQ_ID_LFSR_TAPS[3]) & 1;  /* taps */
			// Shifting right and inserting the feedback at bit 11 keeps the value within 12 bits,
			// so the cast to short never turns negative.
			this.requestIdLfsr = (short)((this.requestIdLfsr >> 1) | (lsb << (REQ_ID_LFSR_BITS - 1)));
			return (time << REQ_ID_LFSR_BITS) | this.requestIdLfsr;
		}

		/// <summary>
		/// Parses the stored JSON back into a dictionary, overwrites or adds each given key, then
		/// reserialises. Keys not given are kept.
		/// </summary>
		public void AddSessionMeta(Dictionary<string, string> metadata)
		{
			var meta = JsonMapper.ToObject<Dictionary<string, string>>(this.sessionMeta);
			foreach (var item in metadata)
			{
				meta[item.Key] = item.Value;
			}
			this.SetSessionMetaString(meta);
		}

		public override string ToString()
		{
			string playerKeyOrDefault = this.playerKey == null ? "<UNSET>" : this.playerKey;
			string pinOrDefault = this.pin == null ? "<UNSET>" : this.pin;
			string sessionKeyOrDefault = this.sessionKey == null ? "<UNSET>" : this.sessionKey;
			return string.Format("Agent [game_id={0}, player_key={1}, session_key={2}]", this.gameId, playerKeyOrDefault, sessionKeyOrDefault);
		}

		private string MakeItemPostJson(string levelId, ISessionData sessionData)
		{
			return this.MakeItemPostJson(levelId, null, sessionData);
		}

		/// <summary>
		/// Writes the stored keys and level_id, then an optional answers array, then session_events
		/// as the nested object from WriteEventsJson. Example: answers {3: "B"} adds
		/// "answers":[{"item_id":3,"answer":"B"}], in the dictionary's enumeration order.
		/// </summary>
		private string MakeItemPostJson(string levelId, IDictionary<int, string> answers, ISessionData sessionData)
		{
			StringBuilder stringBuilder = new StringBuilder();
			JsonWriter writer = new JsonWriter(stringBuilder);
			writer.WriteObjectStart();
			writer.WritePropertyName("player_key");
			writer.Write(this.playerKey);
			writer.WritePropertyName("pin");
			writer.Write(this.pin);
			writer.WritePropertyName("session_key");
			writer.Write(this.sessionKey);
			writer.WritePropertyName("game_id");
			writer.Write(this.gameId);
			writer.WritePropertyName("level_id");
			writer.Write(levelId);

			// Answers are optional
			if (answers != null)
			{
				writer.WritePropertyName("answers");
				writer.WriteArrayStart();
				foreach (KeyValuePair<int, string> item in answers)
				{
					writer.WriteObjectStart();
					writer.WritePropertyName("item_id");
					writer.Write(item.Key);
					writer.WritePropertyName("answer");
					writer.Write(item.Value);
					writer.WriteObjectEnd();
				}
				writer.WriteArrayEnd();
			}


			if (sessionData != null)
			{
				writer.WritePropertyName("session_events");
				sessionData.WriteEventsJson(writer);
			}
			writer.WriteObjectEnd();
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Null arguments fall back to the instance's values. Each part loses trailing slashes and
		/// one slash is appended, so ABILITY with "/session/items" gives base +
		/// "/v2/ability/session/items/".
		/// </summary>
		private string CreateUrl(string environment = null, System.Nullable<GameType> gameType = null, string extraPath = "")
		{
			environment = environment ?? this.environment;
			gameType = gameType ?? this.gameType;
			string baseUrl = this.GetBaseUrl(environment);
			string gameUrl = null;

			if (GAME_TYPE_URLS.ContainsKey(gameType.Value))
			{
				gameUrl = GAME_TYPE_URLS[gameType.Value];
			}
			else
			{
				string error = string.Format("Invalid game type: {0}", gameType);
				UnityEngine.Debug.LogError(error);
				throw new APIException(error);
			}

			return string.Format("{0}{1}{2}/", baseUrl.TrimEnd('/'), gameUrl.TrimEnd('/'), extraPath.TrimEnd('/'));
		}

		/// <summary>
		/// Named environments get routingPrefix filled in. A literal http or https URL is returned
		/// unchanged, without the prefix. Anything else is logged and thrown as APIException.
		/// </summary>
		private string GetBaseUrl(string environment = null)
		{
			string baseUrl = null;
			if (BASE_URLS.ContainsKey(environment))
			{
				baseUrl = string.Format(BASE_URLS[environment], this.routingPrefix);
			}
			else if (Regex.IsMatch(environment, @"^https?://", RegexOptions.IgnoreCase))
			{
				baseUrl = environment;
			}
			else
			{
				string error = string.Format("Invalid environment: {0}", environment);
				UnityEngine.Debug.LogError(error);
				throw new APIException(error);
			}
			return baseUrl;
		}

		/// <summary>
		/// Needs three dot-separated numbers, with minor and patch of one or two digits, plus an
		/// optional suffix that starts with a non-digit, non-dot character. "01.02.03-beta" becomes
		/// "1.2.3", while "1.2" or "1.123.0" throw ArgumentException.
		/// </summary>
		private string NormaliseGameVersion(string versionNumber)
		{
			var rx = new Regex(@"^(\d+)\.(\d{1,2})\.(\d{1,2})([^.0-9]\S*)?$");
			Match match = rx.Match(versionNumber);
			if (!match.Success)
			{
				throw new ArgumentException(string.Format("Invalid game version {0}. Expected <major>.<minor>.<patch> with each part an integer and <minor> and <patch> each no more than two digits.", versionNumber));
			}
			int major = int.Parse(match.Groups[1].Value);
			int minor = int.Parse(match.Groups[2].Value);
			int patch = int.Parse(match.Groups[3].Value);
			return string.Format("{0}.{1}.{2}", major, minor, patch);
		}


		private void InitialiseRequestIdGenerator()
		{
			// Seeds with a value from 1 to 4094. Zero is excluded because an all-zero register
			// would stay zero forever.
			requestIdLfsr = (short)(new System.Random().Next(1, (1 << REQ_ID_LFSR_BITS) - 1));
		}

		private void InitialiseStopwatch(DateTime? serverStartTime = null)
		{
			stopwatch = new Stopwatch();
			stopwatch.Start();
			// ToUniversalTime treats a serverStartTime of unspecified kind as local time.
			startTime = serverStartTime == null ? DateTime.Now.ToUniversalTime() : ((DateTime)serverStartTime).ToUniversalTime();
		}

		private void SetSessionMetaString(Dictionary<string, string> metadata)
		{
			// Replaces the whole metadata string; null gives an empty JSON object.
			sessionMeta = metadata == null ? "{}" : JsonMapper.ToJson(metadata);
		}

		/// <summary>
		/// Logs "metrics_server_communication" with value 1 when there is a body and 0 when there
		/// is not, then one "comm_req_id_N" event per identifier. The completion callback later
		/// logs the status code. A missing identifier is generated.
		/// </summary>
		private void DoAndLogRequest(string url, byte[] postData = null, Dictionary<string, string> headers = null, int[] identifier = null, bool useCache = true)
		{
			identifier = identifier ?? new int[] { this.GenerateRequestId() };
			headers = headers ?? new Dictionary<string, string>();

			this.Log("metrics_server_communication", null, postData == null ? 0 : 1, null);
			for (int i = 0; i < identifier.Length; i++)
			{
				this.Log(String.Format("comm_req_id_{0}", i), null, identifier[i], null);
			}
			var requestHeaders = new Dictionary<string, string> {
				{ API.HEADER_IDENTIFIER, string.Join("-", identifier.Select(x => x.ToString()).ToArray()) },
				{ API.HEADER_SESSION, sessionKey },
				{ "Accept", "application/json, */*" }
			};
			// Caller headers are copied last, so they override defaults with the same key. Key
			// matching is case-sensitive.
			foreach (KeyValuePair<string, string> keyVal in headers)
			{
				requestHeaders[keyVal.Key] = keyVal.Value;
			}
			networkHandler.DoRequest(url, postData, requestHeaders, (int statusCode) =>
			{
				this.Log("metrics_server_communication_finished", null, statusCode, null);
			}, useCache);
		}

		/// <summary>
		/// Loads the base url with setting optional routing prefix
		/// </summary>
		/// <param name="prefix">Routing prefix</param>
		public void SetRoutingPrefix(string prefix)
		{
			// GetBaseUrl reads the prefix on every call, so the change applies to the next URL
			// built. "eu" is stored as "eu-", and an empty string clears the prefix.
			routingPrefix = prefix == string.Empty ? string.Empty : prefix + "-";
		}
	}
}
