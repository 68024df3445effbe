/*
 * Runs one connectivity check sequence at a time and publishes each result as its own dictionary
 * through OnDataEvent. StartChecks launches CheckRoutine, which starts the connection-type, DNS
 * and ping checks as parallel coroutines and waits on them. It then runs the captive-portal HTTP
 * check and clears the running marker. The DNS and ping checks both go through ResolveHostname,
 * which polls a flag set by an asynchronous DNS callback. A completed run raises four separate
 * events, each with its own keys, and times are in milliseconds.
 */
using BestHTTP;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.Events;
using IPStatus = System.Net.NetworkInformation.IPStatus;

namespace GameCommon
{
    public class ConnectivityChecker : MonoBehaviour
    {
        /// <summary>
        /// Fetched by the captive-portal check, and also compared verbatim with the final redirect
        /// URI to decide whether a redirect happened.
        /// </summary>
        private const string CAPTIVE_PORTAL_TEST_URI = "https://brimedex.com/";
        /// <summary>
        /// In seconds. It bounds DNS resolution, the ping wait and the HTTP request timeout.
        /// </summary>
        private const float TIMEOUT = 5.0f;

        private const float POLL_INTERVAL = 0.1f;

        [System.Serializable]
        public class DataEvent : UnityEvent<Dictionary<string, object>> { }
        public DataEvent OnDataEvent = new DataEvent();

        /// <summary>
        /// Non-null while a run is in progress, and StartChecks uses it to refuse overlapping runs.
        /// </summary>
        private IEnumerator currentCoroutine = null;

        public enum DNSResult
        {
            DoneOk,
            DoneFailed,
            TimedOut
        }

        public enum CaptivePortalResult
        {
            DoneOk,
            DoneRedirected,
            TimedOut,
            ConnectionTimedOut,
            Error
        }

        private class DNSResolutionInfo
        {
            public readonly DNSResult status;
            public readonly IPAddress[] ips;

            public DNSResolutionInfo(DNSResult status, IPAddress[] ips)
            {
                this.status = status;
                this.ips = ips;
            }
        }

        public void StartChecks()
        {
            if (currentCoroutine != null)
            {
                // don't want to allow this.
                return;
            }

            currentCoroutine = CheckRoutine();

            StartCoroutine(currentCoroutine);
        }

        /// <summary>
        /// Stepping the WhileAny iterator and yielding each Current makes this coroutine wait on
        /// whatever it yields, without starting another coroutine.
        /// </summary>
        private IEnumerator CheckRoutine()
        {
            // Run the main connectivity checks
            var itr = CoroutineUtils.WhileAny(
                StartCoroutine(CheckConnectionType()),
                StartCoroutine(DnsResolutionCheck("metrics.brimedex.com")),
                StartCoroutine(PingCheck("metrics.brimedex.com"))
            );

            while (itr.MoveNext()) yield return itr.Current;

            // Always run the Captive Portal check
            yield return StartCoroutine(CaptivePortalCheck());

            // Cleared only after the captive-portal check finishes, so StartChecks stays blocked
            // for the whole run.
            currentCoroutine = null;
        }

        private IEnumerator CheckConnectionType()
        {
            var dataToReturn = new Dictionary<string, object>
            {
                { "conn_type", Application.internetReachability }
            };

            OnDataEvent.Invoke(dataToReturn);

            yield break;
        }

        /// <summary>
        /// The elapsed time covers the whole lookup, up to the DNS timeout. Keys embed the host
        /// name, for example dns_&lt;host&gt;_result.
        /// </summary>
        private IEnumerator DnsResolutionCheck(string hostName)
        {
            DNSResolutionInfo info = null;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            var itr = ResolveHostname(hostName, (i) =>
            {
                info = i;
            });

            while (itr.MoveNext()) yield return itr.Current;

            stopwatch.Stop();

            // The ?? fallback reports DoneFailed if the callback never set info.
            var dataToReturn = new Dictionary<string, object>
            {
                { $"dns_{hostName}_result", info?.status ?? DNSResult.DoneFailed },
                { $"dns_{hostName}_elapsed", (int)stopwatch.ElapsedMilliseconds }
            };

            OnDataEvent.Invoke(dataToReturn);
        }

        private IEnumerator PingCheck(string ipOrHostname)
        {
            // These defaults are what gets reported when DNS does not succeed: no ping is sent,
            // the time is 0 and the status is the cast sentinel.
            var dnsInfo = new DNSResolutionInfo(DNSResult.DoneFailed, null);
            var pingTripTime = 0L;
            var pingReplyStatus = (IPStatus)(-1);

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            var itr = ResolveHostname(ipOrHostname, (i) =>
            {
                dnsInfo = i;
            });

            while (itr.MoveNext()) yield return itr.Current;

            if (dnsInfo.status == DNSResult.DoneOk)
            {
                // Only the first resolved address is pinged.
                var ping = new Ping(dnsInfo.ips[0].ToString());
                var timedOut = false;

                while (!ping.isDone && !timedOut)
                {
                    yield return new WaitForSeconds(POLL_INTERVAL);

                    // The stopwatch started before DNS, so lookup time counts against the same
                    // limit. A 3 s lookup leaves about 2 s for the ping.
                    if (stopwatch.ElapsedMilliseconds / 1000.0f > TIMEOUT)
                    {
                        pingReplyStatus = IPStatus.TimedOut;
                        timedOut = true;
                    }
                }

                // Any ping that finishes in time is reported as Success.
                if (!timedOut)
                {
                    pingReplyStatus = IPStatus.Success;
                }

                pingTripTime = ping.time;
                ping.DestroyPing();
            }
            stopwatch.Stop();

            var dataToReturn = new Dictionary<string, object>
            {
                { $"ping_{ipOrHostname}_dns", dnsInfo.status },
                { $"ping_{ipOrHostname}_result", pingReplyStatus },
                { $"ping_{ipOrHostname}_time", (int)pingTripTime},
                { $"ping_{ipOrHostname}_elapsed", (int)stopwatch.ElapsedMilliseconds},
            };

            OnDataEvent.Invoke(dataToReturn);
        }

        private IEnumerator CaptivePortalCheck()
        {
            var result = CaptivePortalResult.Error;
            var statusCode = 0;
            var done = false;

            Stopwatch stopwatch = new Stopwatch();
            var captivePortalRequest = new HTTPRequest(new Uri(CAPTIVE_PORTAL_TEST_URI), HTTPMethods.Get, (request, response) =>
            {
                // Transport failure states are checked first, then a redirect to a different URI,
                // then a missing response. Anything else counts as DoneOk.
                if (request.State == HTTPRequestStates.Error)
                {
                    result = CaptivePortalResult.Error;
                }

                else if (request.State == HTTPRequestStates.ConnectionTimedOut)
                {
                    result = CaptivePortalResult.ConnectionTimedOut;
                }

                else if (request.State == HTTPRequestStates.TimedOut)
                {
                    result = CaptivePortalResult.TimedOut;
                }

                else if (request.RedirectUri != null && request.RedirectUri.AbsoluteUri != CAPTIVE_PORTAL_TEST_URI)
                {
                    result = CaptivePortalResult.DoneRedirected;
                }
                else if (response == null)
                {
                    result = CaptivePortalResult.Error;
                }
                else
                {
                    result = CaptivePortalResult.DoneOk;
                }

                statusCode = response?.StatusCode ?? 0;

                done = true;
            });

            captivePortalRequest.Timeout = TimeSpan.FromSeconds(TIMEOUT);
            captivePortalRequest.SetHeader("Accept", "*/*");

            // Started just before Send so the elapsed time covers only the request.
            stopwatch.Start();

            captivePortalRequest.Send();

            // There is no separate deadline here: the loop ends only when the callback sets done,
            // which relies on the request's Timeout.
            while (!done)
            {
                yield return new WaitForSeconds(POLL_INTERVAL);
            }

            captivePortalRequest.Dispose();

            stopwatch.Stop();

            var dataToReturn = new Dictionary<string, object>
            {
                { $"capt_ptl_result", result },
                { $"capt_ptl_stat_code", statusCode },
                { $"capt_ptl_elapsed", (int)stopwatch.ElapsedMilliseconds}
            };
            OnDataEvent.Invoke(dataToReturn);
        }

        /// <summary>
        /// Starts an asynchronous lookup and polls for completion every POLL_INTERVAL, giving up
        /// after about TIMEOUT seconds. onFinish is called once, when the loop ends.
        /// </summary>
        private IEnumerator ResolveHostname(string hostname, Action<DNSResolutionInfo> onFinish)
        {
            var completed = false;
            IPAddress[] addresses = null;

            try
            {
                // The callback runs on a thread-pool thread, so it only sets locals that this
                // coroutine reads while polling.
                Dns.BeginGetHostEntry(hostname, result =>
                {
                    try
                    {
                        var hostEntry = Dns.EndGetHostEntry(result);
                        addresses = hostEntry.AddressList;
                    }
                    catch (SocketException)
                    {
                    }
                    // Set on success and on a failed lookup alike. A failure leaves addresses
                    // null, which reads as DoneFailed below.
                    completed = true;
                }, null);
            }
            catch (SocketException)
            {
                // A SocketException thrown at once ends the wait immediately with no addresses.
                completed = true;
            }

            // Counts nominal poll steps, not measured time: about 50 waits of 0.1 s pass before it
            // exceeds 5.0.
            var timeCounter = 0.0f;
            while (!completed)
            {
                yield return new WaitForSeconds(POLL_INTERVAL);
                timeCounter += POLL_INTERVAL;

                if (timeCounter > TIMEOUT) break;
            }

            // A completed lookup with addresses gives DoneOk, a completed lookup with none gives
            // DoneFailed, and a lookup still pending gives TimedOut.
            var dnsResult = completed ? ((addresses == null || addresses.Length == 0) ? DNSResult.DoneFailed : DNSResult.DoneOk) : DNSResult.TimedOut;

            onFinish(new DNSResolutionInfo(dnsResult, addresses));
        }
    }
} // namespace GameCommon
