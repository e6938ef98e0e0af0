// Stand-in for Eagle.Core.Communication.EagleSession of the maker's core library: one signed-in
// connection to a region server (address, credentials, cookies).
using System.Net;

namespace Eagle.Core.Communication
{
    public class EagleSession
    {
        /// <summary>The session that requests without an explicit session go to.</summary>
        public static EagleSession Current { get; set; }

        public string SessionID { get; set; }
        public string Protocol { get; set; } = "http";
        public string Host { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public CookieContainer Cookies { get; set; } = new CookieContainer();

        public string URLBase()
        {
            return Protocol + "://" + Host;
        }
    }
}
