namespace SolmeNex.Core
{
    /// <summary>
    /// Names shared across login, session handling, headers and module launch. Most fields are
    /// static and not readonly, so any code can reassign them at runtime.
    /// </summary>
    public static class SecurityConst
    {
        /// <summary>
        /// Application parameter to activate launching custom application
        /// </summary>
        public const string rsLaunchCustomApp = "LaunchCustomApp";
        /// <summary>
        /// Application parameter to sort custom application assembly name
        /// </summary>
        public const string rsCustomAppAssemblyName = "CustomAppAssemblyName";
        /// <summary>
        /// Application parameter to sort custom application type name
        /// </summary>
        public const string rsCustomAppTypeName = "CustomAppTypeName";
        /// <summary>
        /// Application parameter to sort custom application file names for download
        /// </summary>
        public const string rsCustomAppFileNames = "CustomAppFileNames";

        /// <summary>
        /// Application parameter to activate launching Ole modules
        /// </summary>
        public const string rsLaunchOldModule = "LaunchOldModule";
        /// <summary>
        /// Application parameter to activate launching Ole modules IPC as a back channel
        /// </summary>
        public const string rsLaunchOldModuleBackIPC = "LaunchOldModuleBackIPC";
        /// <summary>
        /// Application parameter name used to activate getting the host handle for launched old
        /// modules.
        /// </summary>
        public const string rsLaunchOldModuleGetHostHandle = "LaunchOldModuleGetHostHandle";
        /// <summary>
        /// XML definition for Ole module activation
        /// </summary>
        public const string rsOldModuleXml = "OldModuleXml";
        /// <summary>
        /// Application parameter to sort Old module initilaization parameters
        /// </summary>
        public const string rsOldMuduleInitValues = "OldModuleInit";

        /// <summary>
        /// Option LOGINPOST name of enj file
        /// </summary>
        public static string optLoginPost = "LOGINPOST";
        /// <summary>
        /// Option LOGINWITHENCRYPTEDPASSWORD name of enj file
        /// </summary>
        public static string optLoginEncrypt = "LOGINWITHENCRYPTEDPASSWORD";
        /// <summary>
        /// Option NTLMAUTHENTICATION name of enj file
        /// </summary>
        public static string optLoginNtAuth = "NTLMAUTHENTICATION";
        /// <summary>
        /// Option APPLICATIONCONFIGDEVELOPMENT
        /// </summary>
        public static string optAppCfgDevelopment = "APPLICATIONCONFIGDEVELOPMENT";
        /// <summary>
        /// Option DMGR_ENABLEDLOCALSTORE
        /// </summary>
        public static string optEnabledLocalStore = "DMGR_ENABLEDLOCALSTORE";
        /// <summary>
        /// Option DMGR_INAPPLICATION_DOWNLOADFILE
        /// </summary>
        public static string optDMGRDownloadFile = "DMGR_INAPPLICATION_DOWNLOADFILE";


        /// <summary>
        /// Option AUTHENTICATIONMETHOD 
        /// </summary>
        public static string optLoginAuthenticationMethod = "AUTHENTICATIONMETHOD";
        /// <summary>
        /// Option SECURITY_MODE 
        /// </summary>
        public static string optSecurityMode = "SECURITY_MODE";
        /// <summary>
        /// Security-mode option name, kept separate from SECURITY_MODE above.
        /// </summary>
        public static string optEagleSecurityMode = "EagleSecurityMode";

        public static string optCenterRolesSecurityModel = "CENTER_ROLES_BASED_SECURITY";

        public static string optAllowCrossServerRedirect = "ALLOW_CROSS_SERVER_REDIRECT";

        /// <summary>
        /// Option SignatureCheck 
        /// </summary>
        public static string optCheckSignature = "SignatureCheck";
        /// <summary>
        /// Option LOGON_BANNER 
        /// </summary>
        public static string optLOGON_BANNER = "LOGON_BANNER";
        /// <summary>
        /// Option CookieConfig 
        /// </summary>
        public static string optCookieConfig = "CookieConfig";

        /// <summary>
        /// Authentication method names used for header-based single sign-on.
        /// </summary>
        public static string rsAuthenticationMethod_HTTP_SM_USER = "HTTP_SM_USER";
        public static string rsAuthenticationMethod_PING = "PF_AUTH_SUBJECT";

        /// <summary>
        /// Search filter for REASON=? in string
        /// </summary>
        public static string rsConnectionString = "DisconnectReason=1";

        /// <summary>
        /// Search filter for REASON=? in string
        /// </summary>
        public static string rsConnectionString2 = "DisconnectReason=2";

        /// <summary>
        /// Disconnect HTTP_RESPONSE_HEADER string
        /// </summary>
        public static string rsHeaderDisconnectString = "X-EagleStar-SessionStatus: session is timed out";

        /// <summary>
        /// Disconnect HTTP_RESPONSE_HEADER string
        /// </summary>
        public static string rsLoginWindowString = "X-EagleStar-SessionStatus: logon";

        /// <summary>
        /// Prefix shared by the session-status header strings above and below. A match on the
        /// prefix alone does not tell which status was sent.
        /// </summary>
        public static string rsHeaderSessionStatus = "X-EagleStar-SessionStatus:";

        public static string rsHeaderNewSession = "X-EagleStar-SessionStatus: new session";
        /// <summary>
        /// RequestID
        /// </summary>
        public static string rsHeaderRequestID = "X-Eagle-RequestID";

        /// <summary>
        /// Full header line, name and value together, not just the header name.
        /// </summary>
        public static string rsHeaderRequestEncrypted = "X-Eagle-Encrypted: 1";

        /// <summary>
        /// These fragments are searched for in server response text. Any change must match the
        /// server's exact wording, including its spacing and punctuation.
        /// </summary>
        public static string rsPasswordMustBeChanged = "must be changed";
        public static string rsPasswordIsInadmissible = "is inadmissible.";
        public static string rsPasswordChangesError = "ChpasswdError";
        public static string rsPasswordChangesError2 = "You are not allowed to change password.";
        public static string rsPasswordMustBeChangedCaption = "Your password must be changed before you login.";
        /// <summary>
        /// Has two spaces before EagleSTAR, matching the reason text shown in the comments below.
        /// </summary>
        public static string rsInvalidUserPasswordCaption = "Invalid  EagleSTAR user and/or password";
        public static string rsESOptionsFailedResponse = "status=no";

        /// <summary>
        /// XEagleStar-SessionStatus-Reason search part
        /// "<!-- X-EagleStar-SessionStatus-Reason: <B>Invalid  EagleSTAR user and/or password</B> -->"
        /// </summary>
        public static string rsXEagleStar_SessionStatus_Reason_sm = "<!-- X-EagleStar-SessionStatus-Reason: <B>";

        /// <summary>
        /// XEagleStar-SessionStatus-Reason search part
        /// "<!-- X-EagleStar-SessionStatus-Reason: <B>Invalid  EagleSTAR user and/or password</B> -->"
        /// </summary>
        public static string rsXEagleStar_SessionStatus_Reason_em = "</B> -->";

        /// <summary>
        /// XEagleStar-SessionStatus-Reason search part
        ///<!-- X-EagleStar-SessionStatus-Reason: Credentials are required for this resource, NTLM authentication failed -->"
        /// </summary>
        public static string rsXEagleStar_SessionStatus_Reason_sm2 = "<!-- X-EagleStar-SessionStatus-Reason: ";

        /// <summary>
        /// XEagleStar-SessionStatus-Reason search part
        ///<!-- X-EagleStar-SessionStatus-Reason: Credentials are required for this resource, NTLM authentication failed -->"
        /// </summary>
        public static string rsXEagleStar_SessionStatus_Reason_em2 = " -->";

        /// <summary>
        /// XEagleStar-SessionStatus-Reason search part.
        /// <!-- X-EagleStar-SessionStatus-Reason: ChpasswdError: Password must be changed, user is inadmissible. -->"
        /// </summary>
        public static string rsXEagleStar_ChangePswdError_Reason_sm = "ChpasswdError: ";

        /// <summary>
        /// XEagleStar-SessionStatus-Reason search part.
        /// <!-- X-EagleStar-SessionStatus-Reason: ChpasswdError: Password must be changed, user is inadmissible. -->"
        /// </summary>
        public static string rsXEagleStar_ChangePswdError_Reason_em = "</b>";


        /// <summary>
        /// Response Header for Cookie
        /// </summary>
        public static string rsSetCookieResponseHeader = @"Set-Cookie:";

        /// <summary>
        /// Session reason codes: 0 means OK, and negative values are distinct failure causes. Every
        /// value must stay unique so the codes can be told apart.
        /// </summary>
        public static int reason_Ok = 0;
        public static int reason_Logon = -1;
        public static int reason_TimedOut = -2;
        public static int reason_Exception = -3;
        public static int reason_ServerClosed = -4;
        public static int reason_TpeServerRestart = -5;
        public static int reason_WrongRequestID = -6;
        public static int reason_SSORelogin = -10;
        public static int reason_SSOReloginFeatures = -11;
        public static int reason_Error = -1001;
        /// <summary>
        /// Login result codes. They are kept apart from the reason codes above; only 0 appears in
        /// both sets, as success.
        /// </summary>
        public static int error_login_Ok = 0;
        public static int error_login_Unrecognized = -1000;
        public static int error_login_IncorrectCredentials = -1326;
        public static int error_login_General = -1327;
        public static int error_login_PasswordMustBeChanged = -1907;

        public static string rsAppParamStartupModuleName = "StartupModuleName";
        public static string rsAppParamEagleServerProtocol = "EagleServerProtocol";
        public static string rsAppParamEagleServerName = "EagleServerName";
        public static string rsAppParamEagleServerPort = "EagleServerPort";
        public static string rsAppParamCookie = "Cookie";
        public static string rsAppParamNotFirstInstance = "NotFirstInstance";
        public static string rsAppParamInitDataFile = "InitDataFile";
        public static string rsAppParamIPCKey = "IPCKey";
        public static string rsAppParamServerAlias = "ServerAlias";
        public static string rsAppParamCurrentUser = "CurrentUser";
        public static string rsAppParamRequestsID = "RequestsID";
        public static string rsAppParamEncryptionKey = "EncryptionKey";
        public static string rsAppParamIPCChannel = "IPCChannel";
        public static string rsAppParamCookieConfig = "CookieConfig";
        public static string rsAppParamMasterDeployment = "MasterDeployment";
        public static string rsAppParamCatalogContent = "CatalogContent";
        public static string rsAppParamShellActivationAppParameters = "ShellActivationAppParameters";
        public static string rsAppParamUseR15CoreLibrary = "UseR15CoreLibrary";
        /// <summary>
        /// These cookie names are internal, so they are used only within this assembly.
        /// </summary>
        internal static string cookie_name_currentuser = "currentuser";
        internal static string cookie_name_currentpassword = "CurrentPassword";
        internal static string cookie_name_PassThroughKey = "PassThroughKey";
        internal static string cookie_name_PassThroughLogonReferrer = "PassThroughLogonReferrer";
        internal static string cookie_name_EagleSessionID = "EagleSessionID";
        internal static string cookie_name_EagleSessionID_BC = "StarSecuritySessionId";
        public static string cookie_name_ping_sso_SPopentoken = "SPopentoken";

        /// <summary>
        /// The process and application names come in 64-bit and x86 pairs. Pick the one that
        /// matches the running shell.
        /// </summary>
        public static string ShellAnyCPUProcessName = "Shell64.exe";
        public static string Shellx86ProcessName = "Shell.exe";
        public static string ShellAnyCPUApplicationName = "shell64.application";
        public static string Shellx86ApplicationName = "shell.application";


        /// <summary>
        /// Server-relative paths of the module definition XML files.
        /// </summary>
        public static string classic_xml_allmodules = @"/tpe/modules/allmodules.xml";
        public static string classic_xml_ppclient = @"/tpe/modules/tradeentryapp/ppclient.xml";
        public static string classic_xml_ppclient64 = @"/tpe/modules/tradeentryapp/ppclient64.xml";
        public static string classic_xml_cpv = @"/tpe/modules/cpv/cpv.xml";
        public static string classic_xml_cdscenter = @"/tpe/modules/cdscenter/cdscenter.xml";
        public static string classic_xml_controlcenterme = @"/tpe/modules/controlcenter/controlcenterme.xml";
        public static string classic_xml_corpaction = @"/tpe/modules/corpaction/corpaction.xml";
        public static string classic_xml_dex = @"/tpe/modules/dex/dex.xml";
        public static string classic_xml_expensecenter = @"/tpe/modules/expensecenter/expensecenter.xml";
        public static string classic_xml_fof = @"/tpe/modules/fof/fof.xml";
        public static string classic_xml_gpm = @"/tpe/modules/gpm/gpm.xml";
        public static string classic_xml_msgcenter = @"/tpe/modules/msgcenter/msgcenter.xml";
        public static string classic_xml_repviewer = @"/tpe/modules/repviewer/repviewer.xml";
        public static string classic_xml_rqueue = @"/tpe/modules/rqueue/rqueue.xml";
        public static string classic_xml_schedule = @"/tpe/modules/schedule/schedule.xml";
        public static string classic_xml_actrepviewer = @"/tpe/modules/schedule/actrepviewer.xml";

    }
}
