/*
 * Holds a server URL with its users and the time it was last used. The string constructor parses
 * that time with invariant culture.
 */
using System;
using System.Collections.Generic;

namespace RegressionTool.Components.Forms.PublishConfigurationsForms
{
    internal class Server
    {
        public string URL { get; set; } = string.Empty;
        public List<User> Users { get; set; }

        public DateTime LastUsageTimestamp { get; set; }
        public Server(string url, List<User> users, string date)
        {
            URL = url;
            Users = users;
            DateTime lastUsage = new DateTime();
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
            // TryParse assigns the timestamp only on success, so an unparseable string such as
            // "not a date" leaves LastUsageTimestamp at default DateTime.MinValue.
            if (DateTime.TryParse(date, ci, System.Globalization.DateTimeStyles.None, out lastUsage))
            {
                LastUsageTimestamp = lastUsage;
            }

        }
        public Server(string url, List<User> users, DateTime date)
        {
            URL = url;
            Users = users;
            LastUsageTimestamp = date;
        }
    }
}
