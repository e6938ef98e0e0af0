using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace RegressionTool.Components.ComparisonDialogs
{
    /// <summary>
    /// Reads the dataset and matching definitions that the paged grid dialogs are opened with.
    /// </summary>
    public static class ComparisonDefinitions
    {
        /// <summary>
        /// Returns the formatProperties of a dataset definition and adds its column types to
        /// dataTypes. dataTypes is a JSON array held in a string; type names are upper-cased
        /// before the enum lookup, so "date" gives DATE.
        /// </summary>
        public static JObject ReadDataset(string path, Dictionary<string, Utils.Data> dataTypes)
        {
            JObject formatProperties = (JObject)JObject.Parse(File.ReadAllText(path))["formatProperties"];
            if (formatProperties["dataTypes"] != null)
            {
                foreach (JObject dataType in JArray.Parse((string)formatProperties["dataTypes"]))
                {
                    dataTypes[(string)dataType["header"]] = new Utils.Data((Utils.DataType)Enum.Parse(typeof(Utils.DataType), ((string)dataType["type"]).ToUpper()), (string)dataType["formatDetails"]);
                }
            }
            return formatProperties;
        }

        /// <summary>
        /// Adds the left key names to keyTags and, when both lists are present, the compare and
        /// show names. Returns the whole matching definition.
        /// </summary>
        public static JObject ReadMatching(string path, HashSet<string> keyTags, HashSet<string> compareTags, HashSet<string> showTags)
        {
            JObject definition = JObject.Parse(File.ReadAllText(path));
            keyTags.UnionWith(((JArray)definition["leftKeys"]).Values<string>());
            if (definition["toCompare"] != null && definition["toShow"] != null)
            {
                compareTags.UnionWith(((JArray)definition["toCompare"]).Values<string>());
                showTags.UnionWith(((JArray)definition["toShow"]).Values<string>());
            }
            return definition;
        }

        /// <summary>
        /// Reads the record lists of a comparison result element: lineMappings as
        /// "right:left" pairs separated by ';' (returned right to left), and the comma-separated
        /// duplicate, non-unique join, unmatched and within-tolerance record IDs, added to the
        /// given sets. Returns false when the element has no unmatchedRecords list (a result of
        /// the old comparison engine).
        /// </summary>
        public static bool ReadComparisonResult(XmlElement result, Dictionary<int, int> rightToLeftMappings, ISet<int> leftDuplicates, ISet<int> rightDuplicates, ISet<int> leftNonUniqueJoins, ISet<int> rightNonUniqueJoins, ISet<int> unmatched, ISet<int> withinTolerance)
        {
            Func<string, char, string[]> read = (tag, separator) =>
            {
                XmlNodeList nodes = result.GetElementsByTagName(tag);
                return nodes.Count > 0 && nodes[0].FirstChild != null ? nodes[0].FirstChild.InnerText.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
            };
            foreach (string pair in read("lineMappings", ';'))
            {
                string[] parts = pair.Split(':');
                rightToLeftMappings.Add(int.Parse(parts[0]), int.Parse(parts[1]));
            }
            var lists = new[] { Tuple.Create("leftDuplicateRecords", leftDuplicates), Tuple.Create("rightDuplicateRecords", rightDuplicates), Tuple.Create("leftNonUniqueJoins", leftNonUniqueJoins),
                Tuple.Create("rightNonUniqueJoins", rightNonUniqueJoins), Tuple.Create("unmatchedRecords", unmatched), Tuple.Create("matchedWithinToleranceRecords", withinTolerance) };
            foreach (var list in lists)
            {
                list.Item2.UnionWith(read(list.Item1, ',').Select(int.Parse));
            }
            return result.GetElementsByTagName("unmatchedRecords").Count > 0;
        }
    }
}
