using System;
using UnityEngine;
using BestHTTP;
using BestHTTP.Cookies;
using BestHTTP.Forms;
using System.Collections.Generic;
using LitJson;
using BestHTTP.Decompression.Zlib;

namespace GameMetricsApi
{
	/// <summary>
	/// A representation of the API's HTTP Response
	/// </summary>
	public class NetworkResponse : INetworkResponse
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GameMetricsApi.NetworkResponse"/> class.
		/// </summary>
		/// <param name="request">Network request.</param>
		public NetworkResponse(INetwork request)
		{
			this.request = request;
		}

		/// <summary>
		/// Boolean flag of whether the request succeeded
		/// </summary>
		/// <value><c>true</c> if ok; otherwise, <c>false</c>.</value>
		public bool ok
		{
			get;
			private set;
		}

		/// <summary>
		/// The HTTP status code of the request. (200, 404 etc)
		/// </summary>
		/// <value>The HTTP status code.</value>
		public long httpStatusCode
		{
			get;
			private set;
		}

		/// <summary>
		/// The returned http headers of the response
		/// </summary>
		/// <value>The headers.</value>
		public Dictionary<string, string> responseHeaders
		{
			get;
			private set;
		}

		/// <summary>
		/// The raw response content read from the response.
		/// </summary>
		/// <value>The raw content.</value>
		public string rawContent
		{
			get;
			private set;
		}

		/// <summary>
		/// The raw response content as a bytestream.
		/// </summary>
		/// <value>The raw content bytes</value>
		public byte[] rawContentBytes
		{
			get;
			private set;
		}

		/// <summary>
		/// The error.
		/// </summary>
		/// <value>The error.</value>
		public string error
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the request object.
		/// </summary>
		/// <value>The request.</value>
		public INetwork request
		{
			get;
			private set;
		}

		/// <summary>
		/// The response from the server, if it was a valid JSON response returns the parsed JSON as an object.
		/// </summary>
		/// <value>The server response.</value>
		public JsonData serverResponse
		{
			get;
			private set;
		}

		/// <summary>
		/// The first call after the request is done copies its results and disposes it; later calls
		/// return true from the cached flag without touching the request.
		/// </summary>
		public bool isFinished
		{
			get
			{
				if (this._isFinished)
				{
					return true;
				}
				else if (request.isDone)
				{
					// ok needs both an empty transport error and a 2xx status; with only a bad
					// status, error may be empty.
					if (string.IsNullOrEmpty(request.error) && request.responseStatusCode >= 200 && request.responseStatusCode < 300)
					{
						// valid response
						ok = true;
					}
					else
					{
						// invalid response
						ok = false;
						error = request.error;
					}

					// Without a content-type header no body is stored.
					if (request.responseHeaders.ContainsKey("content-type"))
					{
						// Parameters such as charset are stripped before comparing; the PNG check
						// below compares the whole header value.
						if (request.responseHeaders["content-type"].Split(';')[0].Trim() == "application/json")
						{
							rawContent = request.text;
							try
							{
								serverResponse = JsonMapper.ToObject(rawContent);
							}
							catch (JsonException e)
							{
								// A 2xx response whose JSON fails to parse is still reported as
								// not ok.
								ok = false;
								error = string.Format("Error parsing json: {0}", e.Message);
							}
						}
						else if (request.responseHeaders["content-type"] == "image/png")
						{
							rawContentBytes = request.bytes;
						}
						else
						{
							rawContent = request.text;
						}
					}


					httpStatusCode = request.responseStatusCode;
					responseHeaders = request.responseHeaders;
					this._isFinished = true;
					request.Dispose();
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="GameMetricsApi.NetworkResponse"/>.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents the current <see cref="GameMetricsApi.NetworkResponse"/>.</returns>
		public override string ToString()
		{
			return string.Format("NetworkResponse [ok={0}, httpStatusCode={1}, error={2}, serverResponse={3}, rawContent={4}]", this.ok, this.httpStatusCode, this.error, this.serverResponse, this.rawContent);
		}

		bool _isFinished = false;
	}
}
