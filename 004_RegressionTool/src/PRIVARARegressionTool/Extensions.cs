using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace RegressionTool.PRIVARARegressionTool
{
    public static class Extensions
    {
        /// <summary>
        /// Get Async Http Response with cancellation token
        /// </summary>
        /// <param name="request">request to be executed</param>
        /// <param name="ct">cancellation token to cancel doing request</param>
        /// <returns></returns>
        public static async Task<HttpWebResponse> GetResponseAsync(this HttpWebRequest request, CancellationToken ct)
        {
            // Cancelling the token aborts the request, which makes the pending call fail with a
            // WebException. The registration is disposed when the call completes, so a later
            // cancel does not abort anything.
            using (ct.Register(() => request.Abort(), useSynchronizationContext: false))
            {
                try
                {
                    var response = await request.GetResponseAsync();
                    return (HttpWebResponse)response;
                }
                catch (WebException ex)
                {
                    // A WebException caused by the abort is reported as cancellation for this
                    // token. All other WebExceptions are rethrown unchanged.
                    if (ct.IsCancellationRequested)
                    {
                        throw new OperationCanceledException(ex.Message, ex, ct);
                    }

                    throw;
                }
            }
        }
    }
}
