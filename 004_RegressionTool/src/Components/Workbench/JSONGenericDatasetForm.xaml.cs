/*
 * A WPF control for JSON data: the user loads or pastes JSON text and sets a record path, and the
 * control lists the element headers found in that text, each with a sample value. Every change to
 * the viewer text writes the text to a temporary file, runs a JSONParser over it and rebuilds
 * Elements. Type settings for headers that are already known are kept. getData and setData turn
 * the record path, file name, packed text and type list into a string dictionary and back. A
 * bool-to-visibility converter is included.
 */
using SolmeNex.Serialization;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Parsers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SolmeNex.Core;

namespace RegressionTool.Components.Workbench {
    /// <summary>
    /// Interaction logic for JSONGenericDatasetForm.xaml
    /// </summary>
    public partial class JSONGenericDatasetForm : UserControl, IDS_Common {

        /// <summary>
        /// Always reports false, and assignments are ignored, so auto-mapping is never on for this
        /// form.
        /// </summary>
        public bool IsAutoMappingEnabled {
            get => false;
            set {
            }
        }
        public bool IsLoadFromTaskEnabled {
            get => false;
            set {
            }
        }
        public event EventHandler LoadFromTask;
        bool _IsSource = false;
        public bool IsSource {
            get { return _IsSource; }
            set { _IsSource = value; }
        }

        /// <summary>
        /// Elements is cleared before parsing. If parsing throws, the list stays empty and the
        /// warning is shown, but dataTypes is not replaced, so earlier type choices are still there
        /// for the next parse that succeeds.
        /// </summary>
        internal void UpdateDataTypes() {
            WarningXMlMsg.Visibility = Visibility.Collapsed;
            try {
                Elements.Clear();
                var list_headers = GetHeadersWithValues();

                var newDictionary = new Dictionary<string, ElementInfo>();
                foreach ( var item in list_headers ) {
                    // A header already in dataTypes keeps its ElementInfo and its type settings. A
                    // new header defaults to CHARACTER, and its index is its position in Elements.
                    var new_data_type = dataTypes.ContainsKey( item.Key ) ? dataTypes[item.Key] : new ElementInfo( DataTypeEnum.CHARACTER, item.Key, item.Value, false, Elements.Count );
                    newDictionary.Add( item.Key, new_data_type );
                    Elements.Add( new_data_type );
                }
                // Replacing the dictionary drops the entries for headers that no longer appear in
                // the parsed text.
                dataTypes = newDictionary;
            } catch ( Exception ex ) {
                WarningXMlMsg.Text = "Data file can not be parsed with the specified settings. Reason: " + ex.Message;
                WarningXMlMsg.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// One dialog instance is shared by loading and saving. Its FileName is the path stored by
        /// getData and restored by setData.
        /// </summary>
        OpenFileDialog dlg = new OpenFileDialog {
            CheckFileExists = true,
            Multiselect = false,
            FilterIndex = 1
        };

        /// <summary>
        /// Maps each header to its ElementInfo. Elements holds the same objects in parse order for
        /// the list binding.
        /// </summary>
        Dictionary<string, ElementInfo> dataTypes = new Dictionary<string, ElementInfo>();
        public ObservableCollection<ElementInfo> Elements { get; private set; } = new ObservableCollection<ElementInfo>();

        public JSONGenericDatasetForm() {
            InitializeComponent();

            // Cancels only drag-and-drop copies out of the viewer; clipboard copying is left
            // alone.
            DataObject.AddCopyingHandler( JSONViewer, ( sender, e ) => {
                if ( e.IsDragDrop ) {
                    e.CancelCommand();
                }
            } );

            DataTypesList.ItemsSource = Elements;
            // Every edit to the JSON text, including text set by setData or by loading a file,
            // re-derives the header list.
            JSONViewer.TextChanged += ( sender, args ) => UpdateDataTypes();
            dlg.Filter = "All Files(*.*)|*.*";
            
        }

        private void ComboboxTextChanged( object sender, TextChangedEventArgs e ) {
            UpdateDataTypes();
        }

        public void ResetForm() {
        }

        public Dictionary<string, string> getData() {

            var result = new Dictionary<string, string>();

            // The parse is a check only: if the current text and record path cannot be parsed, the
            // form is still saved as it stands.
            try {
                GetHeadersWithValues();
            } catch {
            }

            // The saved key is named xpathRecord even though it holds the JSON record path;
            // setData reads the same key.
            result["xpathRecord"] = jsonRecordPath.Text;
            result["fileName"] = dlg.FileName;
            result["originText"] = WorksheetSerializer.PackString( JSONViewer.Text );


            JArray array = new JArray();
            foreach ( var element in dataTypes.Values ) {
                JObject obj = new JObject();
                obj.Add( "header", element.Header );
                obj.Add( "value", element.Value );
                // The enum name is stored in lower case. setData upper-cases it again before
                // Enum.Parse, so the two round-trip.
                obj.Add( "type", element.DataType.ToString().ToLower() );
                // formatDetails is written only for DATE and NUMERIC elements; other types carry
                // no format.
                switch ( element.DataType ) {
                    case DataTypeEnum.DATE:
                        obj.Add( "formatDetails", element.DateFormat );
                        break;
                    case DataTypeEnum.NUMERIC:
                        obj.Add( "formatDetails", element.NumericFormat );
                        break;
                    default:
                        break;
                }
                array.Add( obj );
            }
            result["dataTypes"] = array.ToString( Newtonsoft.Json.Formatting.None );

            return result;
        }

        public void setData( Dictionary<string, string> data ) {

            if ( data.ContainsKey( "xpathRecord" ) ) {
                jsonRecordPath.Text = data["xpathRecord"];
            }

            // The type list is restored before the text. Setting the text then runs
            // UpdateDataTypes, which reuses these entries by header, so saved types carry over
            // onto the re-parsed headers.
            if ( data.ContainsKey( "dataTypes" ) ) {
                dataTypes.Clear();
                JArray array = JArray.Parse( data["dataTypes"] );
                for ( int i = 0; i < array.Count; i++ ) {
                    JObject obj = (JObject)array[i];
                    string header = (string)obj["header"];
                    string value = string.Empty;
                    // A missing value becomes an empty string. A missing or unknown type makes
                    // Enum.Parse throw, and a repeated header makes Add throw.
                    if ( obj["value"] != null ) {
                        value = (string)obj["value"];
                    }
                    string type = (string)obj["type"];
                    DataTypeEnum et = (DataTypeEnum)(Enum.Parse( typeof( DataTypeEnum ), type.ToUpper() ));
                    string dateFormat = null;
                    string numericFormat = null;
                    if ( obj["formatDetails"] != null ) {
                        switch ( et ) {
                            case DataTypeEnum.DATE:
                                dateFormat = (string)obj["formatDetails"];
                                break;
                            case DataTypeEnum.NUMERIC:
                                numericFormat = (string)obj["formatDetails"];
                                break;
                            default:
                                break;
                        }
                    }
                    dataTypes.Add( header, new ElementInfo( et, header, value, false, dataTypes.Count, null, dateFormat, numericFormat ) );
                }
            }

            if ( data.ContainsKey( "originText" ) ) {
                JSONViewer.Text = WorksheetSerializer.UnpackString( data["originText"] );
            }
            if ( data.ContainsKey( "fileName" ) ) {
                dlg.FileName = data["fileName"];
            }
        }

        private void LoadDataFile( object sender, RoutedEventArgs e ) {


            var result = dlg.ShowDialog();
            // ShowDialog returns a nullable bool, so this check also treats a null result as a
            // cancel.
            if ( result is true ) {
                JSONViewer.Text = readFile();
            }
        }
        private string readFile() {
            string fileAsText = null;

            try {
                fileAsText = File.ReadAllText( dlg.FileName );
            } catch {
                // On a read failure the error is reported and null is returned, which becomes the
                // viewer text.
                SolmeNex.Core.Utils.ReportException( new Exception( ErrorInfo.getInstance().GetExceptionMessage( 15 ) ), null );
            }

            return fileAsText;
        }

        public Dictionary<string, string> GetHeadersWithValues() {
            string textInput = JSONViewer.Text;
            // Empty text is parsed as an empty object, so the header list comes out empty and no
            // parse error is raised.
            if (string.IsNullOrEmpty(textInput))
            {
                textInput = "{}";
            }
            string recordPath = jsonRecordPath.Text;
            // The text goes through a file because JSONParser takes a path. The file name is
            // fixed, so each call overwrites the file of the one before.
            string tempFilePath = GlobalConfigs.TempFolder + @"\jsonDataTemp";

            try
            {
                DirectoryInfo temp_folder_path = new DirectoryInfo(GlobalConfigs.TempFolder);
                if (!temp_folder_path.Exists)
                {
                    temp_folder_path.Create();
                }
                File.WriteAllText(tempFilePath, textInput);

                JSONParser parser = new JSONParser(tempFilePath, recordPath);
                parser.CreatePagesMarkup();
                var resultedHeaders = new Dictionary<string, string>();
                for (int i = 0, count = parser.RecordCount; i < count; i++)
                {
                    var parse = parser.GetParsedRecord(i);

                    foreach (KeyValuePair<string, string> header in parse)
                    {
                        // Removes the bracketed part from each path segment, so a key such as
                        // a[1]/b[2] becomes a/b. A segment without '[' makes Substring throw, and
                        // UpdateDataTypes shows that as a parse warning.
                        string resultHeader = string.Join("/", header.Key.Split('/').Select(pathPart => pathPart.Substring(0, pathPart.LastIndexOf('['))));
                        // Only the first record's value is kept for each header. If record 0 gives
                        // items/name = "x" and record 1 gives "y", the sample value is "x".
                        if (!resultedHeaders.ContainsKey(resultHeader))
                        {
                            resultedHeaders[resultHeader] = header.Value;
                        }
                    }
                }
                return resultedHeaders;

            }
            finally
            {
               
                // Delete errors are ignored so that they cannot hide the parse result or its
                // exception.
                try
                {
                    File.Delete(tempFilePath);
                }
                catch
                {
                }

            }
        }

        public void setRawText( string text ) {
            JSONViewer.Text = text;
        }

        public bool GetDataForPreview( out string xml_data ) {
            throw new NotSupportedException();
        }
    }

    public class BoolToVisibilityConverter : IValueConverter {
        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
            // The value must be a bool, or the cast throws. The converter works one way only.
            return (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A shared instance, so bindings can use it without declaring a resource.
        /// </summary>
        public static BoolToVisibilityConverter Instance = new BoolToVisibilityConverter();
    }
}
