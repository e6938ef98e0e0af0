/*
 * Fetches a message-center stream's settings from the backend and then asks the backend to test
 * them, reporting the outcome through a static event. TestStream starts a chain of two
 * asynchronous web requests. A TradeParser reads the first response into a
 * MessageCenterStreamInfo, whose parameter dictionary is filled from the first row. That object
 * then builds the test request. Subscribers of OnMessageStreamTested receive either the test
 * outcome or the first request's error.
 */
using SolmeNex.Core;
using SolmeNex.DataExchange.REST;
using Eagle.Core.Data;
using Eagle.Core.Utils;
using System;
using System.Collections.Generic;

namespace SolmeNex.DataExchange.MessageCenterControls
{
    public static class MessageCenterManager
    {
        public static event Action<MessageCenterStreamInfo> OnMessageStreamInfoLoaded;

        private static void RiseOnOnMessageStreamInfoLoaded(MessageCenterStreamInfo state)
        {
            if (OnMessageStreamInfoLoaded != null)
                OnMessageStreamInfoLoaded.Invoke(state);
        }

        /// <summary>
        /// Raised with a success flag and text: the fetch error if the first request fails,
        /// otherwise the test response's Result.
        /// </summary>
        public static event Action<bool, string> OnMessageStreamTested;

        private static void RiseOnMessageStreamTested(bool state, string message)
        {
            if (OnMessageStreamTested != null)
                OnMessageStreamTested.Invoke(state, message);
        }

        public static MessageCenterStreamInfo GetStreamInfo(string name)
        {
            return null;
        }

        /// <summary>
        /// Refreshes stream data from backend and tests it if stream exists
        /// </summary>
        public static void TestStream(string name)
        {
            // Does nothing, and raises no event, unless ZenraRel.isUsingStarAuthorisation is set.
            if (!ZenraRel.isUsingStarAuthorisation) return;
            var wsm = new WebRequestManager();
            Action<WebRequestResult> showResult = StreamInfoLoadedManually;
            // The fetch is asynchronous; StreamInfoLoadedManually continues the chain when the
            // response arrives.
            wsm.WSRequestAsync(WebRequestConstructor.GetMessageCenterStreamInfo(name, false), "Update MsgStream Info", showResult, false);
        }

        /// <summary>
        /// Applies stream data received from backend and test stream
        /// </summary>
        private static void StreamInfoLoadedManually(WebRequestResult res)
        {
            if (res.IsFailed)
            {
                RiseOnMessageStreamTested(false, res.Error);
                // A failed fetch ends the chain here, so no test request is sent.
                return;
            }

            // Starts with an empty name and no params; if the response has no rows, this empty
            // info is still sent for testing.
            MessageCenterStreamInfo info = new MessageCenterStreamInfo("");
            TradeParser tp = new TradeParser(res.Result, false);

            // Do not trim LOB Spaces
            tp.TrimValues = false;

            tp.ParseData();
            if ((tp != null) && (tp.Data != null) && (tp.Data.Rows.Count > 0))
            {
                info.LoadFromTradeParser(tp, 0);
            }

            WebRequestManager wsm = new WebRequestManager();
            Action<WebRequestResult> showResult = StreamTested;
            wsm.WSRequestAsync(WebRequestConstructor.GetTestStreamRequest(info), "Test MsgStream", showResult, false);
        }

        private static void StreamTested(WebRequestResult res)
        {
            RiseOnMessageStreamTested(!res.IsFailed, res.Result);
        }
    }

    public class MessageCenterStreamInfo
    {
        public string name { get; set; }

        private Dictionary<string, string> streamParams;

        public MessageCenterStreamInfo(string name)
        {
            this.name = name;
            streamParams = new Dictionary<string, string>();
        }

        public void CleanParams()
        {
            streamParams.Clear();
        }

        /// <summary>
        /// Use this method to add a param.
        /// </summary>
        public void AddParam(string paramName, string paramValue)
        {
            // An existing key is overwritten, so adding the same name twice keeps only the last
            // value.
            if (streamParams.ContainsKey(paramName) == true)
            {
                streamParams[paramName] = paramValue;
                return;
            }
            streamParams.Add(paramName, paramValue);
        }

        public string GetStreamValue(string paramName)
        {
            if (streamParams.ContainsKey(paramName) == true)
            {
                return streamParams[paramName];
            }
            else
            {
                // Unknown names give an empty string rather than null or an exception.
                return "";
            }
        }

        internal void LoadFromTradeParser(TradeParser tp, int rowIndex)
        {
            if ((tp == null) || (tp.Data == null)) return;
            // A row index past the end leaves the current params unchanged.
            if (rowIndex >= tp.RowCount) return;

            TradeRow tradeRow = tp.Data.Rows[rowIndex];

            // Each MessageStreamProps member's GetEnumValue string is both the column name looked
            // up and the param key stored; members with no matching column are skipped and keep
            // any earlier value.
            foreach (MessageCenterData.MessageStreamProps itm in Enum.GetValues(typeof(MessageCenterData.MessageStreamProps)))
            {
                TradeColumn tc = tp.Data.FindColByName(itm.GetEnumValue());
                if (tc != null)
                {
                    // The row is read as a Hashtable keyed by the column's tagID.
                    AddParam(itm.GetEnumValue(), ((System.Collections.Hashtable)tradeRow)[tc.tagID].ToString());
                }
            }
        }
    }
}
