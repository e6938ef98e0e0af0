/*
 * Models regression tests and test cases, reads task status replies, and shows results and log
 * output in a WPF interface. Test and TestCase each move through an enumerated sequence of stages.
 * Each call to setState stores the new stage, the stage it replaces and the time the caller
 * supplies. Test can take its object type from the root or content of an XML payload, and
 * generateFinalState turns the stage a test stopped in into a nine-cell row of texts and colours.
 * TaskStatusReply parses an XML status reply into nested load details, files, records and reasons.
 * OutputWriterToRichTextBox timestamps text and appends it to a RichTextBox through the UI
 * dispatcher, and Command adapts a click handler to ICommand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using RegressionTool.Components.Helpers;
using RegressionTool;
using System.Windows.Controls;
using System.Windows;
using System.Xml.Serialization;
using System.Web.Services.Protocols;
using System.Windows.Media;
using System.Collections.Concurrent;
using System.Xaml;
using System.Windows.Threading;

namespace RegressionTool {
    /// <summary>
    /// One test item, moved through TestState stages by setState; its final row of results comes
    /// from generateFinalState.
    /// </summary>
    public class Test {
        /// <summary>
        /// Working stages come in pairs, X then POST_X. generateFinalState treats a test left in X
        /// as having failed in that stage, and a test left in POST_X as having passed it.
        /// </summary>
        public enum TestState {
            INITIAL,
            DELETE,
            POST_DELETE,
            LOAD,
            POST_LOAD,
            EXTRACT,
            POST_EXTRACT,
            COMPARE,
            FINISHED
        }

        private string name;
        private string objectType;
        private string routeName;
        private int num;
        private TestState state;
        /// <summary>
        /// Stays DateTime.MinValue until the first setState call.
        /// </summary>
        private DateTime lastReceivedLogTime;
        private TestState lastReceivedState;
        /// <summary>
        /// Null when the name, type and route constructor is used; holds the raw payload when the
        /// constructor that derives the type is used.
        /// </summary>
        private byte[] data = null;

        /// <summary>
        /// Used when the object type and route are already known. In that case data stays null and
        /// no XML is parsed.
        /// </summary>
        public Test(string name, string objectType, string routeName) {
            this.name = name;
            this.objectType = objectType;
            this.routeName = routeName;
            this.state = TestState.INITIAL;
            this.lastReceivedLogTime = DateTime.MinValue;
        }

        /// <summary>
        /// Builds a test from a raw payload. routeName is set to empty, and objectType comes from
        /// parsing the bytes as XML.
        /// </summary>
        public Test(byte[] data, string name) {
            this.data = data;
            this.name = name;
            this.routeName = "";
            this.state = TestState.INITIAL;
            this.lastReceivedLogTime = DateTime.MinValue;
            try {
                XmlDocument doc = new XmlDocument();
                // The bytes are decoded as UTF-8. Null data or text that is not well-formed XML
                // throws here, and the catch below then sets the type to UNKNOWN.
                doc.LoadXml(System.Text.Encoding.UTF8.GetString(data));
                // Two known root element names map straight to fixed type strings. Any other root
                // falls back to the first objectType element found anywhere in the document.
                if (doc.DocumentElement.Name.Equals("LOT_EGL_GEN_INTERFACE")) {
                    this.objectType = "WarehouseOpenLotXMLDBAPI";
                }
                else if (doc.DocumentElement.Name.Equals("POS_EGL_GEN_INTERFACE")) {
                    this.objectType = "WarehousePositionXMLDBAPI";
                }
                else {
                    XmlNodeList objType = doc.GetElementsByTagName("objectType");
                    // If there is no objectType element, Item(0) returns null and reading
                    // InnerText throws, which ends in UNKNOWN.
                    this.objectType = objType.Item(0).InnerText.Trim();
                }
            }
            catch (Exception) {
                // Any failure while deriving the type leaves the fixed marker "UNKNOWN" instead of
                // a null type.
                this.objectType = "UNKNOWN";
            }
        }

        public byte[] getData() {
            return data;
        }
        public string getObjectType() {
            return this.objectType;
        }
        public string getName() {
            return this.name;
        }
        public string getRouteName() {
            return this.routeName;
        }
        /// <summary>
        /// num is only stored and returned here; generateFinalState takes its number from the
        /// testNum argument instead.
        /// </summary>
        public void setNum(int num) {
            this.num = num;
        }
        public int getNum() {
            return this.num;
        }
        public TestState getState() {
            return this.state;
        }
        public DateTime getLastReceivedLogTime() {
            return this.lastReceivedLogTime;
        }
        public TestState getLastReceivedState() {
            return this.lastReceivedState;
        }

        /// <summary>
        /// The current state is copied into lastReceivedState before it is overwritten, so callers
        /// can compare the stage they had with the one just set. The time comes from the caller,
        /// not from the clock.
        /// </summary>
        public void setState(TestState newState, DateTime newStatusTime) {
            this.lastReceivedState = this.state;
            this.state = newState;
            this.lastReceivedLogTime = newStatusTime;
        }

        /// <summary>
        /// Cells are, in order: number, name, type, four stage columns (delete, load, extract,
        /// compare), a "-" cell and a message cell. Stages already passed get null in both arrays;
        /// the failed stage gets "ERROR:" plus the message in red; later stages get "-". For
        /// example, state LOAD with message "timeout" gives null at index 3, red "ERROR:timeout" at
        /// index 4, "-" at indexes 5 to 7 and "" at index 8.
        /// </summary>
        public void generateFinalState(int testNum, string finalMessage, out string[] statusMessages, out Color?[] colors) {
            // FINISHED is handled by default and sets both outputs to null, so callers must check
            // for null before using them.
            switch (this.state) {
                case TestState.INITIAL: {
                        // Nothing has started, so every stage cell shows "-" and the message goes
                        // in the last cell, coloured red.
                        statusMessages = new string[] { testNum + "", this.name, this.objectType, "-", "-", "-", "-", "-", finalMessage };
                        colors = new Color?[] { Colors.Transparent, Colors.Transparent, Colors.Transparent, Colors.Transparent, Colors.Transparent, Colors.Transparent, Colors.Transparent, Colors.Transparent, Colors.Red };
                        break;
                    }
                case TestState.DELETE: {
                        statusMessages = new string[] { testNum + "", this.name, this.objectType, "ERROR:" + finalMessage, "-", "-", "-", "-", "" };
                        colors = new Color?[] { Colors.Transparent, Colors.Transparent, Colors.Transparent, Colors.Red, Colors.Transparent, Colors.Transparent, Colors.Transparent, Colors.Transparent, Colors.Transparent };
                        break;
                    }
                case TestState.POST_DELETE: {
                        // A POST_ state carries no error, so the stage just completed is null and
                        // all later stage cells show "-".
                        statusMessages = new string[] { testNum + "", this.name, this.objectType, null, "-", "-", "-", "-", "" };
                        colors = new Color?[] { Colors.Transparent, Colors.Transparent, Colors.Transparent, null, Colors.Transparent, Colors.Transparent, Colors.Transparent, Colors.Transparent, Colors.Transparent };
                        break;
                    }
                case TestState.LOAD: {
                        statusMessages = new string[] { testNum + "", this.name, this.objectType, null, "ERROR:" + finalMessage, "-", "-", "-", "" };
                        colors = new Color?[] { Colors.Transparent, Colors.Transparent, Colors.Transparent, null, Colors.Red, Colors.Transparent, Colors.Transparent, Colors.Transparent, Colors.Transparent };
                        break;
                    }
                case TestState.POST_LOAD: {
                        statusMessages = new string[] { testNum + "", this.name, this.objectType, null, null, "-", "-", "-", "" };
                        colors = new Color?[] { Colors.Transparent, Colors.Transparent, Colors.Transparent, null, null, Colors.Transparent, Colors.Transparent, Colors.Transparent, Colors.Transparent };
                        break;
                    }
                case TestState.EXTRACT: {
                        statusMessages = new string[] { testNum + "", this.name, this.objectType, null, null, "ERROR:" + finalMessage, "-", "-", "" };
                        colors = new Color?[] { Colors.Transparent, Colors.Transparent, Colors.Transparent, null, null, Colors.Red, Colors.Transparent, Colors.Transparent, Colors.Transparent };
                        break;
                    }
                case TestState.POST_EXTRACT: {
                        statusMessages = new string[] { testNum + "", this.name, this.objectType, null, null, null, "-", "-", "" };
                        colors = new Color?[] { Colors.Transparent, Colors.Transparent, Colors.Transparent, null, null, null, Colors.Transparent, Colors.Transparent, Colors.Transparent };
                        break;
                    }
                case TestState.COMPARE: {
                        statusMessages = new string[] { testNum + "", this.name, this.objectType, null, null, null, "ERROR:" + finalMessage, "-", "" };
                        colors = new Color?[] { Colors.Transparent, Colors.Transparent, Colors.Transparent, null, null, null, Colors.Red, Colors.Transparent, Colors.Transparent };
                        break;
                    }
                default: {
                        statusMessages = null;
                        colors = null;
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Tracks one whole test case through the acquire, preprocessing, processing, reporting and
    /// comparison stages. It keeps the same state and time bookkeeping as Test but builds no result
    /// row.
    /// </summary>
    public class TestCase
    {
        public enum TestCaseState
        {
            INITIAL,
            ACQUIRE,
            POST_ACQUIRE,
            PREPROCESSING,
            POST_PREPROCESSING,
            PROCESSING,
            POST_PROCESSING,
            REPORTING,
            POST_REPORTING,
            COMPARISON,
            FINISHED
        }

        /// <summary>
        /// These properties have private setters and are assigned only in the constructor.
        /// </summary>
        public Utils.PerformanceTestCaseData PerformanceData { get; private set; }
        public string TestCaseDescription { get; private set; }
        /// <summary>
        /// The null initializer is always replaced by the constructor argument.
        /// </summary>
        public JiraLink JIRALink { get; private set; } = null;

        private string testCaseName;
        private TestCaseState state;
        private DateTime lastReceivedLogTime;
        private TestCaseState lastReceivedState;
        public TestCase(string testCaseName, string testCaseDescription, Utils.PerformanceTestCaseData performanceData, JiraLink jiraLink)
        {
            this.testCaseName = testCaseName;
            this.TestCaseDescription = testCaseDescription;
            this.JIRALink = jiraLink;
            this.state = TestCaseState.INITIAL;
            this.lastReceivedLogTime = DateTime.MinValue;
            this.PerformanceData = performanceData;
        }
        public string getTestCaseName()
        {
            return this.testCaseName;
        }
        public TestCaseState getState()
        {
            return this.state;
        }
        public DateTime getLastReceivedLogTime()
        {
            return this.lastReceivedLogTime;
        }
        public TestCaseState getLastReceivedState()
        {
            return this.lastReceivedState;
        }
        /// <summary>
        /// Works the same as Test.setState: the previous state is saved first, then the new state
        /// and the caller-supplied time are stored.
        /// </summary>
        public void setState(TestCaseState newState, DateTime newStatusTime)
        {
            this.lastReceivedState = this.state;
            this.state = newState;
            this.lastReceivedLogTime = newStatusTime;
        }
    }

    /// <summary>
    /// All parsing happens in the constructor. Fields and lists start as null or empty, so optional
    /// parts missing from the reply leave them that way.
    /// </summary>
    class TaskStatusReply {
        public string status = null;
        public string correlationId = null;
        public string businessTaskId = null;

        public string extractFileName = null;
        public List<LoadDetails> loadDetails = new List<LoadDetails>();
        public class LoadDetails {
            public string URI = null;
            public List<FileInfo> fileInfos = new List<FileInfo>();
        }
        public class FileInfo {
            public string fileName = null;
            public string type = null;
            public string statId = null;
            public List<Record> records = new List<Record>();
        }
        public class Record {
            public string detailId = null;
            public List<Reason> reasons = new List<Reason>();
        }
        public class Reason
        {
            public string reasonTypeEnum = null;
            public string reasonCode = null;
            public string description = null;
            public string reasonTag = null;
            public Reason(string reasonTypeEnum, string reasonCode, string description, string reasonTag)
            {
                this.reasonTypeEnum = reasonTypeEnum;
                this.reasonCode = reasonCode;
                this.description = description;
                this.reasonTag = reasonTag;
            }
            public Reason(string reasonTypeEnum, string reasonCode, string description)
            {
                this.reasonTypeEnum = reasonTypeEnum;
                this.reasonCode = reasonCode;
                this.description = description;
            }
            /// <summary>
            /// Joins the parts that are not null, putting " : " after each of the first three. For
            /// example, type "ERR", code "42" and no description or tag give "ERR : 42 : ". This is
            /// a plain method, not an override of ToString.
            /// </summary>
            public string toString() {
                StringBuilder sb = new StringBuilder();
                if (reasonTypeEnum != null) {
                    sb.Append(reasonTypeEnum + " : ");
                }
                if (reasonCode != null) {
                    sb.Append(reasonCode + " : ");
                }
                if (description != null) {
                    sb.Append(description + " : ");
                }
                if (reasonTag != null) {
                    sb.Append(reasonTag);
                }
                return sb.ToString();
            }
        }
        /// <summary>
        /// Reasons found under statusItem, kept separately from the reasons attached to each
        /// Record.
        /// </summary>
        public List<Reason> reasons = new List<Reason>();

        /// <summary>
        /// Searches the whole document and requires exactly one match. Zero or two or more matches
        /// throw, and the message gives the count.
        /// </summary>
        private XmlElement getElementNodeFromTSR(XmlDocument tsr, string elementName) {
            XmlNodeList els = tsr.GetElementsByTagName(elementName);
            if (els.Count != 1) {
                throw new Exception(els.Count + " '" + elementName + "' elements found in TSR instead of exactly one");
            }
            if (els.Item(0).NodeType != XmlNodeType.Element) {
                throw new Exception("'" + elementName + "' node has type different from 'ELEMENT_NODE'");
            }
            return els.Item(0) as XmlElement;
        }
        /// <summary>
        /// Only zero matches throws, even though the message says "exactly one". With several
        /// matches, the first descendant in document order is returned, and it may be nested at any
        /// depth.
        /// </summary>
        private XmlElement getElementNodeFromElement(XmlElement elem, string elementName) {
            XmlNodeList els = elem.GetElementsByTagName(elementName);
            if (els.Count == 0) {
                throw new Exception(els.Count + " '" + elementName + "' elements found in " + elem.LocalName + "' instead of exactly one");
            }
            if (els.Item(0).NodeType != XmlNodeType.Element) {
                throw new Exception("'" + elementName + "' node in '" + elem.LocalName + "' has type different from 'ELEMENT_NODE'");
            }
            return els.Item(0) as XmlElement;
        }
        /// <summary>
        /// Returns null instead of throwing when the element is absent, which marks it as optional.
        /// </summary>
        private XmlElement getElementNodeFromElementSilently(XmlElement elem, string elementName) {
            XmlElement result = null;
            try {
                result = getElementNodeFromElement(elem, elementName);
            }
            catch {

            }
            return result;
        }
        /// <summary>
        /// Returns the InnerText of the first descendant with this name, which joins the text of
        /// all nodes nested inside it. Zero matches throws.
        /// </summary>
        private string getTextNodeValueFromElement(XmlElement elem, string fieldName) {
            XmlNodeList text = elem.GetElementsByTagName(fieldName);
            if (text.Count == 0) {
                throw new Exception(text.Count + " '" + fieldName + "' fields found in '" + elem.LocalName + "' instead of exactly one");
            }

            return text.Item(0).InnerText;
        }
        /// <summary>
        /// Null means the field was absent. Callers store that null directly.
        /// </summary>
        private string getTextNodeValueFromElementSilently(XmlElement elem, string fieldName) {
            string result = null;
            try {
                result = getTextNodeValueFromElement(elem, fieldName);
            }
            catch {

            }
            return result;
        }

        /// <summary>
        /// The prefix is added in front of each child name. All four fields are optional, so any
        /// missing one stays null in the Reason.
        /// </summary>
        private Reason parseReason(XmlElement reasonElem, string additionToNodeNames = null) {
            string add = additionToNodeNames == null ? "" : additionToNodeNames;
            return new Reason(
                getTextNodeValueFromElementSilently(reasonElem, add + "reasonTypeEnum"),
                getTextNodeValueFromElementSilently(reasonElem, add + "reasonCode"),
                getTextNodeValueFromElementSilently(reasonElem, add + "description"),
                getTextNodeValueFromElementSilently(reasonElem, add + "reasonTag")
            );
        }
        /// <summary>
        /// Collects every descendant named "reason", with no prefix, and reads the detail id from
        /// eagleDetailId.
        /// </summary>
        private Record parseRecord(XmlElement recordElem) {
            Record record = new Record();
            record.detailId = getTextNodeValueFromElementSilently(recordElem, "eagleDetailId");
            XmlNodeList els = recordElem.GetElementsByTagName("reason");
            for (int i = 0, iMax = els.Count; i < iMax; i++) {
                if (els.Item(i).NodeType != XmlNodeType.Element) {
                    continue;
                }
                record.reasons.Add(parseReason(els.Item(i) as XmlElement));
            }

            return record;
        }
        private FileInfo parseFileInfo(XmlElement fileInfoElem) {
            FileInfo fileInfo = new FileInfo();
            fileInfo.fileName = getTextNodeValueFromElementSilently(fileInfoElem, "fileName");
            fileInfo.type = getTextNodeValueFromElementSilently(fileInfoElem, "type");
            // summary is optional; statId is read only when summary is present, and otherwise
            // stays null.
            XmlElement summaryElem = getElementNodeFromElementSilently(fileInfoElem, "summary");
            if (summaryElem != null) {
                fileInfo.statId = getTextNodeValueFromElementSilently(summaryElem, "eagleStatId");
            }
            // The search covers all descendants, so record elements nested at any depth under the
            // file element are included.
            XmlNodeList records = fileInfoElem.GetElementsByTagName("record");
            for (int i = 0, iMax = records.Count; i < iMax; i++) {
                if (records.Item(i).NodeType != XmlNodeType.Element) {
                    continue;
                }
                fileInfo.records.Add(parseRecord(records.Item(i) as XmlElement));
            }

            return fileInfo;
        }
        /// <summary>
        /// Files from every details element are merged into one fileInfos list, in document order.
        /// </summary>
        private LoadDetails parseLoadDetails(XmlElement loadDetailsElem) {
            LoadDetails loadDetails = new LoadDetails();
            loadDetails.URI = getTextNodeValueFromElementSilently(loadDetailsElem, "URI");
            var detailsColl = loadDetailsElem.GetElementsByTagName("details");
            for (int i = 0, iMax = detailsColl.Count; i < iMax; i++) {
                if (detailsColl.Item(i).NodeType != XmlNodeType.Element) {
                    continue;
                }
                var detailsElem = detailsColl.Item(i) as XmlElement;
                var fileElemColl = detailsElem.GetElementsByTagName("file");
                for (int j = 0, jMax = fileElemColl.Count; j < jMax; j++) {
                    if (fileElemColl.Item(j).NodeType != XmlNodeType.Element) {
                        continue;
                    }
                    loadDetails.fileInfos.Add(parseFileInfo(fileElemColl.Item(j) as XmlElement));
                }
            }

            return loadDetails;
        }
        /// <summary>
        /// The required path is WelriLor, then statusItem holding status, then taskIdentifier
        /// holding correlationId and businessTaskId; a missing step throws out of the constructor.
        /// The prefix is added to these names but not to WelriLor. For example, prefix "x:" makes
        /// the code look for elements named "x:statusItem" and "x:status".
        /// </summary>
        public TaskStatusReply(XmlDocument tsr, string additionToNodeNames) {
            string add = additionToNodeNames == null ? "" : additionToNodeNames;
            XmlElement welriLor = getElementNodeFromTSR(tsr, "WelriLor");
            XmlElement statusItem = getElementNodeFromElement(welriLor, add + "statusItem");
            this.status = getTextNodeValueFromElement(statusItem, add + "status");
            this.extractFileName = getTextNodeValueFromElementSilently(statusItem, add + "extractFilename");
            XmlElement taskId = getElementNodeFromElement(statusItem, add + "taskIdentifier");
            this.correlationId = getTextNodeValueFromElement(taskId, add + "correlationId");
            this.businessTaskId = getTextNodeValueFromElement(taskId, add + "businessTaskId");
            // taskUnit and everything under it are looked up without the prefix.
            XmlElement taskUnit = getElementNodeFromElementSilently(statusItem, "taskUnit");
            if (taskUnit != null) {
                var LoadDetailss = taskUnit.GetElementsByTagName("loadDetails");
                for (int i = 0, iMax = LoadDetailss.Count; i < iMax; i++) {
                    if (LoadDetailss.Item(i).NodeType != XmlNodeType.Element) {
                        continue;
                    }
                    this.loadDetails.Add(parseLoadDetails(LoadDetailss.Item(i) as XmlElement));
                }
            }
            // The search covers all descendants of statusItem. With an empty prefix it also picks
            // up reason elements inside taskUnit records, so those reasons appear both here and in
            // their Record.
            var reasonColl = statusItem.GetElementsByTagName(add + "reason");
            for (int i = 0, iMax = reasonColl.Count; i < iMax; i++) {
                if (reasonColl.Item(i).NodeType != XmlNodeType.Element) {
                    continue;
                }
                // The original argument is passed on, and it may be null; parseReason turns null
                // into an empty prefix.
                this.reasons.Add(parseReason(reasonColl.Item(i) as XmlElement, additionToNodeNames));
            }

        }
    }

    class OutputWriterToRichTextBox : OutputWriter {
        RichTextBox textBox;
        public OutputWriterToRichTextBox(RichTextBox textBox) {
            this.textBox = textBox;
        }
        /// <summary>
        /// Synchronized locks on the instance, so callers on different threads build their
        /// timestamps and queue their dispatcher work one at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void print(string text, Color color, string targetTimeZone, bool omitTimestamp = false) {
            // targetTimeZone is a TimeSpan string giving a fixed offset with no daylight saving.
            // For example, with a local offset of +01:00 and "03:00", the stamp is two hours
            // ahead. An empty or null value uses local time. An offset that cannot be parsed
            // throws out of print, because this line is outside the try.
            DateTime serverTime = String.IsNullOrEmpty(targetTimeZone) ?
                DateTime.Now :
                TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.Local,
                    TimeZoneInfo.CreateCustomTimeZone(
                        "serverTimeZone",
                        TimeSpan.Parse(targetTimeZone),
                        "serverTimeZone",
                        "serverTimeZone")
                    );
            // The time part of the stamp uses dashes, for example "[2000-01-01 13-05-09]: ".
            text = omitTimestamp ? text : ("[" + serverTime.ToString("yyyy-MM-dd HH-mm-ss") + "]: " + text);
            try {
                // The try covers only queuing the work. Exceptions inside the lambda are raised
                // later on the UI thread and are not caught here.
                textBox.Dispatcher.InvokeAsync(() => { //dispatch to the main thread UI to update the text box
                    if (text.EndsWith(Environment.NewLine)) {
                        //strip the trailing line break and add the text as its own paragraph so that paragraph has one line only
                        text = text.Substring(0, text.LastIndexOf(Environment.NewLine));
                        textBox.Document.Blocks.Add(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(text) {
                            Foreground = new System.Windows.Media.SolidColorBrush(color)
                        }));
                    }
                    else {
                        // Text without a trailing line break is inserted at the end of the
                        // document, so the next call continues on the same line. The colour is
                        // applied only to the range just inserted.
                        System.Windows.Documents.TextRange tr = new System.Windows.Documents.TextRange(textBox.Document.ContentEnd, textBox.Document.ContentEnd);
                        tr.Text = text;
                        tr.ApplyPropertyValue(System.Windows.Documents.TextElement.ForegroundProperty, new SolidColorBrush(color));
                    }
                    // Scrolls after every call so the newest output stays visible.
                    textBox.ScrollToEnd();
                });
            }
            catch (Exception) {
            }
        }
        public void print(string text, string targetTimeZone, bool omitTimestamp = false) {
            this.print(text, Colors.Black, targetTimeZone, omitTimestamp);
        }
        public void println(string text, Color color, string targetTimeZone, bool omitTimestamp = false) {
            this.print(text + Environment.NewLine, color, targetTimeZone, omitTimestamp);
        }
        public void println(string text, string targetTimeZone, bool omitTimestamp = false) {
            this.println(text, Colors.Black, targetTimeZone, omitTimestamp);
        }
        /// <summary>
        /// Writes an empty line, which still carries a timestamp unless omitTimestamp is true.
        /// </summary>
        public void println(string targetTimeZone, bool omitTimestamp = false) {
            this.println("", targetTimeZone, omitTimestamp);
        }
        public void saveToFile(string fileName) {
        }
    }

    /// <summary>
    /// Wraps a click-style handler as an ICommand. CanExecute always returns true, and Execute
    /// ignores its argument, calling the handler with this command as sender and null event args,
    /// so handlers must not use e.
    /// </summary>
    public class Command : System.Windows.Input.ICommand {
        public delegate void ButtonOnClickHandler(object sender, RoutedEventArgs e);
        private ButtonOnClickHandler handler;
        public event EventHandler CanExecuteChanged;
        public Command(ButtonOnClickHandler handler) {
            this.handler = handler;
        }
        public void Execute(object obj) {
            handler.Invoke(this, null);
        }
        public bool CanExecute(object obj) {
            return true;
        }
    }
}
