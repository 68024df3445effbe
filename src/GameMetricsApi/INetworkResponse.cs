/*
 * The outcome of one request: its status, headers, body as text, bytes and parsed LitJson data,
 * its error, and the INetwork that carried it.
 */
using System.Collections.Generic;
using LitJson;

namespace GameMetricsApi
{
	public interface INetworkResponse
	{
		bool ok { get; }
		long httpStatusCode { get; }
		Dictionary<string, string> responseHeaders { get; }
		string rawContent { get; }
		byte[] rawContentBytes { get; }
		string error { get; }
		INetwork request { get; }
		JsonData serverResponse { get; }
		bool isFinished { get; }
	}
}
