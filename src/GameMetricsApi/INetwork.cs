using System;
using System.Collections.Generic;

namespace GameMetricsApi
{
	/// <summary>
	/// The transport that <see cref="API"/> sends its requests through; after a request it describes the reply.
	/// </summary>
	public interface INetwork : IDisposable
	{
		bool isDone { get; }
		string error { get; }
		long responseStatusCode { get; }
		Dictionary<string, string> responseHeaders { get; }
		string text { get; }
		byte[] bytes { get; }

		void DoRequest(string url, byte[] postData, Dictionary<string, string> headers, Action<int> onFinished, bool useCache);
	}
}
