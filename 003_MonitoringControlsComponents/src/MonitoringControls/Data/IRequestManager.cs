/*
 * Contract for monitoring requests: a blocking call returning the answer with error text, and a
 * callback-based background call.
 */
using System;

namespace MonitoringControls.Data
{
   public interface IRequestManager
    {
       string WSRequest(string request, string parameters, string actionType, out string error, string sessionUID = "");
       void WSRequestAsync(string request, string parameters, string actionType, Action<string, bool> OnExecuted, string baseRequestType = "base64Binary", string sessionUID = "");
    }
}
