using System;
using System.Configuration;

namespace SolmeNex.Core
{
    /// <summary>Settings of the program (app.config keys of the same names) and the folders last used.</summary>
    public static class IWSConfig
    {
        public static bool ServiceNowAlertsEnabled = ConfigurationManager.AppSettings["ServiceNowAlertsEnabled"] == "true";
        public static bool useOldIcon = ConfigurationManager.AppSettings["useOldIcon"] == "true";
        public static string LastImportPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        public static string LastExportPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
    }
}
