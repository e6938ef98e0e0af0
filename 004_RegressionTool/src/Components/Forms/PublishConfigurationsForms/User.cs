/*
 * Represents a user account on a server. From plain credentials it builds a Basic authorization
 * header and a prefixed encrypted password.
 */
namespace RegressionTool.Components.Forms.PublishConfigurationsForms
{
    using System;

    public class User
    {
        public string ServerURL { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Name "bob" with ServerURL "srv" gives "bob@srv". The name-and-date constructor leaves
        /// ServerURL empty, giving "bob@".
        /// </summary>
        public string DisplayName => this.Name + "@" + this.ServerURL;

        public string EncryptedPassword { get; set; } = string.Empty;

        public DateTime LastUsageTimestamp { get; set; }

        public string Authorization { get; set; } = string.Empty;

        public User(string name, DateTime date)
        {
            this.Name = name;
            this.LastUsageTimestamp = date;
        }

        public User(string serverUrl, string name, string password)
        {
            this.ServerURL = serverUrl;
            this.Name = name;
            // The header is "name:password" encoded as UTF-8 bytes and then Base64, the same form
            // GetBasicAuthorization builds.
            this.Authorization = "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(name + ":" + password));
            this.EncryptedPassword = "base64aes~" + Utils.Base64EncryptDecryptDataWithEagleKey(password, true);
        }

        /// <summary>Checks the credentials against the server; a plain user has no server to ask.</summary>
        public virtual bool AuthorizationMethod()
        {
            // The base class returns false unconditionally, so only an overriding class can report
            // success.
            return false;
        }

        public static string GetBasicAuthorization(string name, string pwd)
        {
            return "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(name + ":" + pwd));
        }
    }
}
