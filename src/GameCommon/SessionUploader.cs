using System;
using System.Collections;
using System.IO;
using GameMetricsApi;

namespace GameCommon
{
    // Uploads sessions, keeping each one in a file of dataDirectory until the server has taken it.
    public class SessionUploader
    {
        public enum Result
        {
            Success,
            ConnectivityError,
            ServerError
        }

        // dataDirectory may be the data root, which holds other files too.
        private const string SAVED_SESSION_FILENAME_FORMAT = "unsent_session_{0:D19}.json";
        private const string SAVED_SESSION_FILENAME_PATTERN = "unsent_session_*.json";

        private readonly IAPI api;
        private readonly string dataDirectory;
        private readonly ISessionData sessionData;
        private readonly Action onConnectivityProblem;

        // sessionData: the session to upload; null means the API's current one (its events are then cleared from the API).
        public SessionUploader(IAPI api, string dataDirectory, ISessionData sessionData, Action onConnectivityProblem)
        {
            this.api = api;
            this.dataDirectory = dataDirectory;
            this.sessionData = sessionData;
            this.onConnectivityProblem = onConnectivityProblem;
        }

        public bool uploadSuccessful { get; private set; }

        public Result uploadResult { get; private set; }

        public INetworkResponse lastFailureResponse { get; private set; }

        // Saves the session, then uploads it after any sessions saved before it.
        public IEnumerator UploadSession()
        {
            ISessionData session = sessionData;
            if (session == null)
            {
                session = api.currentSessionData;
                api.ClearSessionEvents();
            }
            string fileName = string.Format(SAVED_SESSION_FILENAME_FORMAT, DateTime.UtcNow.Ticks);
            File.WriteAllText(Path.Combine(dataDirectory, fileName), session.ToJson());
            IEnumerator upload = UploadSavedSessions();
            while (upload.MoveNext())
            {
                yield return upload.Current;
            }
        }

        // Uploads the saved sessions, oldest first, deleting each once uploaded; stops at the first failure.
        public IEnumerator UploadSavedSessions()
        {
            uploadSuccessful = true;
            uploadResult = Result.Success;
            foreach (string path in SavedSessionFiles())
            {
                INetworkResponse response = api.UploadSession(new SavedSession(File.ReadAllText(path)));
                while (!response.isFinished)
                {
                    yield return null;
                }
                if (!response.ok)
                {
                    uploadSuccessful = false;
                    lastFailureResponse = response;
                    uploadResult = response.httpStatusCode <= 0 ? Result.ConnectivityError : Result.ServerError;
                    if (uploadResult == Result.ConnectivityError && onConnectivityProblem != null)
                    {
                        onConnectivityProblem();
                    }
                    yield break;
                }
                File.Delete(path);
            }
        }

        public int CountSavedSessions()
        {
            return SavedSessionFiles().Length;
        }

        private string[] SavedSessionFiles()
        {
            string[] files = Directory.GetFiles(dataDirectory, SAVED_SESSION_FILENAME_PATTERN);
            Array.Sort(files, StringComparer.Ordinal);
            return files;
        }

        // A saved session: its upload body is the JSON as it was saved.
        private class SavedSession : SessionData, ISessionData
        {
            private readonly string json;

            public SavedSession(string json)
            {
                this.json = json;
            }

            public new string ToJson()
            {
                return json;
            }
        }
    }
}
