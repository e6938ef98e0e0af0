/*
 * Adds sender and recipient fields to a destination. They are read from and written to config
 * records tagged destination_{id}_from and destination_{id}_to, with values wrapped in single
 * quotes. Each override builds on the base: validation appends its messages to the base report,
 * and copying and config output handle the two fields after the base ones. Setters raise change
 * notifications so bound views update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace RegressionTool.Components.Forms.DestinationManagerForms.Models
{
    /// <summary>A destination that mails reports through an SMTP server ("host:port") from one address to others.</summary>
    public class EmailDestinationEntry : DestinationEntry
    {
        private string _From;
        private string _To;

        public string From
        {
            get { return _From; }
            set { _From = value; NotifyPropertyChanged("From"); }
        }

        /// <summary>The addresses mailed to, separated as the SMTP server expects.</summary>
        public string To
        {
            get { return _To; }
            set { _To = value; NotifyPropertyChanged("To"); }
        }

        public EmailDestinationEntry()
        {
            Type = DestinationType.EMAIL;
        }

        /// <summary>
        /// Trim('\'') strips the stored quotes, so a record value of 'a@b' becomes a@b. This loop
        /// skips tags for other ids or other fields.
        /// </summary>
        public EmailDestinationEntry(string id, Dictionary<string, string> idRecords) : base(id, idRecords)
        {
            Type = DestinationType.EMAIL;
            foreach (var tag in idRecords.Keys)
            {
                var value = idRecords[tag].Trim('\'');
                if (tag == $"destination_{id}_from")
                    From = value;
                else if (tag == $"destination_{id}_to")
                    To = value;
            }
        }

        /// <summary>The region's default mail settings.</summary>
        public EmailDestinationEntry(string from, string to, string server) : base(DestinationType.EMAIL, server, "EMAIL")
        {
            From = from;
            To = to;
        }

        public override string BuildDescription()
        {
            // With no user description the entry shows as "Empty Destination" whatever its
            // addresses; otherwise it reads like "Reports (mailto:a@b)".
            return string.IsNullOrEmpty(UserDescription) ? "Empty Destination" : $"{UserDescription} (mailto:{To})";
        }

        public override void CopyValues(DestinationEntry entry)
        {
            base.CopyValues(entry);
            // Server, From and To are copied only when the source is also an email entry. Any
            // other kind leaves them unchanged.
            if (entry is EmailDestinationEntry newEntry)
            {
                Server = newEntry.Server;
                From = newEntry.From;
                To = newEntry.To;
            }
        }

        public override string IsValid()
        {
            // Each missing field appends its own line ending in a newline, so all problems are
            // listed together.
            var report = base.IsValid();
            if (string.IsNullOrEmpty(Server))
                report += $"'Server' field is not specified.{Environment.NewLine}";
            if (string.IsNullOrEmpty(From))
                report += $"'From' field is not specified.{Environment.NewLine}";
            if (string.IsNullOrEmpty(To))
                report += $"'To' field is not specified.{Environment.NewLine}";
            return report;
        }

        public override IEnumerable<XElement> BuildConfigRecord()
        {
            // Values are written back inside single quotes, the form the constructor strips, so a
            // From of a@b is stored as EXPRESSION 'a@b'.
            return base.BuildConfigRecord().Concat(new[] {
                new XElement("COL", new XAttribute("TAG", $"destination_{Id}_from"), new XAttribute("EXPRESSION", $"'{From}'")),
                new XElement("COL", new XAttribute("TAG", $"destination_{Id}_to"), new XAttribute("EXPRESSION", $"'{To}'")),
            });
        }
    }
}
