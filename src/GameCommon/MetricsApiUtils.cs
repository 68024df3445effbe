/*
 * Wraps the metrics API calls for aptitude levels in Unity coroutines and turns server replies
 * into typed results. Each public level method passes DoAptitudeItemRequest a request delegate,
 * optional fallback codes and a fetch delegate. That loop polls the response, reads its API code
 * through GetApiCode, and hands an AptitudeResponse to the caller's onResponse coroutine,
 * forwarding that coroutine's yields so the whole exchange runs as one coroutine.
 * DownloadAptitudeImageFromURL uses its own retry path for chart images. FormatErrorCode and
 * FormatAndLogError turn responses into short codes or error log entries.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using GameMetricsApi;
using GameCommon.Aptitude;
using System.Text.RegularExpressions;
using System;

namespace GameCommon
{
    public static class MetricsApiUtils
    {

        public const string ERROR_CODE_LOGIN_NO_VALID_LEVELS = "001";
        public const string ERROR_CODE_LOGIN_NO_INCOMPLETE_LEVELS = "002";
        public const string ERROR_CODE_PROGRESS_NO_INCOMPLETE_LEVELS = "003";
        public const string ERROR_CODE_NUMSEQ_INVALID_ITEM = "004";
        public const string ERROR_CODE_ABSIND_INVALID_ITEM = "005";
        public const string ERROR_CODE_VERBCOMP_INVALID_ITEM = "006";
        public const string ERROR_CODE_NUMCHART_INVALID_ITEM = "007";

        /// <summary>
        /// GetApiCode looks for the API code in this JSON body field first, then in this response
        /// header.
        /// </summary>
        private const string CODE_FIELD_NAME = "code";
        private const string CODE_HEADER_NAME = "X-AS-Api-Code";

        /// <summary>
        /// Concatenates one token per response, in argument order: "A" plus the API code when
        /// GetApiCode finds one, otherwise "H" plus the HTTP status. For example, a reply carrying
        /// code 1030 followed by an HTTP 500 reply without a code gives "A1030H500". A reply that
        /// never arrived gives "H" plus its non-positive status, and no responses at all gives an
        /// empty string.
        /// </summary>
        public static string FormatErrorCode(params INetworkResponse[] responses) {
            string str = string.Empty;
            foreach (INetworkResponse resp in responses) {
                int? code = GetApiCode(resp);
                str += code.HasValue ? "A" + code.Value : "H" + resp.httpStatusCode;
            }
            return str;
        }

        /// <summary>
        /// Logs a single response under an empty label, so the report reads like the multi-response
        /// version with one unnamed entry.
        /// </summary>
        public static void FormatAndLogError(string message, INetworkResponse response) {
            FormatAndLogError(message, new Dictionary<string, INetworkResponse>() { { string.Empty, response } });
        }

        /// <summary>
        /// Builds one status line from the label, HTTP status and API code of every entry, where a
        /// missing code prints as nothing. It then appends each raw body between banner lines and
        /// writes the whole text as a single Unity error log.
        /// </summary>
        public static void FormatAndLogError(string message, IDictionary<string, INetworkResponse> responses) {

            string statusCodeInfo = string.Empty;
            string rawContentInfo = string.Empty;
            foreach (var response in responses) {
                statusCodeInfo += String.Format("{0} [http {1}][api {2}] ", response.Key, response.Value.httpStatusCode, GetApiCode(response.Value));
                rawContentInfo += String.Format("=== {0} response ===\n{1}\n=============\n", response.Key, response.Value.rawContent);
            }
            Debug.LogError(message + "\n" + statusCodeInfo + "\n" + rawContentInfo);
        }

        /// <summary>
        /// A non-positive HTTP status means no reply arrived, so no code is looked for. A numeric
        /// "code" field in a JSON object body wins. Otherwise the header is used only if its
        /// trimmed value is all decimal digits, so a header such as "12a" or a blank one yields
        /// null.
        /// </summary>
        public static int? GetApiCode(INetworkResponse response) {
            if (response.httpStatusCode <= 0) {
                return null;
            }
            if ((response.serverResponse != null) && response.serverResponse.IsObject && (response.serverResponse as IDictionary).Contains(CODE_FIELD_NAME) && JsonUtils.IsNumeric(response.serverResponse[CODE_FIELD_NAME])) {
                return (int)response.serverResponse[CODE_FIELD_NAME];
            }
            if (response.responseHeaders != null && response.responseHeaders.ContainsKey(CODE_HEADER_NAME) && response.responseHeaders[CODE_HEADER_NAME].Trim().Length > 0 && Regex.IsMatch(response.responseHeaders[CODE_HEADER_NAME].Trim(), @"^\d+$")) {
                return int.Parse(response.responseHeaders[CODE_HEADER_NAME]);
            }
            return null;
        }

        /// <summary>
        /// Starts a level while sending the gathered session events. If the server answers with
        /// code 1039, the helper switches to fetching the level's current items instead. The nested
        /// enumerator is stepped by hand and every yield is passed on, so Unity honours its waits
        /// within the caller's coroutine.
        /// </summary>
        public static IEnumerator StartAptitudeLevel(IAPI api, string levelId, Func<AptitudeResponse, IEnumerator> onResponse, Action onConnectivityProblem = null) {
            onConnectivityProblem = onConnectivityProblem ?? delegate { };
            IEnumerator en = DoAptitudeItemRequest(api, true, (sessionData, requestId) => api.StartLevel(levelId, sessionData, requestId),
                                                   new int[] { 1039 }, (sessionData, requestId) => api.FetchCurrentItems(levelId, requestId), onResponse, onConnectivityProblem);
            while (en.MoveNext()) {
                yield return en.Current;
            }
        }

        /// <summary>
        /// Fetches the current items without sending session events and with no fallback codes, so
        /// every reply is handled by the shared branches.
        /// </summary>
        public static IEnumerator ResumeAptitudeLevel(IAPI api, string levelId, Func<AptitudeResponse, IEnumerator> onResponse, Action onConnectivityProblem = null) {
            onConnectivityProblem = onConnectivityProblem ?? delegate { };
            IEnumerator en = DoAptitudeItemRequest(api, false, (sessionData, requestId) => api.FetchCurrentItems(levelId, requestId),
                                                   new int[] { }, null, onResponse, onConnectivityProblem);
            while (en.MoveNext()) {
                yield return en.Current;
            }
        }

        /// <summary>
        /// Sends the answers together with the gathered session events. As with starting, code 1040
        /// leads to a fetch of the level's current items.
        /// </summary>
        public static IEnumerator SubmitAptitudeItemAnswers(IAPI api, string levelId, IDictionary<int,string> itemAnswers, Func<AptitudeResponse, IEnumerator> onResponse, Action onConnectivityProblem = null) {
            onConnectivityProblem = onConnectivityProblem ?? delegate { };
            IEnumerator en = DoAptitudeItemRequest(api, true, (sessionData, requestId) => api.SubmitItemAnswers(levelId, itemAnswers, sessionData, requestId),
                                                   new int[] { 1040 }, (sessionData, requestId) => api.FetchCurrentItems(levelId, requestId), onResponse, onConnectivityProblem);
            while (en.MoveNext()) {
                yield return en.Current;
            }
        }

        /// <summary>
        /// Tries the image URL up to three times, polling every 0.2 seconds, and calls onResponse
        /// once per run. Only a reply with no HTTP status is retried, and each such failure starts
        /// the connectivity checks. Any other failure ends the loop at once and reports
        /// CriticalServerError with the last status and no bytes.
        /// </summary>
        public static IEnumerator DownloadAptitudeImageFromURL(IAPI api, NumericalReasoningChart item, Action<AptitudeImageResponse> onResponse) {
            int attemptNumber = 1;
            long httpStatus = 0;
            while (attemptNumber <= 3) {
                INetworkResponse response = api.DownloadFromURL (item.imageUrl, false);
                // The counter is raised before the result is known. After the third request it
                // reads 4, which the check below treats as the last attempt.
                attemptNumber++;
                while (!response.isFinished) {
                    yield return new WaitForSeconds (0.2f);
                }
                httpStatus = response.httpStatusCode;
                if (httpStatus <= 0) {
					SCConnectivityChecker.instance.StartChecks();
                    if (attemptNumber > 3) {
						onResponse (new AptitudeImageResponse (BaseAptitudeResponse.Type.ConnectivityError, httpStatus, response.rawContentBytes));
                        response.request.Dispose();
						yield break;
					}
                } else if (httpStatus < 200 || httpStatus >= 300) {
                    response.request.Dispose();
                    break;
                } else {
                    int contentLength = 0;
                    // A body whose length differs from a parseable content-length header counts as
                    // a failed download. A missing or unparseable header skips this check.
                    if (response.responseHeaders.ContainsKey("content-length") && Int32.TryParse(response.responseHeaders["content-length"], out contentLength)) {
                        if (response.rawContentBytes.Length != contentLength) {
                            response.request.Dispose();
                            break;
                        }
                    }
                    // When a content type is given it must be exactly image/png; an absent header
                    // skips the check.
                    if (response.responseHeaders.ContainsKey("content-type")) {
                        if (response.responseHeaders["content-type"] != "image/png") {
                            response.request.Dispose();
                            break;
                        }
                    }
                    if (response.rawContentBytes == null || response.rawContentBytes.Length == 0) {
                        response.request.Dispose();
                        break;
                    }
                    onResponse (new AptitudeImageResponse (BaseAptitudeResponse.Type.Success, httpStatus, response.rawContentBytes));
                    response.request.Dispose();
                    yield break;
                }
            }
            onResponse(new AptitudeImageResponse(BaseAptitudeResponse.Type.CriticalServerError, httpStatus));
            yield break;
        }

        /// <summary>
        /// Core request loop shared by the level methods, delivering results only through
        /// onResponse and ending after a final result. The operation id is generated once, so every
        /// attempt sends the same id plus its zero-based attempt index, e.g. [id, 0] then [id, 1].
        /// </summary>
        private static IEnumerator DoAptitudeItemRequest(IAPI api, bool gatherSessionEvents, Func<ISessionData, int[], INetworkResponse> doRequest,
                                                              int[] requireFetchCodes, Func<ISessionData, int[], INetworkResponse> doRequiredFetch, Func<AptitudeResponse, IEnumerator> onResponse,
                                                              Action onConnectivityProblem = null)
        {
            onConnectivityProblem = onConnectivityProblem ?? delegate { };

            ISessionData sessionData = null;
            int attemptCount = 0;
            int duplicateRetries = 0;
            int requestOperationId = api.GenerateRequestId();

            while (true) {
                INetworkResponse response = null;
                bool gotResponse = false;

                attemptCount++;
                // Every attempt after the first waits one second before sending.
                if (attemptCount > 1) {
                    yield return new WaitForSeconds(1);
                }

                // On every attempt, session events are taken from the API, cleared there, and
                // appended to what earlier attempts took. A retry therefore resends all events
                // collected since the first attempt.
                if (gatherSessionEvents) {
                    ISessionData newSessionEvents = api.currentSessionData;
                    api.ClearSessionEvents();
                    if (sessionData == null) {
                        sessionData = newSessionEvents;
                    } else {
                        sessionData.AppendEvents(newSessionEvents);
                    }
                }

                response = doRequest(sessionData, new int[] { requestOperationId, attemptCount - 1 });
                while (!response.isFinished) {
                    yield return new WaitForSeconds(0.1f);
                }
                gotResponse = response.httpStatusCode > 0;

                int? apiCode = MetricsApiUtils.GetApiCode(response);

                // With no HTTP status, the connectivity callback runs and a ConnectivityError is
                // reported. There is no yield break, so the loop sends the request again after the
                // one-second wait and keeps doing so while replies stay missing.
                if (!gotResponse) {
					onConnectivityProblem();
                    IEnumerator en = onResponse(new AptitudeResponse(BaseAptitudeResponse.Type.ConnectivityError, response.httpStatusCode, apiCode, null));
                    while (en.MoveNext()) {
                        yield return en.Current;
                    }
                } else if (apiCode == null) {
					onConnectivityProblem();
                    MetricsApiUtils.FormatAndLogError(String.Format("Error response from server with no API code after {0} total attempts", attemptCount), response);
                    IEnumerator en = onResponse(new AptitudeResponse(BaseAptitudeResponse.Type.CriticalServerError, response.httpStatusCode, apiCode, null));
                    while (en.MoveNext()) {
                        yield return en.Current;
                    }
                    yield break;
                } else if (apiCode == 1041 && duplicateRetries < 2) {
                    IEnumerator retry = onResponse(new AptitudeResponse(BaseAptitudeResponse.Type.TransientServerError, response.httpStatusCode, apiCode, null));
                    while (retry.MoveNext()) {
                        yield return retry.Current;
                    }
                    yield return new WaitForSeconds(1);
                    duplicateRetries++;
                } else if (apiCode == 1026) {
                    IEnumerator success = onResponse(new AptitudeResponse(BaseAptitudeResponse.Type.Success, response.httpStatusCode, apiCode, new AptitudeResponse.Item[] { }));
                    while (success.MoveNext()) {
                        yield return success.Current;
                    }
                    yield break;
                } else if (new List<int>(requireFetchCodes).Contains(apiCode.Value)) {
                    yield return new WaitForSeconds(1);
                    IEnumerator retry = DoAptitudeItemRequest(api, false, doRequiredFetch, new int[] { }, null, onResponse, onConnectivityProblem);
                    while (retry.MoveNext()) {
                        yield return retry.Current;
                    }
                    yield break;
                } else if (apiCode == 1030) {
                    // Code 1030 carries the items. Each entry of the "items" array gives its
                    // "item_id" as the id and its "item" object as data, kept in array order.
                    int numItems = (response.serverResponse["items"] as ICollection).Count;
                    AptitudeResponse.Item[] responseItems = new AptitudeResponse.Item[numItems];
                    for (int i = 0; i < numItems; i++) {
                        int itemId = (int)response.serverResponse["items"][i]["item_id"];
                        JsonData data = response.serverResponse["items"][i]["item"];
                        responseItems[i] = new AptitudeResponse.Item(itemId, data);
                    }
                    IEnumerator success = onResponse(new AptitudeResponse(BaseAptitudeResponse.Type.Success, response.httpStatusCode, apiCode, responseItems));
                    while (success.MoveNext()) {
                        yield return success.Current;
                    }
                    yield break;
                } else if (apiCode == 1031) {
                    IEnumerator success = onResponse(new AptitudeResponse(BaseAptitudeResponse.Type.Success, response.httpStatusCode, apiCode, new AptitudeResponse.Item[] { }));
                    while (success.MoveNext()) {
                        yield return success.Current;
                    }
                    yield break;
                } else {
                    MetricsApiUtils.FormatAndLogError(String.Format("API error code from server after {0} attempts", attemptCount), response);
                    IEnumerator en = onResponse(new AptitudeResponse(BaseAptitudeResponse.Type.CriticalServerError, response.httpStatusCode, apiCode, null));
                    while (en.MoveNext()) {
                        yield return en.Current;
                    }
                    yield break;
                }
            }
        }
    }

    /// <summary>
    /// Result category plus the HTTP status of the reply that produced it; a status of zero or less
    /// means no reply arrived.
    /// </summary>
    public class BaseAptitudeResponse
    {
        public enum Type
        {
            Success,
            CriticalServerError,
            TransientServerError,
            ConnectivityError
        };

        public readonly Type type;
        public readonly long httpStatus;

        public BaseAptitudeResponse(Type type, long httpStatus)
        {
            this.type = type;
            this.httpStatus = httpStatus;
        }
    }

    /// <summary>
    /// items is null for error results and an empty array for successes without items. apiCode is
    /// null when GetApiCode found none.
    /// </summary>
    public class AptitudeResponse : BaseAptitudeResponse
    {
        public readonly Item[] items;
        public readonly int? apiCode;

        public AptitudeResponse(Type type, long httpStatus, int? apiCode, Item[] items) : base(type, httpStatus) {
            this.apiCode = apiCode;
            this.items = items;
        }

        public class Item
        {
            public readonly int id;
            public readonly JsonData data;

            public Item(int id, JsonData data) {
                this.id = id;
                this.data = data;
            }
        }
    }

    /// <summary>
    /// bytes holds the downloaded PNG on success and may hold partial content on a connectivity
    /// error. It is null on CriticalServerError.
    /// </summary>
    public class AptitudeImageResponse : BaseAptitudeResponse
    {
        public readonly byte[] bytes;

        public AptitudeImageResponse(Type type, long httpStatus, byte[] bytes = null) : base(type, httpStatus) {
            this.bytes = bytes;
        }

    }
}
