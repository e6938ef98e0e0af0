using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace RegressionTool.Components.Forms.DestinationManagerForms.Models
{
    public class SftpDestinationEntry : DestinationEntry
    {
        private bool _IsSecure;

        /// <summary>
        /// Outside the constructors, this changes only through CopyValues or through SetPassword,
        /// which stores the encrypted Base64 form that Utils produces.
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

        public SftpDestinationEntry()
        {
            Type = DestinationType.SFTP;
        }

        /// <summary>
        /// Keys other than the user, pwd and directory tags for this id are not read here. For
        /// example, with id "s1", the key "destination_s1_directory" holding "'in'" sets Directory
        /// to "in".
        /// </summary>
        public SftpDestinationEntry(string id, Dictionary<string, string> idRecords) : base(id, idRecords)
        {
            Type = DestinationType.SFTP;

            foreach (var tag in idRecords.Keys)
            {
                var value = idRecords[tag];
                // This strips the single quotes that BuildConfigRecord puts around each value.
                // Quotes at the ends of the real value are stripped too.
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

        /// <summary>
        /// Type is set to SFTP in the body. The password is stored exactly as passed and does not
        /// go through SetPassword's encryption.
        /// </summary>
        public SftpDestinationEntry(string server, string user, string pwd, string path) : base(DestinationType.FTP, server, "SFTP")
        {
            Type = DestinationType.SFTP;
            User = user;
            Password = pwd;
            Directory = path;
        }

        public override string BuildDescription()
        {
            // The preset text applies only to the default entry whose id matches exactly.
            if (Id == "DefaultSFTP" && IsDefault)
            {
                return "DefaultSFTP - Default EJM SFTP Configurations";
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
                $" (sftp://{User}@{Server}{directory})";
            }
        }

        public override object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// The SFTP fields are taken only from another SftpDestinationEntry. For any other source,
        /// only the base values change.
        /// </summary>
        public override void CopyValues(DestinationEntry entry)
        {
            base.CopyValues(entry);

            var newEntry = entry as SftpDestinationEntry;

            if (newEntry != null)
            {
                Server       = newEntry.Server;
                Directory    = newEntry.Directory;
                User         = newEntry.User;
                Password     = newEntry.Password;
            }
        }

        /// <summary>
        /// Messages are appended after the base report, one line per empty field. An empty result
        /// is what the apply step treats as valid.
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
        /// A null field is written as "''". The 'Y' flag marks the record as SFTP, where the FTP
        /// entry writes 'N'.
        /// </summary>
        public override IEnumerable<XElement> BuildConfigRecord()
        {
            var elements = base.BuildConfigRecord().ToList();
            elements.AddRange(new[] {
                new XElement("COL", new XAttribute("TAG", $"destination_{Id}_directory"),new XAttribute("EXPRESSION", $"'{Directory}'")),
                new XElement("COL", new XAttribute("TAG", $"destination_{Id}_user"),new XAttribute("EXPRESSION", $"'{User}'")),
                new XElement("COL", new XAttribute("TAG", $"destination_{Id}_pwd"),new XAttribute("EXPRESSION", $"'{Password}'")),
                new XElement("COL", new XAttribute("TAG", $"destination_{Id}_sftp"),new XAttribute("EXPRESSION", $"'Y'")),
            });

            return elements;
        }
    }
}
