/*
 * Sends web requests through InternetRequestExecutor in three ways: behind a modal progress dialog
 * fed by a background worker, as a task whose result reaches a callback on the UI dispatcher, or
 * as a plain synchronous call. The dialog path shares static fields between the calling thread,
 * the worker and the dialog's timer callback. Each WSRequest call raises a generation counter, and
 * a worker writes those fields only while its own generation is still current. ParseResponse sorts
 * the results of the other two paths. Every successful path copies the response stream into a
 * MemoryStream, then rewinds the original when caching is allowed and closes it otherwise.
 */
using Eagle.Core.Communication;
using SolmeNex.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SolmeNex.DataExchange
{
    public class WebRequestManager
    {

        #region web request background

        /// <summary>
        /// Error text from the worker. If it is not empty, WSRequest reports failure even when
        /// completion was flagged.
        /// </summary>
        private static String _request_exceptionText = "";
        private static String _request_result = "";
        private static System.IO.Stream _request_result_stream = null;
        /// <summary>
        /// Set by the worker once the request has ended, whether it succeeded or failed. ReadInfo
        /// reads it on each callback, and WSRequest uses it to tell a finished request from a
        /// cancelled one.
        /// </summary>
        private static Boolean _request_IsDataReadCompleted = false;
        /// <summary>
        /// Guards the shared fields; a worker writes them only while its generation is current.
        /// </summary>
        private static readonly object _request_lock = new object();
        /// <summary>
        /// Raised by each WSRequest call, so a worker left over from an earlier, cancelled call can
        /// find out that it is stale.
        /// </summary>
        private static int _request_generation = 0;
        /// <summary>
        /// Thread-static, so each worker thread carries the generation its DoWork handler gave it
        /// just before WSRequestBackground runs.
        /// </summary>
        [ThreadStatic]
        private static int _request_worker_generation;

        /// <summary>
        /// Runs on the worker thread. A transport failure appends to the error text. A non-success
        /// InternetRequestError, or response text containing "Cannot execute command", replaces the
        /// error text. Any other response stores its text and stream as the result.
        /// </summary>
        private void WSRequestBackground(RequestParams reqParams, string actionType, bool allowCache, string sessionUID)
        {
            try
            {
                // Read once, so that each later check compares against the same value.
                var generation = _request_worker_generation;
                reqParams.AllowCache = allowCache;
                lock (_request_lock)
                {
                    if (generation == _request_generation)
                        _request_exceptionText = "";
                }

                InternetRequest request = null;
                // When no session is found for the UID, the request is sent without one.
                var session = ZenraRel.GetSesssion(sessionUID);
                if (session == null)
                    request = Eagle.Core.Communication.InternetRequestExecutor.Execute(reqParams);
                else
                    request = Eagle.Core.Communication.InternetRequestExecutor.Execute(reqParams, session);

                lock (_request_lock)
                {
                // A newer WSRequest call has started, so this worker leaves the shared result,
                // error and completion flag untouched.
                if (generation != _request_generation)
                    return;
                if (request.WebExceptionStatus != System.Net.WebExceptionStatus.Success)
                {
                    _request_exceptionText += "Exception on send request: " + actionType + Environment.NewLine;
                    _request_exceptionText += request.ErrorText + Environment.NewLine;
                }
                else
                {
                    if (request.Error != InternetRequestError.Success)
                        _request_exceptionText = "Exception on " + actionType + ": " + request.ResponseText;
                    else
                        if (request.ResponseText.IndexOf("Cannot execute command") >= 0)
                        _request_exceptionText = "Exception on " + actionType + ": " + request.ResponseText;
                    else
                    {
                        _request_result = request.ResponseText;
                        _request_result_stream = request.ResponseStream;
                    }
                }
                // Completion is flagged for every outcome, error or success, so the waiting dialog
                // can see that the request is done.
                _request_IsDataReadCompleted = true;
                }
            }
            catch (Exception ex)
            {
                lock (_request_lock)
                {
                    // The local generation is out of scope in the catch, so the thread-static copy
                    // is compared instead.
                    if (_request_worker_generation == _request_generation)
                    {
                        _request_IsDataReadCompleted = true;
                        _request_exceptionText += ex.Message;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Blocks the caller behind a progress dialog while a BackgroundWorker runs the request. It
        /// then turns the shared fields into a WebRequestResult.
        /// </summary>
        public WebRequestResult WSRequest(RequestParams reqParams, string actionType, bool allowCache, string sessionUID = "")
        {

            int generation;
            lock (_request_lock)
            {
                // Starts a new generation and clears the flag, error and result. This stops output
                // from a cancelled earlier call being read as this call's outcome.
                generation = ++_request_generation;
                _request_IsDataReadCompleted = false;
                _request_exceptionText = "";
                _request_result = "";
            }

            // Cancel is the only button. The callback timer makes the dialog call ReadInfo again
            // and again, which is how it sees that the worker has finished.
            var options = new TaskDialogInterop.TaskDialogOptions
            {
                Owner = Utils.ActiveWindow,
                Title = actionType + "...",
                MainInstruction = "Request for " + actionType + " in progress...",
                CustomButtons = new string[] { "&Cancel" },
                AllowDialogCancellation = false,
                ShowProgressBar = true,
                EnableCallbackTimer = true,
                Callback = new TaskDialogInterop.TaskDialogCallback(ReadInfo)
            };

            var bw = new BackgroundWorker();
            DoWorkEventHandler doWorkHandler = null;

            doWorkHandler = (object o, DoWorkEventArgs args) =>  {

                bw.DoWork -= doWorkHandler;
                // Must come before the call, because WSRequestBackground reads this thread-static
                // value on the same thread.
                _request_worker_generation = generation;
                WSRequestBackground(reqParams, actionType, allowCache, sessionUID);
            };

            bw.DoWork += doWorkHandler;

            RunWorkerCompletedEventHandler bwCompletedHandler = null;

            bwCompletedHandler = (object s, RunWorkerCompletedEventArgs e) =>
            {
                // The handler removes itself and disposes the worker once the work has ended.
                bw.RunWorkerCompleted -= bwCompletedHandler;
                bw.Dispose();
            };

            try
            {
                bw.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                // If the worker cannot be started, it is disposed and the exception is rethrown to
                // the caller.
                bw.Dispose();
                throw ex;
            }

            // Blocks until ReadInfo returns true or the user presses Cancel; the worker is not
            // stopped on cancel and keeps writing the shared fields until the next call starts.
            var result = TaskDialogInterop.TaskDialog.Show(options);

            bw.DoWork -= doWorkHandler;
            bw.Dispose();

            WebRequestResult stringResult = new WebRequestResult();
            // Completion not flagged means the dialog was cancelled. Any error text the worker had
            // already written takes priority over the generic cancel message.
            if (!_request_IsDataReadCompleted) // canceled?
            {
                if (!String.IsNullOrEmpty(_request_exceptionText))
                {
                    stringResult.Error = _request_exceptionText;
                    stringResult.IsFailed = true;
                }
                else
                {
                    stringResult.Error = "Request was cancelled";
                    stringResult.IsFailed = true;
                }
            }
            else if (!String.IsNullOrEmpty(_request_exceptionText))
            {
                stringResult.Error = _request_exceptionText;
                stringResult.IsFailed = true;
            }
            else {
                // create copy of stream
                var stream = new System.IO.MemoryStream();
                // The copy is returned with its position at the end, where CopyTo left it.
                _request_result_stream.CopyTo(stream);
                // When caching is allowed, the original stream is rewound so it can be read again.
                // Otherwise it is closed once it has been copied.
                if (allowCache)
                    _request_result_stream.Position = 0;
                else
                    _request_result_stream.Close();
                var result1 = new WebRequestResult
                {
                    Result = _request_result,
                    ResultStream = stream,
                };

                // Success returns here, so the reset below runs only for failed or cancelled
                // calls.
                return result1;
            }

            _request_result_stream = null; 
            _request_result = "";
            _request_exceptionText = "";

            return stringResult;
        }
        /// <summary>
        /// Returns the worker's completion flag. When notification args are present, it marks them
        /// as a timer tick.
        /// </summary>
        protected bool ReadInfo(TaskDialogInterop.IActiveTaskDialog dialog, TaskDialogInterop.VistaTaskDialogNotificationArgs args, object callbackData)
        {
            var result = _request_IsDataReadCompleted;

            if (args != null)
                args.Notification = TaskDialogInterop.VistaTaskDialogNotification.TimerTick;

            return result;
        }
        /// <summary>
        /// Runs WSRequestSync on the thread pool and returns at once. The two continuations, one
        /// for a faulted task and one for a completed task, both invoke OnExecuted on the UI
        /// dispatcher.
        /// </summary>
        public void WSRequestAsync(RequestParams reqParams, string actionType, Action<WebRequestResult> OnExecuted, bool allowCache, string sessionUID = "")
        {
            var cts = new CancellationTokenSource();
            var token = cts.Token;
            var task = Task.Run(() => WSRequestSync(reqParams, actionType, allowCache, sessionUID), token);
            // Report errors
            task.ContinueWith(t =>
                  //Execute action on UI thread
                  Application.Current.Dispatcher.Invoke(() =>
                  {
                      // The token source is disposed on the UI thread. Setting it to null
                      // afterwards stops a second dispose.
                      if (cts != null)
                      {
                          cts.Dispose();
                          cts = null;
                      }
                      OnExecuted.Invoke(new WebRequestResult()
                      {
                          Error = GetInnerException(t.Exception).Message,
                          IsFailed = true
                      });
                  }), TaskContinuationOptions.OnlyOnFaulted);

            task.ContinueWith(t =>
                  //Execute action on UI thread
                  Application.Current.Dispatcher.Invoke(() =>
                  {
                      if (cts != null)
                      {
                          cts.Dispose();
                          cts = null;
                      }
                      OnExecuted.Invoke(t.Result);
                  }), TaskContinuationOptions.OnlyOnRanToCompletion);
        }
        /// <summary>
        /// Follows InnerException down to the deepest one. For example, an AggregateException
        /// wrapping an InvalidOperationException wrapping an IOException returns the IOException.
        /// </summary>
        private static Exception GetInnerException(Exception ex)
        {
            if (ex.InnerException == null)
                return ex;
            return GetInnerException(ex.InnerException);
        }
        /// <summary>
        /// Same request flow as the dialog path, but on the calling thread and with no shared
        /// state. Any exception from the session lookup or the execution becomes a failed result
        /// carrying its message.
        /// </summary>
        public WebRequestResult WSRequestSync(RequestParams reqParams, string actionType, bool allowCache, string sessionUID = "")
        {
            try
            {
                InternetRequest request = null;
                var session = ZenraRel.GetSesssion(sessionUID);
                reqParams.AllowCache = allowCache;
                if (session == null)
                    request = Eagle.Core.Communication.InternetRequestExecutor.Execute(reqParams);
                else
                    request = Eagle.Core.Communication.InternetRequestExecutor.Execute(reqParams, session);

                return ParseResponse(reqParams, request, actionType);
            }
            catch (Exception ex)
            {
                return new WebRequestResult()
                {
                    Error = ex.Message,
                    IsFailed = true
                };
            }
        }
        /// <summary>
        /// Checks run in a fixed order: transport status, then the request error code, then the
        /// "Cannot execute command" text, then for SQL an embedded ERROR element. Only a response
        /// that passes every check becomes a successful result.
        /// </summary>
        private WebRequestResult ParseResponse(RequestParams reqParams, InternetRequest request, string actionType)
        {
            if (request.WebExceptionStatus != System.Net.WebExceptionStatus.Success)
            {
                return new WebRequestResult()
                {
                    Error = "Exception on send request: " + actionType + Environment.NewLine + request.ErrorText + Environment.NewLine,
                    IsFailed = true
                };
            }
            else
            {
                if (request.Error != InternetRequestError.Success)
                    return new WebRequestResult()
                    {
                        Error = "Exception on " + actionType + ": " + request.ResponseText,
                        IsFailed = true
                    };
                if (request.ResponseText.IndexOf("Cannot execute command") >= 0)
                    return new WebRequestResult()
                    {
                        Error = "Exception on " + actionType + ": " + request.ResponseText,
                        IsFailed = true
                    };
            }
            // For SQL, the lazy pattern captures the first ERROR element's content. For example,
            // "<ERROR>bad column</ERROR>" yields the error text "bad column" between two newlines.
            if (actionType == "SQL")
            {
                Regex regex = new Regex(@"<ERROR>([\s\S]*?)</ERROR>");
                var match = regex.Match(request.ResponseText);
                if (match.Success && match.Groups.Count == 2)
                {
                    return new WebRequestResult()
                    {
                        Error = "Exception on send request: " + actionType + Environment.NewLine + match.Groups[1].ToString() + Environment.NewLine,
                        IsFailed = true
                    };
                }
            }

            // create copy of stream
            var stream = new System.IO.MemoryStream();
            request.ResponseStream.CopyTo(stream);
            if (reqParams.AllowCache)
                request.ResponseStream.Position = 0;
            else
                request.ResponseStream.Close();
            var result = new WebRequestResult
            {
                Result = request.ResponseText,
                ResultStream = stream,
            };
            return result;
        }

    }

}
