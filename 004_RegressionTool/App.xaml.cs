using System.Windows;
using RegressionTool.Components.Helpers;
using SolmeNex.Core;
using SolmeNex.Core.Managers;

namespace RegressionTool
{
    public partial class App : Application
    {
        /// <summary>
        /// The main window works on the active session, so without a signed-in user the user signs
        /// in first and the main window opens when the sign-in has ended; cancelling it ends the program.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // A SimpleException carries a message for the user (a failed "Login to Region", ...): it is shown and the program goes on.
            DispatcherUnhandledException += (sender, args) =>
            {
                if (!(args.Exception is SimpleException))
                    return;
                DialogService.ReportException(args.Exception.Message);
                args.Handled = true;
            };
            if (!IWSLoginManager.SignInNeeded)
                return;
            StartupUri = null;
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            System.Action<bool, string> loginEnded = null;
            System.Action loginCancelled = null;
            loginCancelled = () =>
            {
                IWSLoginManager.OnLoginCancelled -= loginCancelled;
                IWSLoginManager.OnLoginEnded -= loginEnded;
                Shutdown();
            };
            loginEnded = (succeeded, message) =>
            {
                IWSLoginManager.OnLoginCancelled -= loginCancelled;
                IWSLoginManager.OnLoginEnded -= loginEnded;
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
            IWSLoginManager.OnLoginCancelled += loginCancelled;
            IWSLoginManager.OnLoginEnded += loginEnded;
            IWSLoginManager.Login(SolmeNex.Core.Utils.GenerateUID(), null, null);
        }
    }
}
