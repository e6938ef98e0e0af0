using static SolmeNex.DataExchange.FileManager;
using RegressionTool.Components.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using FileInfo = SolmeNex.DataExchange.FileManager.FileInfo;

namespace RegressionTool.Components.Forms.DestinationManagerForms.Models {
    /// <summary>
    /// Holds the destination list for the UI. Every config change is read fresh from the region,
    /// written to the custom file (and to the base file when records read from it are removed),
    /// and then the whole list is rebuilt from the document that was written.
    /// </summary>
    public class DestinationManager : NotifyPropertyChangedHelper {
        public ObservableCollection<DestinationEntry> Entries {
            get {
                return _Entries;
            }
            set {
                _Entries = value;
                NotifyPropertyChanged("Entries");
            }
        }
        private ObservableCollection<DestinationEntry> _Entries;
        /// <summary>
        /// Adds and edits are written to this custom file. The base w_config is saved only when
        /// records read from it are removed.
        /// </summary>
        private static string WCONFIG_CUSTOM_PATH = "dynamic/msgcenter/welrilor-2-0_custom_cm/w_config_custom.inc";
        private static string WCONFIG_PATH = "dynamic/msgcenter/welrilor-2-0_custom_cm/w_config.inc";

        public DestinationManager() : this(Enumerable.Empty<DestinationEntry>()) { }

        public DestinationManager(IEnumerable<DestinationEntry> entries) {
            Entries = new ObservableCollection<DestinationEntry>(entries ?? Enumerable.Empty<DestinationEntry>());
        }

        public void ReloadDestinationsList() {
            // Reload destinations
            var defaultSinks = ReadAndParseConfigData();
            Entries = new ObservableCollection<DestinationEntry>(defaultSinks ?? Enumerable.Empty<DestinationEntry>());
        }

        public void DeleteEntryInConfig(DestinationEntry entry) {
            try {
                XDocument config = ReadConfig();

                // Find all current records
                var currentRecords = config.Root.Elements("COL").Where(x => ((string)x.Attribute("TAG"))?.StartsWith($"destination_{entry.Id}_", StringComparison.Ordinal) == true);
                bool fromBase = currentRecords.Any(x => x.Annotation<string>() == WCONFIG_PATH);

                // Remove existing record data
                currentRecords.Remove();

                WriteConfig(config, fromBase);

                // Replacing the collection rather than editing it raises the Entries change
                // notification, so bindings pick up the new list.
                Entries = new ObservableCollection<DestinationEntry>(ParseConfigData(config));
            } catch (Exception ex) {
                throw new Exception("Failed to remove record. Reasons: " + Environment.NewLine + ex.Message);
            }
        }

        public void AddNewTempEntry(DestinationEntry entry) {
            // Adds to the in-memory list only. Nothing is written until AddEntryInConfig runs.
            Entries.Add(entry);
        }

        public void AddEntryInConfig(DestinationEntry entry) {
            try {
                XDocument config = ReadConfig();

                var recordData = entry.BuildConfigRecord();

                // Add new record data
                config.Root.Add(recordData);

                WriteConfig(config);

                // The rebuilt list comes from the document just written, so it includes default
                // destinations and is ordered by Id.
                Entries = new ObservableCollection<DestinationEntry>(ParseConfigData(config));
            } catch (Exception ex) {
                throw new Exception("Failed to add record. Reasons: " + Environment.NewLine + ex.Message);
            }
        }

        public void UpdateEntryInConfig(DestinationEntry entry) {
            try {
                XDocument config = ReadConfig();

                // Find all current records
                var currentRecords = config.Root.Elements("COL").Where(x => ((string)x.Attribute("TAG"))?.StartsWith($"destination_{entry.Id}_", StringComparison.Ordinal) == true);
                bool fromBase = currentRecords.Any(x => x.Annotation<string>() == WCONFIG_PATH);

                // Remove existing record data
                currentRecords.Remove();

                // Build record data using new entry
                var recordData = entry.BuildConfigRecord();

                // Add new record data
                config.Root.Add(recordData);

                WriteConfig(config, fromBase);

                Entries = new ObservableCollection<DestinationEntry>(ParseConfigData(config));
            } catch (Exception ex) {
                throw new Exception("Failed to update record. Reasons: " + Environment.NewLine + ex.Message);
            }
        }

        public static IEnumerable<DestinationEntry> ReadAndParseConfigData() {
            XDocument config = ReadConfig();
            return ParseConfigData(config);
        }

        public static DestinationManager LoadDestinationsManager() {
            XDocument config = ReadConfig();
            var entries = ParseConfigData(config);
            return new DestinationManager(entries);
        }

        private static IEnumerable<DestinationEntry> ParseConfigData(XDocument configData) {
            try {
                // The "//root/COL" path relies on ReadConfig wrapping both files in a synthetic
                // <root> element.
                var destinationRecords = configData.XPathSelectElements($"//root/COL[starts-with(@TAG,'destination_')]");
                List<string> destLabels = new List<string>();
                Dictionary<string, string> buffer = new Dictionary<string, string>();

                // Get all destination entries and add tags and values to a buffer
                foreach (var messageRecord in destinationRecords) {
                    string tag = messageRecord.Attribute("TAG")?.Value;
                    string expression = messageRecord.Attribute("EXPRESSION")?.Value;

                    if (tag == null || expression == null) {
                        continue;
                    }

                    // A well-formed tag splits into three parts, for example
                    // "destination_1a2b3c4d_server" gives ["destination","1a2b3c4d","server"]. Any
                    // other count, such as an id containing '_', skips the record.
                    var splitter = tag.Split('_');

                    // Check that the tag looks correct: destination_{id}_{(type || server || description)}
                    if (splitter.Length == 3) {
                        string id = splitter[1];

                        if (!destLabels.Contains(id)) {
                            destLabels.Add(id);
                        }

                        // When a tag appears in both the base and the custom file, the first one
                        // read wins.
                        if (!buffer.ContainsKey(tag)) {
                            buffer.Add(tag, expression);
                        }

                        if (tag == $"destination_{id}_type" && !buffer.ContainsKey($"destination_{id}_description")) {
                            var descRecord = messageRecord.Attribute("USERDESCRIPTION")?.Value;
                            // As with the other tags, the first type element read for an id gives
                            // the description. The description value can be null when the
                            // attribute is missing.
                            buffer.Add($"destination_{id}_description", descRecord);
                        }
                    }
                }

                List<DestinationEntry> records = new List<DestinationEntry>();

                foreach (string id in destLabels) {
                    if (buffer.ContainsKey($"destination_{id}_type")) {
                        // Get type
                        string type = buffer[$"destination_{id}_type"];
                        type = type.Trim('\'');
                        DestinationType destType = DestinationType.FTP;
                        // Check if type is valid
                        if (Enum.TryParse(type, out destType)) {
                            // Group corresponding records with a destination id
                            var idRecords = buffer.Where(x => x.Key.StartsWith($"destination_{id}_"))
                                .ToDictionary(x => x.Key, x => x.Value);

                            switch (destType) {
                                case DestinationType.EMAIL:
                                    records.Add(new EmailDestinationEntry(id, idRecords));
                                    break;
                                case DestinationType.FTP:
                                    // Check if FTP is being done over an SFTP protocol
                                    if (idRecords.ContainsKey($"destination_{id}_sftp") && idRecords[$"destination_{id}_sftp"] == "'Y'") {
                                        // This receives the whole buffer rather than the per-id
                                        // records, so the entry constructor must filter keys by
                                        // its own id.
                                        records.Add(new SftpDestinationEntry(id, buffer));
                                    } else {
                                        records.Add(new FtpDestinationEntry(id, idRecords));
                                    }
                                    break;
                                case DestinationType.SFTP:
                                    records.Add(new SftpDestinationEntry(id, buffer));
                                    break;
                            }
                        }
                    }
                }

                var defaultRecords = ParseDefaultDestinations(configData);
                records.AddRange(defaultRecords);
                // The result is a deferred OrderBy, so ordering runs when the caller enumerates
                // it. Any exception from that point escapes this try block.
                return records.OrderBy(x => x.Id);
            } catch (Exception ex) {
                throw new Exception("Error on parsing destination entries from configuration file. Reasons: " + Environment.NewLine + ex.Message);
            }
        }

        internal void RemoveTempEntry(DestinationEntry entry) {
            Entries.Remove(entry);
        }

        private static IEnumerable<DestinationEntry> ParseDefaultDestinations(XDocument configData) {
            try {
                var destinationRecords = configData.XPathSelectElements($"//root/COL[starts-with(@TAG,'FTP_') or starts-with(@TAG,'SFTP_') or starts-with(@TAG,'W_S')]");
                Dictionary<string, string> buffer = new Dictionary<string, string>();

                // Get all destination entries and add tags and values to a buffer
                foreach (var messageRecord in destinationRecords) {
                    string tag = messageRecord.Attribute("TAG")?.Value;
                    string expression = messageRecord.Attribute("EXPRESSION")?.Value;

                    if (tag == null || expression == null) {
                        continue;
                    }

                    // The tag check repeats the XPath filter. Only the first occurrence of each
                    // tag is kept, and its quotes are stripped.
                    if ((tag.StartsWith("FTP_") || tag.StartsWith("SFTP_") || tag.StartsWith("W_S")) && !buffer.ContainsKey(tag)) {
                        buffer[tag] = expression.Trim('\'');
                    }
                }

                List<DestinationEntry> records = new List<DestinationEntry>();
                List<string> protocols = new List<string>() { "FTP", "SFTP" };

                // FTP/SFTP
                foreach (string protocol in protocols) {
                    // A default FTP or SFTP destination is created only when all four settings
                    // exist and are non-empty. Any gap means no entry is created.
                    if (buffer.ContainsKey(protocol + "_URL") && buffer.ContainsKey(protocol + "_USER") && buffer.ContainsKey(protocol + "_PWD") && buffer.ContainsKey(protocol + "_REPLY_LOCATION") &&
                        !string.IsNullOrEmpty(buffer[protocol + "_URL"]) && !string.IsNullOrEmpty(buffer[protocol + "_USER"]) && !string.IsNullOrEmpty(buffer[protocol + "_PWD"]) && !string.IsNullOrEmpty(buffer[protocol + "_REPLY_LOCATION"])) {
                        if (protocol == "FTP") {
                            records.Add(new FtpDestinationEntry(buffer[protocol + "_URL"], buffer[protocol + "_USER"], buffer[protocol + "_PWD"], buffer[protocol + "_REPLY_LOCATION"]));
                        } else if (protocol == "SFTP") {
                            records.Add(new SftpDestinationEntry(buffer[protocol + "_URL"], buffer[protocol + "_USER"], buffer[protocol + "_PWD"], buffer[protocol + "_REPLY_LOCATION"]));
                        }
                    }
                }

                // Email
                if (buffer.ContainsKey("W_SMTPSERVER") && buffer.ContainsKey("W_SENDMAILFROM") && buffer.ContainsKey("W_SMTPPORT") && buffer.ContainsKey("W_SENDMAILTO") &&
                    !string.IsNullOrEmpty(buffer["W_SMTPSERVER"]) && !string.IsNullOrEmpty(buffer["W_SENDMAILFROM"]) && !string.IsNullOrEmpty(buffer["W_SMTPPORT"]) && !string.IsNullOrEmpty(buffer["W_SENDMAILTO"])) {

                    string port = buffer["W_SMTPPORT"];
                    // The port is always non-empty at this point, so the server becomes host:port,
                    // for example "smtp.host:25".
                    string server = buffer["W_SMTPSERVER"] + (string.IsNullOrEmpty(port) ? "" : ":" + port);

                    records.Add(new EmailDestinationEntry(buffer["W_SENDMAILFROM"], buffer["W_SENDMAILTO"], server));
                }

                return records;
            } catch (Exception ex) {
                throw new Exception("Error on parsing default destination entries from configuration file. Reasons: " + Environment.NewLine + ex.Message);
            }
        }

        private static XDocument ReadConfig() {
            try {
                // Check if config is split in two
                string wConfig = string.Empty;
                string wConfigCustom = string.Empty;

                // A missing or unreadable base file counts as empty, and so does a missing custom
                // file, so either file alone is enough; a custom file that is there but cannot be
                // read fails the read, as a save would otherwise replace it with the change alone.
                try {
                    // Read base w_config
                    var wConfigData = Utils.ReadFileFromRegion(WCONFIG_PATH);
                    wConfig += wConfigData;
                } catch { }

                try {
                    // Read custom w_config
                    var wConfigCustomData = Utils.ReadFileFromRegion(WCONFIG_CUSTOM_PATH);
                    wConfigCustom += wConfigCustomData;
                } catch when (!Utils.DownloadFolderListing(Path.GetDirectoryName(WCONFIG_CUSTOM_PATH), false).Contains(Path.GetFileName(WCONFIG_CUSTOM_PATH))) { }

                // Join configs
                string resultConfig = "<root>" + wConfig + wConfigCustom + "</root>";

                // Build document, by default it will point to custom config
                // so all add/edit operations will be targeted at the custom config
                XDocument document = XDocument.Parse(resultConfig);
                // Elements that came from the base file are marked so they are not written to the custom file
                int baseCount = XElement.Parse("<root>" + wConfig + "</root>").Elements().Count();
                foreach (var element in document.Root.Elements().Take(baseCount).ToList()) {
                    element.AddAnnotation(WCONFIG_PATH);
                }
                return document;
            } catch (Exception ex) {
                throw new Exception("Failed to read configuration file from region. Reasons: " + Environment.NewLine + ex.Message);
            }
        }

        public static void WriteConfig(XDocument config, bool withBase = false) {
            try {
                // Build final config
                string resultConfig = string.Join(Environment.NewLine, config.Root.Elements().Where(x => x.Annotation<string>() != WCONFIG_PATH).Select(x => x.ToString()));

                Exception exceptionBuffer = null;

                bool success = Utils.SaveByList(
                    dataList: new List<FileInfo> {
                        new FileInfo {
                            FileData=resultConfig,
                            FileFolder=WCONFIG_CUSTOM_PATH.Substring(0,WCONFIG_CUSTOM_PATH.LastIndexOf("/")+1),
                            FileName=Path.GetFileName(WCONFIG_CUSTOM_PATH)
                        },
                        // The base file is saved too when records read from it were removed
                        new FileInfo {
                            FileData=string.Join(Environment.NewLine, config.Root.Elements().Where(x => x.Annotation<string>() == WCONFIG_PATH).Select(x => x.ToString())),
                            FileFolder=WCONFIG_PATH.Substring(0,WCONFIG_PATH.LastIndexOf("/")+1),
                            FileName=Path.GetFileName(WCONFIG_PATH)
                        }
                    }.Take(withBase ? 2 : 1).ToList(), out exceptionBuffer);

                if (!success) {
                    // SaveByList reports failure through its out parameter, and that exception is
                    // rethrown here.
                    throw exceptionBuffer;
                }
            } catch (Exception ex) {
                // Here the inner exception is kept, unlike the other wrappers, which pass on only
                // the message.
                throw new Exception("Failed to save configuration file changes on region. Reasons: " + Environment.NewLine + ex.Message, ex);
            }
        }
    }
}
