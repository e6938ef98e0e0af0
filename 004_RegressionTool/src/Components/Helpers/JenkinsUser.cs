/*
 * Adds a plugin server address to the base User so the schedule and region calls in
 * JenkinsApiHelper know where to go, defaulting to DEFAULT_PLUGIN_SERVER unless the four-argument
 * constructor sets it.
 */
using RegressionTool.Components.Forms.PublishConfigurationsForms;
using System;

namespace RegressionTool.Components.Helpers
{
    public class JenkinsUser : User
    {
        /// <summary>
        /// URL of the server which has REST API for Jenkins operations
        /// </summary>
        public string PluginServer { get; set; } = JenkinsApiHelper.DEFAULT_PLUGIN_SERVER;

        public JenkinsUser(string name, DateTime date)
            : base(name, date)
        {
        }

        public JenkinsUser(string serverUrl, string name, string password)
            : base(serverUrl, name, password)
        {
        }

        public JenkinsUser(string serverUrl, string name, string password, string pluginServer)
            : base(serverUrl, name, password)
        {
            PluginServer = pluginServer;
        }

        /// <summary>
        /// Checks credentials against the Jenkins server itself, not the plugin server, and returns
        /// true or throws.
        /// </summary>
        public override bool AuthorizationMethod()
        {
            return JenkinsApiHelper.Authorization(ServerURL, Authorization);
        }
    }
}
