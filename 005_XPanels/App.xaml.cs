using System.Windows;
using SolmeNex.Core;
using SolmeNex.Core.Managers;

namespace XPanels
{
    public partial class App : Application
    {
        /// <summary>
        /// XPanels works on the active session, so without a signed-in user the user signs in first
        /// and the main window opens when the sign-in has ended; cancelling it ends the program.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Messages meant for the user (SimpleException) are shown and the program goes on.
            DispatcherUnhandledException += (s, a) =>
            {
                if (!(a.Exception is SimpleException)) return;
                Utils.ReportException(a.Exception);
                a.Handled = true;
            };
            if (!IWSLoginManager.SignInNeeded)
                return;
            StartupUri = null;
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            IWSLoginManager.OnLoginCancelled += Shutdown;
            IWSLoginManager.OnLoginEnded += StartLoginEnded;
            IWSLoginManager.Login(Utils.GenerateUID(), null, null);
        }

        void StartLoginEnded(bool succeeded, string message)
        {
            IWSLoginManager.OnLoginCancelled -= Shutdown;
            IWSLoginManager.OnLoginEnded -= StartLoginEnded;
            if (!succeeded)
            {
                Utils.ReportException("Failed to sign in: " + message);
                Shutdown();
                return;
            }
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow = new MainWindow();
            MainWindow.Show();
        }
    }
}
