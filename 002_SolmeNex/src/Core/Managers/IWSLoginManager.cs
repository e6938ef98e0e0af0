using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using SolmeNex.DataExchange;

namespace SolmeNex.Core.Managers
{
    /// <summary>
    /// Signs in to a region server: asks for the server and the credentials, opens the session in
    /// ZenraRel, reads the server's settings into ZenraRel, and raises OnLoginEnded (success or the
    /// error) or OnLoginCancelled.
    /// </summary>
    public static class IWSLoginManager
    {
        public static event Action<bool, string> OnLoginEnded;
        public static event Action OnLoginCancelled;

        /// <summary>Opens session sessionID; host and user prefill the dialog (the active session's when null).</summary>
        public static void Login(string sessionID, string host, string user)
        {
            string server = (ZenraRel.GetProtocol() ?? "http") + "://" + (host ?? ZenraRel.GetHost());
            string password;
            if (!AskCredentials(ref server, ref user, out password))
            {
                OnLoginCancelled?.Invoke();
                return;
            }
            SignIn(sessionID, server, user, password).ContinueWith(t =>
            {
                string error = t.IsFaulted ? t.Exception.GetOriginalException().Message : "";
                Action end = () => OnLoginEnded?.Invoke(!t.IsFaulted, error);
                // Posted, so an exception of a handler reaches the application's handler.
                if (Application.Current != null) Application.Current.Dispatcher.BeginInvoke(end);
                else end();
            });
        }

        /// <summary>True while no user is signed in to the active session: the program's start signs in first.</summary>
        public static bool SignInNeeded => string.IsNullOrEmpty(ZenraRel.GetUser());

        /// <summary>
        /// Opens session sessionID on server (protocol://host) with the credentials and reads the
        /// server's settings; the task fails, with the session closed and the one active before active
        /// again, when the server refuses.
        /// </summary>
        public static Task SignIn(string sessionID, string server, string user, string password)
        {
            string previous = ZenraRel.SSID;
            int sep = server.IndexOf("://");
            ZenraRel.SetProtocol(sep < 0 ? "http" : server.Substring(0, sep), sessionID);
            ZenraRel.SetHost(sep < 0 ? server : server.Substring(sep + 3), sessionID);
            ZenraRel.SetUser(user, sessionID);
            ZenraRel.SetPwd(password, sessionID);
            ZenraRel.ActivateSession(sessionID);
            return Task.Run(() =>
            {
                try { ReadServerSettings(); }
                catch { ZenraRel.CloseSession(sessionID); ZenraRel.ActivateSession(previous); throw; }
            });
        }

        static bool AskCredentials(ref string server, ref string user, out string password)
        {
            var serverBox = new TextBox { Text = server, MinWidth = 260 };
            var userBox = new TextBox { Text = user ?? "" };
            var passwordBox = new PasswordBox();
            var ok = new Button { Content = "OK", IsDefault = true, Width = 75, Margin = new Thickness(0, 8, 8, 0) };
            var cancel = new Button { Content = "Cancel", IsCancel = true, Width = 75, Margin = new Thickness(0, 8, 0, 0) };
            var panel = new StackPanel { Margin = new Thickness(12) };
            foreach (UIElement e in new UIElement[] { new Label { Content = "Server (protocol://host)" }, serverBox, new Label { Content = "User" }, userBox,
                new Label { Content = "Password" }, passwordBox,
                new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Children = { ok, cancel } } })
                panel.Children.Add(e);
            var window = new Window { Title = "Sign in", Content = panel, SizeToContent = SizeToContent.WidthAndHeight, ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = Utils.ActiveWindow };
            ok.Click += (s, e) => window.DialogResult = true;
            bool accepted = window.ShowDialog() == true;
            server = serverBox.Text.Trim();
            user = userBox.Text.Trim();
            password = passwordBox.Password;
            return accepted;
        }

        /// <summary>First row of the answer to a sign-in request, its columns by lower-case name.</summary>
        static Dictionary<string, string> Ask(SubMsgTypeEnum request)
        {
            var row = WSWelriLor.ParseDBAnswerAsCursor(SQLRequests.SendDBRequest(request, null)).FirstOrDefault() ?? new Dictionary<string, string>();
            return row.ToDictionary(c => c.Key.ToLower(), c => c.Value.Trim());
        }

        static string Value(Dictionary<string, string> row, string column)
        {
            string v;
            return row.TryGetValue(column, out v) ? v : "";
        }

        /// <summary>Reads versions, time zone, database and modes of the server; throws when the server refuses.</summary>
        static void ReadServerSettings()
        {
            var zone = Ask(SubMsgTypeEnum.EAGLE_AUTH_GET_TIME_ZONE);
            ZenraRel.boxBDType = Value(zone, "dbtype");
            ZenraRel.boxOS = Value(zone, "ostype");
            // Oracle gives "+03:00", SQL Server the offset in minutes; without one the server keeps UTC.
            string tzo = Value(zone, "tzo");
            int minutes;
            TimeSpan offset = tzo.Length == 0 ? TimeSpan.Zero : int.TryParse(tzo, out minutes) ? TimeSpan.FromMinutes(minutes) : TimeSpan.Parse(tzo.TrimStart('+'), CultureInfo.InvariantCulture);
            ZenraRel.serverTimeZone = (offset < TimeSpan.Zero ? "-" : "") + offset.ToString(@"hh\:mm");
            ZenraRel.serverTime = DateTime.UtcNow + offset;

            ZenraRel.DbVersion = Value(Ask(SubMsgTypeEnum.EAGLE_AUTH_GET_DB_VERSION), "version_info");
            ZenraRel.boxVersion = Value(Ask(SubMsgTypeEnum.EAGLE_AUTH_GET_MCBOX_VERSION), "version");
            string readOnly = Value(Ask(SubMsgTypeEnum.EAGLE_AUTH_GET_READ_ONLY), "sys_value").ToUpper();
            ZenraRel.isReadOnlyModeEnabled = readOnly == "Y" || readOnly == "YES" || readOnly == "1";
            int rs;
            ZenraRel.IS_RS_SETUP = int.TryParse(Value(Ask(SubMsgTypeEnum.EAGLE_AUTH_GET_RAW_SERVICE_FLAG), "is_rs_setup"), out rs) && rs > 0;
            double schema;
            if (double.TryParse(Value(Ask(SubMsgTypeEnum.EAGLE_AUTH_INIT_WELRILOR_INFO), "version"), NumberStyles.Float, CultureInfo.InvariantCulture, out schema))
                ZenraRel.xpanels_schema_version = schema;
        }
    }
}
