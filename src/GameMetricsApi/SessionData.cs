/*
 * Holds a session snapshot and serialises it to JSON. Events are written as a nested object whose
 * data is either a plain array or a base64 gzip-compressed array, depending on compressionMethod.
 * ToJson and API's item requests both use WriteEventsJson, which writes each event through
 * WriteEventsDataJson. Properties are plain values with no checks, and compression defaults to
 * GZIP.
 */
using System;
using System.Text;
using System.Collections.Generic;
using LitJson;
using System.IO;
using BestHTTP.Decompression.Zlib;

namespace GameMetricsApi
{
	public class SessionData : ISessionData
	{
		public SessionData()
		{
			this.compressionMethod = API.COMPRESSION_GZIP;
		}

		public string gameId
		{
			get;
			set;
		}

		public string gameVersion
		{
			get;
			set;
		}

		public string sessionKey
		{
			get;
			set;
		}

		public string sessionCreated
		{
			get;
			set;
		}

		public string sessionMeta
		{
			get;
			set;
		}

		public string playerKey
		{
			get;
			set;
		}

		public string pin
		{
			get;
			set;
		}

		public List<ISessionEvent> sessionEvents
		{
			get;
			set;
		}

		public int compressionMethod
		{
			get;
			set;
		}

		/// <summary>
		/// session_meta is written as a JSON string holding the serialised object, not as a nested
		/// object.
		/// </summary>
		public string ToJson()
		{
			StringBuilder stringBuilder = new StringBuilder();
			JsonWriter writer = new JsonWriter(stringBuilder);
			writer.WriteObjectStart();
			writer.WritePropertyName("session_created");
			writer.Write(this.sessionCreated);
			writer.WritePropertyName("session_events");
			this.WriteEventsJson(writer);
			writer.WritePropertyName("session_key");
			writer.Write(this.sessionKey);
			writer.WritePropertyName("session_meta");
			writer.Write(this.sessionMeta);
			writer.WritePropertyName("player_key");
			writer.Write(this.playerKey);
			writer.WritePropertyName("pin");
			writer.Write(this.pin);
			writer.WritePropertyName("game_version");
			writer.Write(this.gameVersion);
			writer.WritePropertyName("game_id");
			writer.Write(this.gameId);
			writer.WriteObjectEnd();
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Produces {"compression_method":0,"data":[...]} or, for 1, the same object with data as a
		/// base64 string. An unknown method throws after "data" is already named, leaving the
		/// writer partly written.
		/// </summary>
		public void WriteEventsJson(JsonWriter writer)
		{

			writer.WriteObjectStart();

			writer.WritePropertyName("compression_method");
			writer.Write(this.compressionMethod);
			writer.WritePropertyName("data");
			switch (this.compressionMethod) {
				case API.COMPRESSION_NONE :
					WriteEventsDataJson(writer);
					break;

				case API.COMPRESSION_GZIP :
					using (MemoryStream output = new MemoryStream())
					{
						using (var compressor = new GZipStream(output, CompressionMode.Compress))
						{
							var gzipWriter = new JsonWriter(new StreamWriter(compressor, Encoding.UTF8));
							WriteEventsDataJson(gzipWriter);
							// Flushing pushes buffered text into the compressor before disposal
							// writes the gzip trailer. ToArray is read only after that, so the
							// base64 holds a complete stream.
							gzipWriter.TextWriter.Flush();

						}
			         	writer.Write(Convert.ToBase64String(output.ToArray()));
					}
					break;

				default :
					throw new ArgumentException(string.Format("Unknown compression method {0}", compressionMethod));
			}
			writer.WriteObjectEnd();
		}

		/// <summary>
		/// The constructor leaves sessionEvents null, so it must be assigned before this call.
		/// </summary>
		public void AppendEvents(ISessionData sessionData)
		{
			this.sessionEvents.AddRange(sessionData.sessionEvents);
		}

		private void WriteEventsDataJson(JsonWriter writer)
		{
			writer.WriteArrayStart();
			foreach (ISessionEvent sessionEvent in this.sessionEvents)
			{
				writer.WriteObjectStart();
				writer.WritePropertyName("event");
				writer.Write(sessionEvent.eventType);
				writer.WritePropertyName("level");
				writer.Write(sessionEvent.level);
				writer.WritePropertyName("value");
				if (!sessionEvent.value.HasValue)
				{
					// A missing value is written as JSON null rather than being left out.
					writer.Write(null);
				}
				else
				{
					writer.Write(sessionEvent.value.Value);
				}
				writer.WritePropertyName("created");
				writer.Write(sessionEvent.timestamp);
				writer.WritePropertyName("id");
				writer.Write(sessionEvent.id);
				writer.WriteObjectEnd();
			}
			writer.WriteArrayEnd();
		}
	}
}
