/*
 * Declares the metrics session client: the session state as read-only properties, request methods
 * that each return an INetworkResponse, and local event logging and session setup.
 */
using System;
using System.Collections.Generic;

namespace GameMetricsApi
{
	/// <summary>
	/// The public members of <see cref="API"/>.
	/// </summary>
	public interface IAPI
	{
		ISessionData currentSessionData { get; }
		List<ISessionEvent> sessionEvents { get; }
		string gameId { get; }
		string gameVersion { get; }
		string sessionMeta { get; }
		string playerKey { get; }
		string pin { get; }
		string sessionKey { get; }
		bool gameStarted { get; }
		string sessionCreated { get; }
		GameType gameType { get; }
		string environment { get; }
		ProxyInfo proxy { get; }
		int sessionEventCount { get; }

		/// <summary>
		/// Every request method takes an optional requestId array that defaults to null.
		/// </summary>
		INetworkResponse ValidateSession(string playerKey, string sessionKey = "", string pin = "", int[] requestId = null);
		INetworkResponse UploadSession(ISessionData sessionData = null, int[] requestId = null);
		INetworkResponse StartLevel(string level, ISessionData sessionData = null, int[] requestId = null);
		INetworkResponse FetchCurrentItems(string level, int[] requestId = null);
		INetworkResponse SubmitItemAnswers(string level, IDictionary<int, string> answers, ISessionData sessionData = null, int[] requestId = null);
		INetworkResponse DownloadFromURL(string inputUrl, bool useCache = false);
		/// <summary>
		/// SCAPI.MetricsLogger mirrors this signature, so Log can be bound directly as that
		/// delegate.
		/// </summary>
		void Log(string eventType, string level = null, int? value = null, string timestamp = null);
		void ClearSessionEvents();
		/// <summary>
		/// Here sessionKey defaults to null, whereas ValidateSession defaults it to an empty
		/// string.
		/// </summary>
		void CreateSession(string playerKey, string sessionKey = null, string pin = "", Dictionary<string, string> sessionMeta = null, DateTime? serverStartTime = null);
		string GenerateTimestamp();
		int GenerateRequestId();
		void AddSessionMeta(Dictionary<string, string> metadata);
		void SetRoutingPrefix(string prefix);
	}
}
