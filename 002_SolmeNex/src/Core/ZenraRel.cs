using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using Eagle.Core.Communication;
using SolmeNex.Core.Managers;

namespace SolmeNex.Core
{
    /// <summary>
    /// Session and connection state of the region servers: the signed-in sessions by id (host,
    /// protocol, user, password, cookies), the active one, and what the sign-in learnt about the
    /// server (versions, time zone, modes, entitlements).
    /// </summary>
    public static class ZenraRel
    {
        public class WSAuthInfo
        {
            public string user, password, host, protocol;
        }

        public class AuthInfo
        {
            public WSAuthInfo Credentials;
        }

        static readonly Dictionary<string, EagleSession> sessions = new Dictionary<string, EagleSession>();

        /// <summary>Credentials of further regions by session id; GetSesssion opens a session from them.</summary>
        public static Dictionary<string, AuthInfo> AuthCache = new Dictionary<string, AuthInfo>();

        /// <summary>Id of the active session; the start session points at the host of the RegionHost setting.</summary>
        public static string SSID { get; private set; }

        public static bool isOfflineModeEnabled, isReadOnlyModeEnabled, isCacheEnable = true;
        public static bool isUsingStarAuthorisation, UseSQLBindsOnRegion, IS_RS_SETUP, IsXPanelsAPI, isExpertMode;
        public static string DbVersion = "", boxOS = "", boxVersion = "", boxBDType = "", serverTimeZone = "";
        public static string requestIdV2 = "0";
        public static double xpanels_schema_version;
        public static DateTime serverTime = DateTime.Now;
        public static Dictionary<string, string> PyPartitionKeysDict = new Dictionary<string, string>();
        public static UserManager IWSUserManager;

        /// <summary>Local root of the files kept on this machine (offline store, caches).</summary>
        public static string AppScopeStorage = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "eis");
        public static string AppScopeStorageBrilelin => Path.Combine(AppScopeStorage, "brilelin");

        /// <summary>Base URL of the external WelriLor services of the active session.</summary>
        public static string extWelriLorUrl => GetSesssion(null)?.URLBase() + "/";

        static ZenraRel()
        {
            Reset();
        }

        /// <summary>Drops every session and opens the start session again.</summary>
        public static void Reset()
        {
            sessions.Clear();
            AuthCache.Clear();
            string sid = Utils.GenerateUID();
            SetHost(ConfigurationManager.AppSettings["RegionHost"] ?? "localhost", sid);
            ActivateSession(sid);
        }

        /// <summary>The session of sid, the active one for a null or empty sid, or null.</summary>
        public static EagleSession GetSesssion(string sid)
        {
            if (string.IsNullOrEmpty(sid)) sid = SSID;
            if (sid == null) return null;
            EagleSession s;
            if (!sessions.TryGetValue(sid, out s) && AuthCache.ContainsKey(sid) && AuthCache[sid].Credentials != null)
            {
                WSAuthInfo c = AuthCache[sid].Credentials;
                sessions[sid] = s = new EagleSession { SessionID = sid, Host = c.host, Protocol = c.protocol, User = c.user, Password = c.password };
            }
            return s;
        }

        static EagleSession Session(string sid)
        {
            if (string.IsNullOrEmpty(sid)) sid = SSID;
            return GetSesssion(sid) ?? (sessions[sid] = new EagleSession { SessionID = sid });
        }

        public static void ActivateSession(string sid)
        {
            SSID = sid;
            EagleSession.Current = Session(sid);
        }

        public static void CloseSession(string sid)
        {
            sessions.Remove(sid ?? "");
            AuthCache.Remove(sid ?? "");
        }

        public static string GetHost(string sid = null) { return GetSesssion(sid)?.Host; }
        public static string GetProtocol(string sid = null) { return GetSesssion(sid)?.Protocol; }
        public static string GetUser(string sid = null) { return GetSesssion(sid)?.User; }
        public static string GetPwd(string sid = null) { return GetSesssion(sid)?.Password; }
        public static CookieContainer GetCookies(string sid = null) { return GetSesssion(sid)?.Cookies; }

        public static void SetHost(string value, string sid = null) { Session(sid).Host = value; }
        public static void SetProtocol(string value, string sid = null) { Session(sid).Protocol = value; }
        public static void SetUser(string value, string sid = null) { Session(sid).User = value; }
        public static void SetPwd(string value, string sid = null) { Session(sid).Password = value; }
        public static void SetCookies(CookieContainer value, string sid = null) { Session(sid).Cookies = value ?? new CookieContainer(); }

        public static string user => GetUser();
        public static string host => GetHost();

        static bool Allowed(string entitlement)
        {
            return IWSUserManager == null || !IWSUserManager.UserManagerSupported || IWSUserManager[entitlement] != "NO";
        }

        public static bool UserCanRun => Allowed("IWS_ALLOW_RUN");
        public static bool UserCanRunWithTags => Allowed("IWS_ALLOW_RUN_WITH_OVERRIDES");
        public static bool UserCanEdit => !isReadOnlyModeEnabled && Allowed("IWS_ALLOW_EDIT_PROFILE");
    }
}
