// Stand-in for BestHTTP's HTTPRequest (sent by System.Net.Http.HttpClient; the callback runs on the main thread).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
    /// <summary>
    /// Each request runs on a worker thread through one HttpClient shared by all requests. State,
    /// Response, Exception and RedirectUri are set together with the callback on the main thread,
    /// so State reads Processing until then. The Timeout value at Send bounds the whole exchange,
    /// body included, and a later change to it has no effect.
    /// </summary>
    public enum HTTPMethods { Get, Post }

    public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPRequest : IDisposable
    {
        static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler { UseProxy = false, ConnectTimeout = TimeSpan.FromSeconds(20) })
            { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        readonly Uri uri;
        readonly HTTPMethods method;
        readonly OnRequestFinishedDelegate callback;
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        CancellationTokenSource cts;
        bool aborted;

        public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
        {
            this.uri = uri;
            this.method = method;
            this.callback = callback;
        }

        public HTTPRequestStates State { get; private set; }
        public Uri RedirectUri { get; private set; }
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
        public byte[] RawData { get; set; }
        public bool DisableCache { get; set; }  // HttpClient keeps no cache
        public Exception Exception { get; private set; }
        public HTTPResponse Response { get; private set; }

        public void SetHeader(string name, string value) => headers[name] = value;

        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Processing;
            cts = new CancellationTokenSource(Timeout);
            Task.Run(Run);
            return this;
        }

        async Task Run()
        {
            var msg = new HttpRequestMessage(method == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, uri);
            if (RawData != null) msg.Content = new ByteArrayContent(RawData);
            foreach (var h in headers)
                if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value)) msg.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            var state = HTTPRequestStates.Finished;
            HTTPResponse response = null;
            Exception error = null;
            Uri redirect = null;
            try
            {
                using (var r = await Client.SendAsync(msg, cts.Token))
                {
                    response = new HTTPResponse((int)r.StatusCode, await r.Content.ReadAsByteArrayAsync(cts.Token),
                        r.Headers.Concat(r.Content.Headers).ToDictionary(h => h.Key.ToLowerInvariant(), h => h.Value.ToList()));
                    if (r.RequestMessage.RequestUri != uri) redirect = r.RequestMessage.RequestUri;  // redirects were followed
                }
            }
            catch (Exception e)
            {
                error = e;
                state = aborted ? HTTPRequestStates.Aborted : cts.IsCancellationRequested ? HTTPRequestStates.TimedOut
                    : e.InnerException is TimeoutException ? HTTPRequestStates.ConnectionTimedOut : HTTPRequestStates.Error;
            }
            UnityEngine.Headless.RunOnMainThread(() =>
            {
                State = state;
                Response = response;
                Exception = error;
                RedirectUri = redirect;
                callback?.Invoke(this, response);
            });
        }

        public void Abort()
        {
            aborted = true;
            cts?.Cancel();
        }

        public void Dispose() => cts?.Dispose();
    }
}
