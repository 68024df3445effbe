/*
 * Runs one aptitude level: it fetches items from the server, queues them, exposes one current item
 * at a time and collects answers keyed by item id. Begin or Resume must run first to load items.
 * Each Answer is also written to a local file so that Resume can restore it, and Advance submits
 * pending answers before moving to the next item. Submission runs as a single coroutine started
 * through coroutineStarter; it sends answers in batches and appends any items the server returns
 * to the queue. End flushes the remaining answers and deletes the file.
 */
using GameMetricsApi;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace GameCommon.Aptitude
{
    public class ItemBuffer<I, A> where I:class, IItem
    {
        #region Message Handling

        private delegate IEnumerator AnswerResponseHandler(AptitudeResponse response);

        /// <summary>
        /// Used by SubmitAndForget: only critical errors are shown, so background submission does
        /// not report connectivity problems.
        /// </summary>
        private readonly AnswerResponseHandler[] BACKGROUND_ERROR_HANDLERS;

        /// <summary>
        /// Used whenever the player waits on the network: critical errors end the level, and
        /// connectivity errors are reported every second time.
        /// </summary>
        private readonly AnswerResponseHandler[] FOREGROUND_ERROR_HANDLERS;

        #endregion

        #region Members

        private int _itemNumber;
        private int _totalItems;
        private I _currentItem;
        /// <summary>
        /// Parsed items not yet shown, in server order; TakeCurrentItem dequeues from the front.
        /// </summary>
        private IList<I> itemQueue = new List<I>();
        /// <summary>
        /// Answers not yet confirmed as sent, keyed by item id; SubmitAnswers removes entries only
        /// after their request completes.
        /// </summary>
        private IDictionary<int, A> answersDict = new Dictionary<int, A>();
        private string levelId;
        private IAPI api;
        private ErrorShower errorShower;
        private TitleScreenReturner titleScreenReturner;
        private IItemFactory<I, A> itemFactory;
        /// <summary>
        /// Non-null while a SubmitAnswers coroutine is running; it stops a second one from starting
        /// and is what SubmitUntilAllSent waits on.
        /// </summary>
        private YieldInstruction submissionInProgress = null;
        private Func<IEnumerator, YieldInstruction> coroutineStarter;
        /// <summary>
        /// Counts connectivity errors since the last request began; ShowConnectivityErrorResponse
        /// uses it to show only every second error.
        /// </summary>
        private int consecutiveConnectivityErrors = 0;
        /// <summary>
        /// The handler set HandleErrorResponse runs; it is replaced before each request, so the
        /// latest caller decides how errors are shown.
        /// </summary>
        private AnswerResponseHandler[] errorResponseHandlers;
        private string supportEmail;
        private Action onConnectivityProblem;

        #endregion

        #region Constructor

        public ItemBuffer(
            IAPI api,
            string levelId,
            ErrorShower errorShower,
            TitleScreenReturner titleScreenReturner,
            Func<IEnumerator, YieldInstruction> coroutineStarter,
            IItemFactory<I, A> itemFactory,
            int itemNumber,
            int totalItems,
            string supportEmail,
            Action onConnectivityProblem = null)
        {
            this.api = api;
            this.levelId = levelId;
            this.errorShower = errorShower;
            this.titleScreenReturner = titleScreenReturner;
            this.coroutineStarter = coroutineStarter;
            this.itemFactory = itemFactory;

            _itemNumber = itemNumber;
            _totalItems = totalItems;
            _currentItem = null;

            this.supportEmail = supportEmail;
            // A null callback is replaced with a no-op, so it can be passed on without null
            // checks.
            this.onConnectivityProblem = onConnectivityProblem ?? (() => { });

            BACKGROUND_ERROR_HANDLERS = new AnswerResponseHandler[]
            {
                ShowCriticalErrorResponseAndQuit,
            };

            FOREGROUND_ERROR_HANDLERS = new AnswerResponseHandler[]
            {
                ShowCriticalErrorResponseAndQuit,
                ShowConnectivityErrorResponse,
            };
        }

        #endregion

        #region Public Accessors

        public int itemNumber
        {
            get { return _itemNumber; }
        }

        public I currentItem
        {
            get { return _currentItem; }
        }

        public bool itemsCompleted
        {
            // True once no item is left or the counter reaches the total; with totalItems 10,
            // itemNumber 10 counts as completed even if items remain queued.
            get { return _currentItem == null || !(_itemNumber < totalItems); }
        }

        public bool isLastItem
        {
            // itemNumber counts from zero here: with totalItems 10, this is true from itemNumber 9
            // onward.
            get { return _itemNumber >= _totalItems - 1; }
        }

        public int totalItems
        {
            get { return _totalItems; }
        }

        #endregion

        #region Public methods

        public IEnumerator Begin()
        {
            consecutiveConnectivityErrors = 0;

            AptitudeResponse.Item[] responseItems = null;
            // Set before the request because HandleErrorResponse reads this field while the
            // request runs.
            errorResponseHandlers = FOREGROUND_ERROR_HANDLERS;
            // HandleErrorResponse and a lambda that stores the returned items are passed to the
            // request; the items are parsed only after it finishes.
            var r = MetricsApiUtils.StartAptitudeLevel(
                api,
                levelId,
                CoroutineUtils.AsDelegatingCoroutine<AptitudeResponse>(HandleErrorResponse, response => { responseItems = response.items; }),
                onConnectivityProblem);

            while (r.MoveNext())
            {
                yield return r.Current;
            }

            r = HandleItems(responseItems);

            while (r.MoveNext())
            {
                yield return r.Current;
            }

            // Runs after the queue is filled; if nothing parsed, currentItem stays null and
            // itemsCompleted is true.
            TakeCurrentItem();
        }

        public IEnumerator Resume()
        {
            consecutiveConnectivityErrors = 0;

            AptitudeResponse.Item[] items = null;
            errorResponseHandlers = FOREGROUND_ERROR_HANDLERS;
            var r = MetricsApiUtils.ResumeAptitudeLevel(
                api,
                levelId,
                CoroutineUtils.AsDelegatingCoroutine<AptitudeResponse>(HandleErrorResponse, response => { items = response.items; }),
                onConnectivityProblem);

            while (r.MoveNext())
            {
                yield return r.Current;
            }

            r = HandleItems(items);

            while (r.MoveNext())
            {
                yield return r.Current;
            }

            TakeCurrentItem();

            // Stored answers are loaded only after the new items are queued, so
            // AnswerBufferedItems can walk from the current item past those already answered.
            ReadAnswersFromFilesystem();

            r = AnswerBufferedItems();

            while (r.MoveNext())
            {
                yield return r.Current;
            }
        }

        public void Answer(A answer)
        {
            // Keyed by item id, so answering the same item again overwrites the earlier answer;
            // the whole dictionary is rewritten to file each time so that a restart can recover
            // it.
            answersDict[_currentItem.idValue] = answer;
            WriteAnswersToFilesystem();
        }

        public IEnumerator Advance()
        {
            // Three cases: on the last item, wait until every answer is sent; with an empty queue,
            // wait until more items arrive; otherwise submit in the background and move on at
            // once.
            if (_itemNumber >= totalItems - 1 || currentItem == null) // last item or no item... Actually this should never be called when we have no item, but we do it just in case.
            {
                var submitter = SubmitUntilAllSent();
                while (submitter.MoveNext())
                {
                    yield return submitter.Current;
                }
            } 
            else if (itemQueue.Count == 0)
            {
                var submitter = SubmitUntilItems();
                while (submitter.MoveNext())
                {
                    yield return submitter.Current;
                }
            }
            else
            {
                SubmitAndForget();
            }

            // The counter advances after whichever submission path ran, so it also moves past the
            // last item, which makes itemsCompleted true.
            _itemNumber++;
            TakeCurrentItem();
            yield break;
        }

        public IEnumerator End()
        {
            // Submission is skipped when nothing is pending, but the file is deleted either way.
            if (answersDict.Count > 0)
            {
                var e = SubmitUntilAllSent();
                while (e.MoveNext())
                {
                    yield return e.Current;
                }
            }

            DeleteAnswersOnFilesystem();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Parse failures are logged and turned into null so that HandleItems can show its error
        /// and stop.
        /// </summary>
        private I WrappedParseSequenceCall(AptitudeResponse.Item item)
        {
            try
            {
                return itemFactory.FromResponseItem(item);
            }
            catch (ItemParseException ex)
            {
                Debug.LogErrorFormat("Error parsing item: {0}", ex);
                return null;
            }
        }

        /// <summary>
        /// Moves the front of the queue into currentItem, or sets it to null when the queue is
        /// empty.
        /// </summary>
        private void TakeCurrentItem()
        {
            if (itemQueue.Count > 0)
            {
                _currentItem = itemQueue[0];
                itemQueue.RemoveAt(0);
            }
            else
            {
                _currentItem = null;
            }
        }

        #endregion

        #region Answer serialisation

        private const string ANSWERS_FILENAME = ".answers";

        private void WriteAnswersToFilesystem()
        {
            // File layout: an object with session_key, level_id and an answers map from item id,
            // as a string because JSON object keys are strings, to the factory's answer string.
            var answersJson = new JsonData();
            answersJson["session_key"] = new JsonData(api.sessionKey);
            answersJson["level_id"] = new JsonData(levelId);

            var answersDictJson = new JsonData();
            
            foreach (var kv in answersDict)
            {
                answersDictJson[kv.Key.ToString()] = new JsonData(itemFactory.AnswerToString(kv.Value));
            }
            answersJson["answers"] = answersDictJson;
            
            // File.Create replaces any previous file, so it always holds the full current answer
            // set.
            string filePath = System.IO.Path.Combine(DeviceUtils.GetDataDirectory(), ANSWERS_FILENAME);
            try
            {
                using (var stream = new StreamWriter(File.Create(filePath)))
                {
                    JsonMapper.ToJson(answersJson, new JsonWriter(stream));
                }
            }
            catch (Exception ex)
            {
                // File-system failures are only logged, so the answers stay in memory and can
                // still be submitted; any other exception is rethrown.
                if (ex is IOException || ex is UnauthorizedAccessException || ex is System.IO.IsolatedStorage.IsolatedStorageException)
                {
                    Debug.LogErrorFormat("Failed to write answers file: {0}", ex.ToString());
                }
                else
                {
                    throw;
                }
            }
        }

        private void ReadAnswersFromFilesystem()
        {
            string filePath = System.IO.Path.Combine(DeviceUtils.GetDataDirectory(), ANSWERS_FILENAME);

            JsonData answersJson = null;
            try
            {
                // With no file, answersDict is left as it was.
                if (!File.Exists(filePath))
                {
                    return;
                }

                using (var stream = new StreamReader(File.OpenRead(filePath)))
                {
                    answersJson = JsonMapper.ToObject(new JsonReader(stream));
                }
            }
            catch (Exception ex)
            {
                // Unreadable or malformed files are logged and ignored, leaving answersDict
                // unchanged.
                if (ex is JsonException || ex is UnauthorizedAccessException || ex is IOException || ex is System.IO.IsolatedStorage.IsolatedStorageException)
                {
                    Debug.LogErrorFormat("Failed to read answers file: {0}", ex.ToString());
                    return;
                }
                else
                {
                    throw;
                }
            }

            var answers = new Dictionary<int, A>();

            try
            {
                JsonUtils.ExpectDictionary(answersJson);

                // A file written for another session or level contributes nothing, so answers
                // stays empty and still replaces answersDict at the end.
                if (JsonUtils.ExpectStringProperty(answersJson, "session_key") == api.sessionKey &&
                    JsonUtils.ExpectStringProperty(answersJson, "level_id") == levelId)
                {
                    var answersDict = JsonUtils.ExpectDictionaryProperty(answersJson, "answers");
                    foreach (DictionaryEntry kv in answersDict)
                    {
                        // Each key is parsed back to an int item id and each value through
                        // AnswerFromString; one bad entry aborts the whole load through the catch
                        // below.
                        answers[int.Parse((string)kv.Key)] = itemFactory.AnswerFromString(JsonUtils.ExpectString((JsonData)kv.Value));
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex is JsonContentException || ex is FormatException || ex is OverflowException || ex is ItemParseException)
                {
                    Debug.LogErrorFormat("Failed to parse answers file: {0}", ex.ToString());
                    return;
                }
                else
                {
                    throw;
                }
            }

            // Assigned only after every entry parsed, so a partly bad file never leaves a
            // half-loaded dictionary.
            answersDict = answers;
        }

        private void DeleteAnswersOnFilesystem()
        {
            string filePath = System.IO.Path.Combine(DeviceUtils.GetDataDirectory(), ANSWERS_FILENAME);

            if (File.Exists(filePath))
            {
                try
                {
                    File.Delete(filePath);
                }
                catch (Exception ex)
                {
                    if (ex is UnauthorizedAccessException || ex is IOException || ex is System.IO.IsolatedStorage.IsolatedStorageException)
                    {
                        Debug.LogErrorFormat("Failed to delete answers file: {0}", ex.ToString());
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// After Resume, skips forward past items that already have stored answers. Example: stored
        /// answers for items 5 and 6, current item 5, queue [6, 7]: 5 and 6 are kept and passed,
        /// and 7 becomes current with answersDict reduced to {5, 6}. If the queue runs out while
        /// passing answered items, the kept answers are submitted and waited on, which can queue
        /// more items through SubmitAnswers, and the walk continues.
        /// </summary>
        private IEnumerator AnswerBufferedItems()
        {
            var validAnswerSet = new Dictionary<int, object>();  // itemIds of answers we will keep rather than delete

            while (currentItem != null && answersDict.ContainsKey(currentItem.idValue))
            {
                validAnswerSet[currentItem.idValue] = null;
                if (itemQueue.Count < 1)
                {
                    // Answer now and clear all other answers

                    RemoveOtherAnswers(validAnswerSet.Keys);
                    // Cleared because SubmitUntilAllSent removes these answers once sent, and
                    // RemoveOtherAnswers indexes answersDict for every id it keeps.
                    validAnswerSet.Clear();

                    var submitter = SubmitUntilAllSent();
                    while (submitter.MoveNext())
                    {
                        yield return submitter.Current;
                    }
                }
                _itemNumber++;
                TakeCurrentItem();
            }

            // Stored answers for items not reached by the walk are discarded.
            RemoveOtherAnswers(validAnswerSet.Keys);
        }

        /// <summary>
        /// Rebuilds answersDict with only the given ids; each id must already be in answersDict,
        /// which callers ensure by checking ContainsKey first.
        /// </summary>
        private void RemoveOtherAnswers(ICollection<int> itemIdsToKeep)
        {
            IDictionary<int, A> newAnswerDict = new Dictionary<int, A>();
            foreach (int itemId in itemIdsToKeep)
            {
                newAnswerDict[itemId] = answersDict[itemId];
            }
            answersDict = newAnswerDict;
        }

        #endregion


        #region Networking Implementation


        #region Loading


        /// <summary>
        /// Parses server items into the queue, after dropping ones already known. On the first item
        /// that fails to parse, it shows an error with a support message, returns to the title
        /// screen and stops; items parsed before it stay queued.
        /// </summary>
        private IEnumerator HandleItems(AptitudeResponse.Item[] items)
        {
            items = RemoveReSentItems(items);
            foreach (var item in items)
            {
                var parsed = WrappedParseSequenceCall(item);
                if (parsed == null)
                {
                    Debug.LogErrorFormat("Failed to parse aptitude item {0}", item.data.ToJson());

                    string supportText = !string.IsNullOrEmpty(supportEmail) ? string.Format(I18n._("msg", "An error has occurred (code L{0}). Please contact support on {1}", false), "004", supportEmail) : string.Format(I18n._("msg", "An error has occurred (code L{0}). Please contact the support email address provided in your invitation.", false), "004");
                    var finalErrorAppender = errorShower(supportText);
                    while (finalErrorAppender.MoveNext())
                    {
                        yield return finalErrorAppender.Current;
                    }

                    var returnToTitle = titleScreenReturner();
                    while (returnToTitle.MoveNext())
                    {
                        yield return returnToTitle.Current;
                    }

                    yield break;
                }
                itemQueue.Add(parsed);
            }
        }


        #endregion


        #region Submission

        /// <summary>
        /// Loops until no answers remain: each pass sends a snapshot of all pending answers,
        /// removes only the ids it sent, and queues any items in the response. Answers added while
        /// a request is in flight are therefore sent in the next pass.
        /// </summary>
        private IEnumerator SubmitAnswers()
        {
            yield return null; // so that StartAnswerSubmission stores this coroutine before it ends (it may need no wait)
            while (answersDict.Count > 0)
            {
                var answerStringDict = new Dictionary<int, string>();
                foreach (var kv in answersDict)
                {
                    answerStringDict[kv.Key] = itemFactory.AnswerToString(kv.Value);
                }
                consecutiveConnectivityErrors = 0;  // We have initiated a new request, so the consecutive again resets, otherwise we might not be re-requesting anywhere near as often.
                AptitudeResponse response = null;
                var submitter = MetricsApiUtils.SubmitAptitudeItemAnswers(
                    api,
                    levelId,
                    answerStringDict,
                    CoroutineUtils.AsDelegatingCoroutine<AptitudeResponse>(HandleErrorResponse, r => response = r),
                    onConnectivityProblem);
    
                while (submitter.MoveNext())
                {
                    yield return submitter.Current;
                }

                foreach (int itemId in answerStringDict.Keys)
                {
                    answersDict.Remove(itemId);
                }

                submitter = HandleItems(response.items);
                while (submitter.MoveNext())
                {
                    yield return submitter.Current;
                }
            }

            // Clearing this lets a later StartAnswerSubmission start a new coroutine and ends the
            // wait in SubmitUntilItems.
            submissionInProgress = null;
        }

        private void StartAnswerSubmission(AnswerResponseHandler[] errorResponseHandlers)
        {
            // The handler set is replaced even if a submission is already running, so a foreground
            // caller makes a running background submission report connectivity errors too.
            this.errorResponseHandlers = errorResponseHandlers;
            if (submissionInProgress == null)
            {
                // This assignment happens only after SubmitAnswers reaches its first yield, which
                // is why that coroutine yields once before checking for answers.
                submissionInProgress = coroutineStarter(SubmitAnswers());
            }
        }

        private void SubmitAndForget()
        {
            StartAnswerSubmission(BACKGROUND_ERROR_HANDLERS);
        }

        private IEnumerator SubmitUntilAllSent()
        {
            StartAnswerSubmission(FOREGROUND_ERROR_HANDLERS);
            // The caller waits on the running submission's instruction, that is until all pending
            // answers, including ones added meanwhile, are sent.
            yield return submissionInProgress;
        }

        private IEnumerator SubmitUntilItems()
        {
            StartAnswerSubmission(FOREGROUND_ERROR_HANDLERS);
            // Resumes as soon as a response has queued an item, even if answers remain to send, or
            // when submission ends without new items.
            yield return new WaitUntil(() => itemQueue.Count > 0 || submissionInProgress == null);
        }

        #endregion

        #region Common Error Handlers

        private IEnumerator ShowCriticalErrorResponseAndQuit(AptitudeResponse response)
        {
            if (response.type == BaseAptitudeResponse.Type.CriticalServerError)
            {
                // The code uses the API code when present and otherwise the HTTP status: apiCode
                // 12 gives "A12", and no API code with status 500 gives "H500".
                var code = response.apiCode.HasValue ? string.Format("A{0}", response.apiCode) : string.Format("H{0}", response.httpStatus);

                string supportText = !string.IsNullOrEmpty(supportEmail) ? string.Format(I18n._("msg", "An error has occurred (code {0}). Please contact support on {1}.", false), code, supportEmail) : string.Format(I18n._("msg", "An error has occurred (code {0}). Please contact the support email address provided in your invitation.", false), code);
                var finalErrorAppender = errorShower(supportText);
                while (finalErrorAppender.MoveNext())
                {
                    yield return finalErrorAppender.Current;
                }

                var returnToTitle = titleScreenReturner();
                while (returnToTitle.MoveNext())
                {
                    yield return returnToTitle.Current;
                }
            }
        }

        /// <summary>
        /// Counts connectivity errors and shows the message every second one: errors 1 and 3 are
        /// silent, while errors 2 and 4 show it and reset the count.
        /// </summary>
        private IEnumerator ShowConnectivityErrorResponse(AptitudeResponse response)
        {
            if (response.type == BaseAptitudeResponse.Type.ConnectivityError)
            {
                ++consecutiveConnectivityErrors;

                if (consecutiveConnectivityErrors >= 2)
                {
                    consecutiveConnectivityErrors = 0;
                    
                    IEnumerator e = errorShower(I18n._("msg", "Please check your internet connection", false));
                    while (e.MoveNext())
                    {
                        yield return e.Current;
                    }
                }
            }
        }

        #endregion

        #endregion


        /// <summary>
        /// Runs every handler in the current set in order; each handler checks the response type
        /// itself, so only the matching one acts.
        /// </summary>
        private IEnumerator HandleErrorResponse(AptitudeResponse response)
        {
            foreach (var responseHandler in errorResponseHandlers)
            {
                var r = responseHandler(response);
                while (r.MoveNext())
                {
                    yield return r.Current;
                }
            }
        }


        /// <summary>
        /// Drops server items whose ids are already answered, current or queued, so a resent item
        /// is not shown twice; the dictionary is used as a set of ids.
        /// </summary>
        private AptitudeResponse.Item[] RemoveReSentItems(AptitudeResponse.Item[] items)
        {
            var itemIds = new Dictionary<int, object>();
            foreach (int ii in answersDict.Keys)
            {
                itemIds[ii] = null;
            }
            if (currentItem != null)
            {
                itemIds[currentItem.idValue] = null;
            }
            foreach (IItem item in itemQueue)
            {
                itemIds[item.idValue] = null;
            }

            IList<AptitudeResponse.Item> newItems = new List<AptitudeResponse.Item>();
            foreach (var item in items)
            {
                if (itemIds.ContainsKey(item.id))
                {
                    continue;
                }
                newItems.Add(item);
            }

            return newItems.ToArray();      
        }
    }
}
