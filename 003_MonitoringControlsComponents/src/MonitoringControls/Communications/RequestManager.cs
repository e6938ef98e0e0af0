/*
 * Sends monitoring requests to a web service and returns the parsed answer data, either blocking
 * behind a progress dialog or in the background with a callback. WSRequest starts a background
 * worker that runs WSRequestBackground and then shows a cancellable progress dialog, whose timer
 * callback ReadInfo passes back the worker's completion flag. The worker, the dialog callback and
 * WSRequest share three static fields for the result, the error text and that flag. WSRequestAsync
 * runs on a thread-pool task and hands the answer, or the innermost exception message, to
 * OnExecuted on the UI dispatcher. Both paths end in ReadAnswer, which makes the service call and
 * parses the answer.
 */
using SolmeNex.Core;
using SolmeNex.DataExchange;
using MonitoringControls.Components;
using MonitoringControls.Data;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using TaskDialogInterop;

namespace MonitoringControls.Communications
{
   public class RequestManager : IRequestManager
   {
      /// <summary>
      /// Инициализирует новый экземпляр класса <see cref="RequestManager"/>.
      /// </summary>
      public RequestManager()
      {
      }
      #region Variables
      /// <summary>
      /// Shared by every instance: the worker writes the result, error text and flag, and WSRequest
      /// reads them after the dialog returns.
      /// </summary>
      private static string _request_exceptionText = "";
      private static string _request_result = "";
      private static bool _request_IsDataReadCompleted = false;
      #endregion //Variables

      #region Methods
      /// <summary>
      /// WSs the request background.
      /// </summary>
      /// <param name="parameters">The parameters.</param>
      /// <param name="request">The request.</param>
      /// <param name="actionType">Type of the action.</param>
      private void WSRequestBackground(string request, string parameters, string actionType, string sessionUID = "")
      {
         // A thrown exception also sets the completion flag, so WSRequest reports the appended
         // message instead of a cancellation.
         try
         {
            _request_exceptionText = "";
            // Requests sent to the rules host, or whose parameters contain "(mc2)", go through
            // WSWelriLor2's service. Everything else goes through WSWelriLor's.
            string servicePath = request.Contains("<sendTo>http://www.rules-host.example/default_ruleservice</sendTo>")
               || parameters.Contains("(mc2)") ? SolmeNex.DataExchange.EBS.WSWelriLor2.WebService : null;
            string handleException = "";
            _request_result = ReadAnswer(request, parameters, "base64Binary", servicePath, out handleException);
            _request_exceptionText = handleException;
            // Set only after the result and error text have been stored.
            _request_IsDataReadCompleted = true;
         }
         catch (Exception e)
         {
            _request_IsDataReadCompleted = true;
            _request_exceptionText += e.Message;
         }
      }

      /// <summary>
      /// Blocks the caller until the dialog closes. It returns the parsed answer and sets error to
      /// "" on success, or to the failure or cancellation text.
      /// </summary>
      public string WSRequest(string request, string parameters, string actionType, out string error, string sessionUID = "")
      {
         // Clears the shared state so values left by an earlier request are not reported for this
         // one.
         _request_IsDataReadCompleted = false;
         _request_exceptionText = "";
         _request_result = "";

         TaskDialogOptions options = new TaskDialogOptions();
         options.Owner = Utils.ActiveWindow;
         options.Title = actionType + "...";
         options.MainInstruction = "Request for " + actionType + " in progress...";
         options.CustomButtons = new string[] { "&Cancel" };
         // With dialog cancellation off, the custom Cancel button is the user's way to close the
         // dialog.
         options.AllowDialogCancellation = false;
         options.ShowProgressBar = true;
         // The callback timer makes the dialog call ReadInfo periodically while the request runs.
         options.EnableCallbackTimer = true;
         options.Callback += ReadInfo;

         // Create background worker
         BackgroundWorker bw = new BackgroundWorker();
         DoWorkEventHandler handler = null;
         handler = (o, args) =>
         {
            // The handler detaches itself before doing the work, so the worker holds no reference
            // to it afterwards.
            bw.DoWork -= handler;
            WSRequestBackground(request, parameters, actionType);
         };
         bw.DoWork += handler;

         // Cleanup when finished
         RunWorkerCompletedEventHandler bwCompletedHandler = null;
         bwCompletedHandler = (s, e) =>
         {
            bw.RunWorkerCompleted -= bwCompletedHandler;
            bw.Dispose();
         };

         TaskDialogResult result;
         try
         {
            // If the worker cannot start, it is disposed and the exception is rethrown before any
            // dialog appears.
            bw.RunWorkerAsync();
         }
         catch (Exception e)
         {
            bw.Dispose();
            throw e;
         }
         result = TaskDialog.Show(options);

         // Clean up
         bw.DoWork -= handler;
         bw.Dispose();

         // Test result
         if (!_request_IsDataReadCompleted)
         {
            if (!string.IsNullOrEmpty(_request_exceptionText))
               error = _request_exceptionText;
            else
               error = "Request was cancelled";
         }
         else if (!string.IsNullOrEmpty(_request_exceptionText))
         {
            error = _request_exceptionText;
         }
         else
         {
            error = "";
         }
         // Still "" when the request had not completed, because of the reset at the start.
         return _request_result;
      }

      /// <summary>
      /// Dialog timer callback: returns whether the background read has finished and marks the
      /// notification as a tick count update.
      /// </summary>
      protected bool ReadInfo(IActiveTaskDialog dialog,
        VistaTaskDialogNotificationArgs args, object callbackData)
      {
         bool result = _request_IsDataReadCompleted;
         if (args != null)
            args.Notification = VistaTaskDialogNotification.TickCountUpdate;
         return result;
      }

      /// <summary>
      /// No dialog is shown. OnExecuted receives (answer, true) on success or (error message,
      /// false) on failure, and requestBaseType selects how ReadAnswer parses the data.
      /// </summary>
      public void WSRequestAsync(string request, string parameters, string actionType, Action<string, bool> OnExecuted, string requestBaseType = "base64Binary", string sessionUID = "")
      {
         CancellationTokenSource cts = new CancellationTokenSource();
         CancellationToken ct = cts.Token;
         Task<string> task = Task.Run(() =>
         {
            {
               // Unlike WSRequest, this path always uses WSWelriLor's service.
               string handleException = "";
               string resultInfo = ReadAnswer(request, parameters, requestBaseType, null, out handleException);
               if (string.IsNullOrEmpty(handleException))
               {
                  return resultInfo;
               }
               else
               {
                  // Turns an error text into a fault, so the faulted continuation reports
                  // "Exception on <actionType>: <error>".
                  throw new Exception("Exception on " + actionType + ": " + handleException);
               }
            }
         }, ct);

         // At most one of the two continuations runs, chosen by the task's outcome. Each disposes
         // the token source on the dispatcher thread, and the null check stops a second dispose.
         task.ContinueWith(t =>
         {
            // Invoke marshals onto the UI thread, so OnExecuted can update controls.
            Application.Current.Dispatcher.Invoke(() =>
            {
               if (cts != null)
               {
                  cts.Dispose();
                  cts = null;
               }
               // t.Exception is an AggregateException wrapping the thrown exception, so unwrapping
               // it yields the "Exception on ..." message.
               OnExecuted(GetInnerException(t.Exception).Message, false);
            });
         }, TaskContinuationOptions.OnlyOnFaulted);

         task.ContinueWith(t =>
         {
            Application.Current.Dispatcher.Invoke(() =>
            {
               if (cts != null)
               {
                  cts.Dispose();
                  cts = null;
               }
               OnExecuted(t.Result, true);
            });
         }, TaskContinuationOptions.OnlyOnRanToCompletion);
      }
      /// <summary>
      /// Sends request to the service at servicePath (WSWelriLor's when null) and reads the data of
      /// its answer: text the server sent in a "string" element as it came, data sent in a
      /// "base64Binary" element as baseType asks; "dbResponse" reads either as a dbResponse. An answer
      /// with a status and no data, or an empty data element, gives "". A failed or refused request
      /// throws with its message.
      /// </summary>
      public static string ReadAnswer(string request, string parameters, string baseType, string servicePath, out string error)
      {
         // The service is always asked for base64Binary, and baseType only steers the parsing
         // below. The call blocks the current thread until the answer arrives.
         WSWelriLorAnsw answer = WSWelriLor.WSRequest(null, request, "base64Binary", 600000, false, servicePath, 1, parameters, "", true).GetAwaiter().GetResult();
         error = "";
         if ((answer.dataNodeName == null || answer.message == "") && answer.status != "")
            return "";
         // Example: baseType "base64Binary" with a server node "string" parses as "string". With
         // no node name it falls back to baseType.
         return MonitoringRequestParser.ParseRequest(answer.message, out error, baseType == "dbResponse" ? baseType : answer.dataNodeName ?? baseType);
      }

      /// <summary>
      /// Follows InnerException down to the deepest exception; an exception without an inner one is
      /// returned as is.
      /// </summary>
      static Exception GetInnerException(Exception ex)
      {
         if (ex.InnerException == null)
            return ex;
         else
            return GetInnerException(ex.InnerException);
      }
      #endregion //Methods
   }
}
