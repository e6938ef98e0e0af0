using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RegressionTool.XMLGridComparison
{
    /// <summary>
    /// The XML grid comparison's record model: a record (ListItem) holds one GridElement per compared
    /// node, keyed by the node name and its index, such as "Price[0]"; each element keeps the part of
    /// the comparison it shows. The single-record view and the XML cell converters read it.
    /// </summary>
    public class XMLGridComparisonDialogFull
    {
        public enum PartState { NORMAL, DIFFERENCE, EXTRA, MISSING }
        public enum PartSpecialState { NONE, IGNORE }

        /// <summary>One compared node: how it lines up and where it sits in the document.</summary>
        public class Part
        {
            public PartState state;
            public PartSpecialState specialState;
            public string nodeName;
            public string pathFromRoot;
        }

        /// <summary>One record: its key values and its compared nodes.</summary>
        public class ListItem
        {
            public SortedDictionary<string, string> KeyValues { get; } = new SortedDictionary<string, string>();
            public Dictionary<string, GridElement> Items { get; } = new Dictionary<string, GridElement>();
        }

        /// <summary>One line of a record: the node's left and right values, their colours, the difference and its review.</summary>
        public class GridElement
        {
            public ListItem RecordItem { get; set; }
            public Part OriginatingPart { get; set; }
            public string NodeName { get; set; }
            public string OriginalContentText { get; set; }
            public string ReportingContentText { get; set; }
            public string DiffMessage { get; set; }
            public SolidColorBrush OriginalContentColor { get; set; } = new SolidColorBrush(Colors.White);
            public SolidColorBrush ReportingContentColor { get; set; } = new SolidColorBrush(Colors.White);
            public Visibility Visibility { get; set; } = Visibility.Visible;
            public Visibility RecordVisibility { get; set; } = Visibility.Visible;
            public bool InSelect { get; set; }
            /// <summary>Index into the view's name/path choice: 0 keys the comment by node name, 1 by path.</summary>
            public int NamePathTypeIndex { get; set; }
            /// <summary>The text boxes that show the values, kept for searching inside them.</summary>
            public TextBox OriginalContentBox { get; set; }
            public TextBox ReportingContentBox { get; set; }

            /// <summary>Index into the view's status list: Unknown, Ignore, Triage, Error.</summary>
            public int EntryTypeIndex { get; set; }
            public string Comment { get; set; }
        }
    }
}
