using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.ComparisonDialogs;
using RegressionTool.Components.Helpers;

namespace RegressionTool.Components.Workbench
{
    /// <summary>
    /// Editor of a matching definition (matchingdefs/NAME.json): the format and the left and right dataset
    /// definitions it joins, and for each column of the datasets whether it is a key, compared or shown.
    /// </summary>
    public partial class MatchingDefinition : UserControl, WorkbenchWindow
    {
        public enum ValidationStatus { OK, WARNING, ERROR }

        /// <summary>One column of the matched datasets and its role in the matching.</summary>
        public class MatchingColumn
        {
            public string Name { get; set; }
            public int Order { get; set; }
            public bool IsKey { get; set; }
            public bool IsCompared { get; set; }
            public bool IsShown { get; set; }
        }

        /// <summary>The formats in the order of the dataset editor's format list.</summary>
        public static readonly string[] Formats = { "DELIMITED", "TAGVALUE", "XML", "WELRILOR", "JSON" };

        public ObservableCollection<MatchingColumn> Columns { get; } = new ObservableCollection<MatchingColumn>();
        public string MatchingDefinitionName { get; set; }
        public bool IsExsistInRegion { get; set; }
        public bool IsCore { get; set; }

        public MatchingDefinition(string matchingContent = null, string matchingName = null, bool isCore = false)
        {
            MatchingDefinitionName = matchingName;
            IsCore = isCore;
            IsExsistInRegion = matchingName != null;
            DataContext = this;
            InitializeComponent();
            FormatBox.ItemsSource = Formats;
            if (string.IsNullOrEmpty(matchingContent))
            {
                FormatBox.SelectedIndex = 0;
                return;
            }
            JObject matching = JObject.Parse(matchingContent);
            FormatBox.SelectedItem = ((string)matching["format"])?.ToUpper();
            LeftDatasetBox.Text = (string)matching["leftDataset"];
            RightDatasetBox.Text = (string)matching["rightDataset"];
            var keys = new HashSet<string>();
            var compared = new HashSet<string>();
            var shown = new HashSet<string>();
            ReadThroughTempFile(matchingContent, path => ComparisonDefinitions.ReadMatching(path, keys, compared, shown));
            foreach (string name in keys.Union(compared).Union(shown))
                Columns.Add(new MatchingColumn { Name = name, Order = Columns.Count, IsKey = keys.Contains(name), IsCompared = compared.Contains(name), IsShown = shown.Contains(name) });
        }

        /// <summary>
        /// Lists the datasets of the chosen format in the region, and adds the columns of the chosen datasets
        /// that the matching does not hold yet, in their dataset order.
        /// </summary>
        public void RefreshDataset()
        {
            string format = FormatBox.SelectedItem as string;
            if (format == null)
                return;
            string[] datasets = null;
            var headers = new List<string>();
            string left = LeftDatasetBox.Text, right = RightDatasetBox.Text;
            Utils.ExecuteActionInBackground(() =>
            {
                datasets = Utils.DownloadFolderListing("dynamic/msgcenter/auto_tester/datasetdefs/" + format, true);
                foreach (string dataset in new[] { left, right }.Where(x => !string.IsNullOrEmpty(x)).Distinct())
                    headers.AddRange(ReadDatasetHeaders(format, dataset));
            }, "Reading datasets...", "Loading", null, null, false);
            var names = (datasets ?? new string[0]).Where(x => x.EndsWith(".json")).Select(Path.GetFileNameWithoutExtension).ToList();
            LeftDatasetBox.ItemsSource = names;
            RightDatasetBox.ItemsSource = names;
            foreach (string header in headers.Distinct().Where(x => !Columns.Any(y => y.Name == x)))
                Columns.Add(new MatchingColumn { Name = header, Order = Columns.Count });
        }

        /// <summary>The column headers of a dataset definition of the region, as its data types name them.</summary>
        private static IEnumerable<string> ReadDatasetHeaders(string format, string dataset)
        {
            string content = Utils.ReadFileFromRegion("dynamic/msgcenter/auto_tester/datasetdefs/" + format + "/" + dataset + ".json");
            var dataTypes = new Dictionary<string, Utils.Data>();
            ReadThroughTempFile(content, path => ComparisonDefinitions.ReadDataset(path, dataTypes));
            return dataTypes.Keys;
        }

        /// <summary>Hands content to a reader of files (definition readers, data parsers) through a temp file.</summary>
        internal static T ReadThroughTempFile<T>(string content, Func<string, T> read)
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, content);
                return read(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>Puts the columns back in the order they were read in, dropping a sort chosen on the grid.</summary>
        public void RestoreFileOrder()
        {
            List<MatchingColumn> ordered = Columns.OrderBy(x => x.Order).ToList();
            Columns.Clear();
            foreach (MatchingColumn column in ordered)
                Columns.Add(column);
            DatasetFormBase.ClearSort(ColumnsGrid);
        }

        /// <summary>Both datasets and a key are required; a matching that compares nothing only warns.</summary>
        public ValidationStatus ValidateMatching(out string message)
        {
            var errors = new List<string>();
            if (string.IsNullOrEmpty(LeftDatasetBox.Text) || string.IsNullOrEmpty(RightDatasetBox.Text))
                errors.Add("Left and right datasets must be chosen");
            if (!Columns.Any(x => x.IsKey))
                errors.Add("At least one key column must be chosen");
            if (errors.Count > 0)
            {
                message = string.Join(Environment.NewLine, errors);
                return ValidationStatus.ERROR;
            }
            if (!Columns.Any(x => x.IsCompared))
            {
                message = "No column is compared";
                return ValidationStatus.WARNING;
            }
            message = string.Empty;
            return ValidationStatus.OK;
        }

        /// <summary>The matching as saved: format, both datasets, and the key, compared and shown columns.</summary>
        public JObject GetMatchingObject()
        {
            return new JObject
            {
                { "format", FormatBox.SelectedItem as string },
                { "leftDataset", LeftDatasetBox.Text },
                { "rightDataset", RightDatasetBox.Text },
                { "leftKeys", new JArray(Columns.Where(x => x.IsKey).Select(x => x.Name)) },
                { "toCompare", new JArray(Columns.Where(x => x.IsCompared).Select(x => x.Name)) },
                { "toShow", new JArray(Columns.Where(x => x.IsShown).Select(x => x.Name)) }
            };
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshDataset();
        }
    }
}
