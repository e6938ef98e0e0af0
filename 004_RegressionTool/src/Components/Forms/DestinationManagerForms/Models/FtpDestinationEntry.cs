/*
 * Models an FTP upload destination: server, user, password and directory, added to the shared
 * destination fields. An entry is built either from a dictionary of config tags for one id or from
 * explicit values. BuildConfigRecord writes the entry back as COL elements whose values are
 * wrapped in quotes, and the tag constructor strips those quotes again, so the two form a round
 * trip. BuildDescription gives the display text, IsValid gathers messages for missing fields, and
 * CopyValues and Clone let a form edit a copy before it is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace RegressionTool.Components.Forms.DestinationManagerForms.Models
{
    public class FtpDestinationEntry : DestinationEntry
    {
        private bool _IsSecure;

        /// <summary>
        /// The private setter means that, outside the constructors, the value changes only through
        /// CopyValues or through SetPassword. SetPassword stores the result of
        /// Utils.GetBase64EncryptedPassword rather than the text it is given.
        /// </summary>
        public string Password { get; private set; } = string.Empty;

        private string _Directory;

        public string Directory
        {
            get
            {
                return _Directory;
            }

            set
            {
                _Directory = value;
                NotifyPropertyChanged("Directory");
            }
        }

        private string _User;

        public string User
        {
            get
            {
                return _User;
            }

            set
            {
                _User = value;
                NotifyPropertyChanged("User");
            }
        }

        public FtpDestinationEntry()
        {
            Type = DestinationType.FTP;
        }

        /// <summary>
        /// Only the three tags built from this id are read here, and every other key is passed over
        /// by the loop. Example: for id "7", the key "destination_7_user" with value "'ops'" sets
        /// User to "ops".
        /// </summary>
        public FtpDestinationEntry(string id, Dictionary<string, string> idRecords) : base(id, idRecords)
        {
            Type = DestinationType.FTP;

            foreach (var tag in idRecords.Keys)
            {
                var value = idRecords[tag];
                // Config values are stored wrapped in single quotes, as BuildConfigRecord writes
                // them. Trim removes every leading and trailing quote, so a value that itself
                // starts or ends with a quote loses that quote as well.
                value = value.Trim(new[] { '\'' });

                if (tag == $"destination_{id}_user")
                {
                    User = value;
                }
                else if (tag == $"destination_{id}_pwd")
                {
                    Password = value;
                }
                else if (tag == $"destination_{id}_directory")
                {
                    Directory = value;
                }
            }
        }

        public FtpDestinationEntry(string server, string user, string pwd, string path) : base(DestinationType.FTP, server, "FTP")
        {
            Type = DestinationType.FTP;
            User = user;
            Password = pwd;
            Directory = path;
        }

        public override string BuildDescription()
        {
            // The fixed default text is used only when the id matches and the entry is also
            // flagged as default; any other entry with that id falls through to the branches
            // below.
            if (Id == "DefaultFTP" && IsDefault)
            { 
                return "DefaultFTP - Default EJM FTP Configurations";
            }
            else if (string.IsNullOrEmpty(UserDescription))
            {
                return "Empty Destination";
            }
            else
            {
                // The path is normalized for the URL. For example, "out\\daily" becomes
                // "/out/daily". A null Directory is treated as empty.
                var directory = (Directory ?? string.Empty).Replace("\\", "/");

                if (!directory.StartsWith("/"))
                {
                    directory = "/" + directory;
                }

                return $"{UserDescription}" +
                $" (ftp://{User}@{Server}{directory})";
            }
        }

        /// <summary>
        /// This is a shallow copy: every field, including the password, is copied, and any
        /// reference members are shared with the source.
        /// </summary>
        public override object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// The base values are copied from any entry. The FTP fields are copied only when the
        /// source is itself an FtpDestinationEntry; otherwise they keep their current values.
        /// </summary>
        public override void CopyValues(DestinationEntry entry)
        {
            base.CopyValues(entry);

            var newEntry = entry as FtpDestinationEntry;

            if (newEntry != null)
            {
                Server     = newEntry.Server;
                Directory  = newEntry.Directory;
                User       = newEntry.User;
                Password   = newEntry.Password;
            }
        }

        /// <summary>
        /// An empty report means the entry is valid, which is what ApplyMethod in the entry view
        /// model checks. Each missing field adds one line, so an entry with no user and no password
        /// adds two lines to whatever the base reported.
        /// </summary>
        public override string IsValid()
        {
            var report = base.IsValid();

            if (string.IsNullOrEmpty(Server))
            {
                report += $"'Server' field is not specified.{Environment.NewLine}";
            }

            if (string.IsNullOrEmpty(User))
            {
                report += $"'User' field is not specified.{Environment.NewLine}";
            }

            if (string.IsNullOrEmpty(Password))
            {
                report += $"'Password' field is not specified.{Environment.NewLine}";
            }

            return report;
        }

        public void SetPassword(string password)
        {
            Password = Utils.GetBase64EncryptedPassword(password);
        }

        /// <summary>
        /// The base elements come first, followed by four COL elements for this id. Each value is
        /// wrapped in single quotes, so a null Directory becomes "''". The sftp flag written here
        /// is 'N', where SftpDestinationEntry writes 'Y'.
        /// </summary>
        public override IEnumerable<XElement> BuildConfigRecord()
        {
            var elements = base.BuildConfigRecord().ToList();
            elements.AddRange(new[] {
                new XElement("COL", new XAttribute("TAG", $"destination_{Id}_directory"),new XAttribute("EXPRESSION", $"'{Directory}'")),
                new XElement("COL", new XAttribute("TAG", $"destination_{Id}_user"),new XAttribute("EXPRESSION", $"'{User}'")),
                new XElement("COL", new XAttribute("TAG", $"destination_{Id}_pwd"),new XAttribute("EXPRESSION", $"'{Password}'")),
                new XElement("COL", new XAttribute("TAG", $"destination_{Id}_sftp"),new XAttribute("EXPRESSION", $"'N'")),
            });

            return elements;
        }
    }
}
