/*
 * A session's identity, metadata and events, which can be serialised to JSON. Its events can also
 * be written alone through a LitJson writer, or appended from another session.
 */
using System.Collections.Generic;
using LitJson;

namespace GameMetricsApi
{
	public interface ISessionData
	{
		string gameId { get; set; }
		string gameVersion { get; set; }
		string sessionKey { get; set; }
		string sessionCreated { get; set; }
		string sessionMeta { get; set; }
		string playerKey { get; set; }
		string pin { get; set; }
		List<ISessionEvent> sessionEvents { get; set; }
		int compressionMethod { get; set; }

		string ToJson();
		void WriteEventsJson(JsonWriter writer);
		void AppendEvents(ISessionData sessionData);
	}
}
