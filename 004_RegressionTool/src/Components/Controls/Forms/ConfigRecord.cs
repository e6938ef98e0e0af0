using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Helpers;

namespace RegressionTool.Components.Controls.Forms
{
    /// <summary>
    /// One acquire configuration: where a file is fetched from (FTP, SQL, Artifactory) and where it goes in the
    /// test case. Stored as a JSON object in the definition and as one JSON line in AcquireConfiguration.cfg.
    /// </summary>
    public class ConfigRecord : NotifyPropertyChangedHelper
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public DataFileType FileType { get; set; }
        public string Server { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public bool IsSecureFTP { get; set; }
        public bool IsPasswordEncrypted { get; set; }
        public string URL { get; set; }
        public string SourceFile { get; set; }
        public string TargetFileName { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public DataFileFolder FileFolder { get; set; }

        private string _DisplayText;
        [JsonIgnore]
        public string DisplayText { get => _DisplayText; private set { _DisplayText = value; NotifyPropertyChanged(nameof(DisplayText)); } }

        public ConfigRecord() { }

        public ConfigRecord(DataFileType fileType) { FileType = fileType; }

        public ConfigRecord(JObject recordObject)
        {
            JsonConvert.PopulateObject(recordObject.ToString(), this);
            SetDisplayParameters();
        }

        public JObject GetRecordJObject() => JObject.FromObject(this);

        public string GetRecordString() => GetRecordJObject().ToString(Formatting.None);

        /// <summary>Sets the one-line text the record lists show: source, then target in the test case.</summary>
        public void SetDisplayParameters()
        {
            var source = string.IsNullOrEmpty(Server) ? URL : Server;
            DisplayText = $"{FileType}: {source}{SourceFile} -> {FileFolder}/{TargetFileName}";
        }
    }
}
