/*
 * Reads and writes one distribution location as JSON. A missing type becomes Folder, a missing
 * location becomes an empty string, and the type is written back as its enum name.
 */
using Newtonsoft.Json.Linq;
using System;

namespace RegressionTool.Editors.TemplatedTestCase
{
    /// <summary>A place the reporting phase distributes its reports to, stored as {"type": ..., "location": ...}.</summary>
    public class DistributionLocationsRecord
    {
        public DistributionLocationTypeEnum Type { get; set; }
        public string Location { get; set; }

        public DistributionLocationsRecord(JObject recordObject)
        {
            // Enum.Parse is case-sensitive here and throws ArgumentException for a name the enum
            // lacks, or for an empty string.
            Type = recordObject["type"] != null ? (DistributionLocationTypeEnum)Enum.Parse(typeof(DistributionLocationTypeEnum), (string)recordObject["type"]) : DistributionLocationTypeEnum.Folder;
            Location = (string)recordObject["location"] ?? string.Empty;
        }

        public JObject BuildJson() => new JObject { ["type"] = Type.ToString(), ["location"] = Location };
    }
}
