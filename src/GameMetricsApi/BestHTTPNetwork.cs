/*
 * Sends an HTTP request through BestHTTP and, when it completes, copies the status, headers and
 * body into its properties before calling back. DoRequest resets every property first, so the
 * values describe only the latest request. isDone turns true just before onFinished runs, so the
 * handler sees the finished state.
 */
using System;
using System.Collections.Generic;
using BestHTTP;

namespace GameMetricsApi
{
	/// <summary>
	/// The <see cref="INetwork"/> that <see cref="API"/> uses: each request goes through BestHTTP.
	/// </summary>
	public class BestHTTPNetwork : INetwork
	{
		private HTTPRequest request;

		public BestHTTPNetwork(ProxyInfo proxy)
		{
		}

		public bool isDone { get; private set; }

		public string error { get; private set; }

		public long responseStatusCode { get; private set; }

		public Dictionary<string, string> responseHeaders { get; private set; }

		public string text { get; private set; }

		public byte[] bytes { get; private set; }

		public static string EscapeURL(string s)
		{
			// A null string becomes an empty one; anything else has each reserved character
			// percent-encoded, e.g. "a b&c" becomes "a%20b%26c".
			return s == null ? string.Empty : Uri.EscapeDataString(s);
		}

		public void DoRequest(string url, byte[] postData, Dictionary<string, string> headers, Action<int> onFinished, bool useCache)
		{
			isDone = false;
			error = null;
			responseStatusCode = 0;
			// Header names are looked up without regard to case, as HTTP treats them.
			responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			text = null;
			bytes = null;

			// A null body selects GET; any body, even an empty array, selects POST.
			request = new HTTPRequest(new Uri(url), postData == null ? HTTPMethods.Get : HTTPMethods.Post, (req, resp) =>
			{
				if (resp == null)
				{
					// With no response, error holds the exception message, or else the name of the
					// request's final state, and the status code stays 0.
					error = req.Exception != null ? req.Exception.Message : req.State.ToString();
				}
				else
				{
					responseStatusCode = resp.StatusCode;
					foreach (KeyValuePair<string, List<string>> header in resp.Headers)
					{
						// A header sent more than once becomes a single value, joined with commas.
						responseHeaders[header.Key] = string.Join(", ", header.Value);
					}
					text = resp.DataAsText;
					bytes = resp.Data;
				}
				isDone = true;
				// onFinished receives 0 when no response arrived.
				onFinished((int)responseStatusCode);
			});
			foreach (KeyValuePair<string, string> header in headers)
			{
				request.SetHeader(header.Key, header.Value);
			}
			request.RawData = postData;
			request.Send();
		}

		public void Dispose()
		{
			if (request != null)
			{
				request.Dispose();
				request = null;
			}
		}
	}
}
