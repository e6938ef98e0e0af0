using System.Windows;
using RegressionTool.Components.Helpers;
using SolmeNex.Core;
using SolmeNex.Core.Managers;

namespace RegressionTool
{
    public partial class App : Application
    {
        /// <summary>
        /// The main window works on the active session, so without one the user signs in first
        /// and the main window opens when the sign-in has ended; cancelling it ends the program.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            if (!string.IsNullOrEmpty(ZenraRel.SSID))
                return;
            StartupUri = null;
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            IWSLoginManager.OnLoginCancelled += Shutdown;
            IWSLoginManager.OnLoginEnded += (succeeded, message) =>
            {
                IWSLoginManager.OnLoginCancelled -= Shutdown;
                if (!succeeded)
                {
                    DialogService.ReportException("Failed to sign in", message);
                    Shutdown();
                    return;
                }
                ShutdownMode = ShutdownMode.OnMainWindowClose;
                MainWindow = new EMLRegressionMainWindow();
                MainWindow.Show();
            };
            IWSLoginManager.Login(SolmeNex.Core.Utils.GenerateUID(), null, null);
        }
    }
}
