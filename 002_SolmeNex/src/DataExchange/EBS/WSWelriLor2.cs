using System.Threading.Tasks;

namespace SolmeNex.DataExchange.EBS
{
    /// <summary>Client of the rule service (EBS): WelriLor requests sent to its SOAP web service.</summary>
    public static class WSWelriLor2
    {
        public const string WebService = "/WelriLorWebService30";

        public static Task<string> WSRequestRAW(string parameters, string request, string dataType)
        {
            return WSWelriLor.WSRequestRAW(parameters, request, dataType, WebService);
        }

        public static Task<WSWelriLorAnsw> WSRequest(string sessionUID, string request, string dataType)
        {
            return WSWelriLor.WSRequest(sessionUID, request, dataType, servicePath: WebService);
        }
    }
}
