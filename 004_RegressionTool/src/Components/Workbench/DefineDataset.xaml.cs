/*
 * Hosts one editor panel per dataset format (delimited, tag/value, XML, WelriLor and JSON) and
 * shows only the panel that matches FormatIndex. The constructors fill that panel either from
 * saved JSON text or from separate settings. Afterwards ElementsList, GetDatasetObject,
 * RefreshDataset and RestoreFileOrder all pass their work to whichever panel the current index
 * selects. GetDatasetObject writes the same "format" and "formatProperties" shape that the first
 * constructor reads, so a saved dataset can be loaded back. The WelriLor format has two panels: an
 * editor, and a preview built from it through the doPreview event, with ButtonReturn_Click
 * switching back to the editor.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;

namespace RegressionTool.Components.Workbench
{
    /// <summary>
    /// Interaction logic for DefineDataset.xaml
    /// </summary>
    public partial class DefineDataset : UserControl, WorkbenchWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Bindings on MainGrid listen to this event, which is raised when FormatIndex changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The field starts at -1 so that the first assignment of 0 counts as a change: the setter
        /// then runs and sets every panel's visibility.
        /// </summary>
        private int formatIndex = -1;

        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached.
        /// </summary>
        private void NotifyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The index order 0 to 4 matches the combo box items: Delimited, Tag/Value, XML, WelriLor,
        /// JSON. A value outside that range changes no visibility but is still stored and notified.
        /// </summary>
        public int FormatIndex
        {
            get { return formatIndex; }
            set
            {
                // Assigning the current value again returns early, so visibilities are not touched
                // and no notification is raised.
                if (formatIndex != value)
                {
                    formatIndex = value;
                    if (formatIndex == 0)
                    {
                        DelimitedDataset.Visibility = Visibility.Visible;
                        TagvalueDataset.Visibility = Visibility.Collapsed;
                        XMLDataset.Visibility = Visibility.Collapsed;
                        this.WelriLorDataset.Visibility = Visibility.Collapsed;
                        WelriLorDatasetPreview.Visibility = System.Windows.Visibility.Collapsed;
                        gridReturnButton.Visibility = System.Windows.Visibility.Collapsed;
                        JSONGenericDataset.Visibility = Visibility.Collapsed;
                    }
                    if (formatIndex == 1)
                    {
                        TagvalueDataset.Visibility = Visibility.Visible;
                        DelimitedDataset.Visibility = Visibility.Collapsed;
                        XMLDataset.Visibility = Visibility.Collapsed;
                        this.WelriLorDataset.Visibility = Visibility.Collapsed;
                        WelriLorDatasetPreview.Visibility = System.Windows.Visibility.Collapsed;
                        gridReturnButton.Visibility = System.Windows.Visibility.Collapsed;
                        JSONGenericDataset.Visibility = Visibility.Collapsed;
                    }
                    if (formatIndex == 2)
                    {
                        XMLDataset.Visibility = Visibility.Visible;
                        TagvalueDataset.Visibility = Visibility.Collapsed;
                        DelimitedDataset.Visibility = Visibility.Collapsed;
                        this.WelriLorDataset.Visibility = Visibility.Collapsed;
                        WelriLorDatasetPreview.Visibility = System.Windows.Visibility.Collapsed;
                        gridReturnButton.Visibility = System.Windows.Visibility.Collapsed;
                        JSONGenericDataset.Visibility = Visibility.Collapsed;
                    }
                    // For WelriLor, IsExsistInRegion chooses between the editor and the preview.
                    // The Return button is shown only with the preview.
                    if (formatIndex == 3)
                    {
                        this.WelriLorDataset.Visibility = IsExsistInRegion ? Visibility.Collapsed : Visibility.Visible;
                        WelriLorDatasetPreview.Visibility = IsExsistInRegion ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                        gridReturnButton.Visibility = IsExsistInRegion ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                        XMLDataset.Visibility = Visibility.Collapsed;
                        TagvalueDataset.Visibility = Visibility.Collapsed;
                        DelimitedDataset.Visibility = Visibility.Collapsed;
                        JSONGenericDataset.Visibility = Visibility.Collapsed;
                    }
                    if (formatIndex == 4)
                    {
                        this.JSONGenericDataset.Visibility = Visibility.Visible;
                        DelimitedDataset.Visibility = Visibility.Collapsed;
                        TagvalueDataset.Visibility = Visibility.Collapsed;
                        XMLDataset.Visibility = Visibility.Collapsed;
                        this.WelriLorDataset.Visibility = Visibility.Collapsed;
                        WelriLorDatasetPreview.Visibility = System.Windows.Visibility.Collapsed;
                        gridReturnButton.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    NotifyChanged("FormatIndex");
                }
            }
        }

        public string DatasetName { get; set; }

        /// <summary>
        /// This flag is read only inside the FormatIndex setter for index 3. Changing it later has
        /// no effect on the display until FormatIndex changes to 3 again.
        /// </summary>
        public bool IsExsistInRegion { get; set; } = false;

        public bool IsCore { get; set; } = false;

        /// <summary>
        /// Reads the elements of the shown sample again, keeping the types chosen for those already known. The
        /// WelriLor preview is built from its editor (doPreview), not from a sample, so it stays as it is.
        /// </summary>
        public void RefreshDataset()
        {
            // For example, index 0 reads the Delimited sample, 1 the Tag/Value sample, and any
            // other index besides 3 and 4 reaches XMLDataset. The cast to DatasetFormBase gives
            // the three-way conditional a common type.
            if (FormatIndex == 4)
                JSONGenericDataset.UpdateDataTypes();
            else if (FormatIndex != 3)
                (FormatIndex == 0 ? DelimitedDataset : FormatIndex == 1 ? TagvalueDataset : (DatasetFormBase)XMLDataset).ReadElementsFromSample();
        }

        /// <summary>Puts the elements back in the order they were read in, dropping a sort chosen on the grid.</summary>
        public void RestoreFileOrder()
        {
            // The cast assumes the active panel exposes an ObservableCollection and throws
            // InvalidCastException otherwise. The same collection is reordered in place, so
            // anything bound to it keeps the same instance.
            var elements = (ObservableCollection<ElementInfo>)ElementsList;
            // ToList copies the sorted order before Clear runs, because OrderBy is lazy and would
            // otherwise read the emptied collection. For example, DefaultIndex values 2, 0, 1 come
            // back as 0, 1, 2.
            List<ElementInfo> ordered = elements.OrderBy(x => x.DefaultIndex).ToList();
            elements.Clear();
            // After the re-add, the grid sort is cleared on the active panel, with the WelriLor
            // preview used for index 3. The JSON panel (index 4) resolves to null, so the
            // null-conditional call skips it.
            foreach (ElementInfo element in ordered)
                elements.Add(element);
            (FormatIndex == 4 ? null : FormatIndex == 0 ? DelimitedDataset : FormatIndex == 1 ? TagvalueDataset : FormatIndex == 2 ? XMLDataset : (DatasetFormBase)WelriLorDatasetPreview)?.ClearSort();
        }

        public DefineDataset(string datasetFileContent = null, string datasetName = null, bool isCore = false)
        {
            // This must run first, because every named panel used below is created by it.
            this.InitializeComponent();

            DatasetName = datasetName;

            IsCore = isCore;

            // Runs when the WelriLor editor asks for a preview. It builds the preview from the
            // editor's XML text, then swaps the editor for the preview and shows the Return
            // button. XDocument.Parse throws if that text is not well-formed XML.
            this.WelriLorDataset.doPreview += (object o, System.Windows.RoutedEventArgs args) =>
            {
                string buffer_content;

                this.WelriLorDataset.GetDataForPreview(out buffer_content);

                this.WelriLorDatasetPreview.ComposeByXML(XDocument.Parse(buffer_content), String.Empty, false);
                this.WelriLorDatasetPreview.Visibility = System.Windows.Visibility.Visible;

                gridReturnButton.Visibility = System.Windows.Visibility.Visible;

                this.WelriLorDataset.Visibility = System.Windows.Visibility.Collapsed;

            };


            // Bindings inside MainGrid resolve against this control, including FormatIndex for the
            // format selector.
            MainGrid.DataContext = this;

            // With no content, the control opens as an empty Delimited dataset.
            if (String.IsNullOrEmpty(datasetFileContent))
            {
                this.FormatIndex = 0;
            }
            else
            {
                // This must be set before FormatIndex is assigned. A loaded WELRILOR dataset then
                // opens in the preview with the Return button, not in the editor.
                IsExsistInRegion = true;

                // The expected shape is an object holding a string "format" and an object
                // "formatProperties". Each value in "formatProperties" is cast to a string for the
                // panel's setData.
                JObject b = JObject.Parse(datasetFileContent);

                String format = (String)b["format"];

                JObject formatProperties = (JObject)(b["formatProperties"]);
                Dictionary<String, String> proper = new Dictionary<string, string>();
                foreach (var props in formatProperties)
                {
                    proper.Add(props.Key, (String)props.Value);
                }


                // The format names are matched case-sensitively against the same strings that
                // GetDatasetObject writes.
                if (format.Equals("DELIMITED"))
                {
                    this.FormatIndex = 0;
                    DelimitedDataset.setData(proper);
                }
                else if (format.Equals("TAGVALUE"))
                {
                    this.FormatIndex = 1;
                    TagvalueDataset.setData(proper);
                }
                else if (format.Equals("XML"))
                {
                    this.FormatIndex = 2;
                    XMLDataset.setData(proper);
                }
                else if (format.Equals("WELRILOR"))
                {
                    this.FormatIndex = 3;
                    // Saved WELRILOR settings go into the preview panel, which is also the panel
                    // GetDatasetObject and ElementsList read for index 3.
                    WelriLorDatasetPreview.setData(proper);

                }
                else if (format.Equals("JSON"))
                {
                    this.FormatIndex = 4;
                    JSONGenericDataset.setData(proper);
                }
                else
                {
                    // This is reached after IsExsistInRegion has already been set to true, and no
                    // panel is selected by then.
                    throw new NotSupportedException("Format '" + format + "' is not supported");
                }
            }
        }

        public IEnumerable<ElementInfo> ElementsList
        {
            get
            {
                // Any index other than 0 to 3, including the initial -1, falls through to the JSON
                // panel.
                return FormatIndex == 0 ? DelimitedDataset.Elements :
                       FormatIndex == 1 ? TagvalueDataset.Elements :
                       FormatIndex == 2 ? XMLDataset.Elements :
                       FormatIndex == 3 ? WelriLorDatasetPreview.Elements :
                       JSONGenericDataset.Elements;
            }
        }

        public JObject GetDatasetObject()
        {
            JObject ret = new JObject();
            // Like ElementsList, any index outside 0 to 3 is written as "JSON". The properties
            // come from the same panel that ElementsList reads.
            ret.Add("format", FormatIndex == 0 ? "DELIMITED" : FormatIndex == 1 ? "TAGVALUE" : FormatIndex == 2 ? "XML" : FormatIndex == 3 ? "WELRILOR" : "JSON");
            Dictionary<String, String> dic = (FormatIndex == 0 ? DelimitedDataset.getData() : FormatIndex == 1 ? TagvalueDataset.getData() : FormatIndex == 2 ? XMLDataset.getData() : FormatIndex==3 ? WelriLorDatasetPreview.getData() : JSONGenericDataset.getData());
            JObject props = new JObject();
            foreach (KeyValuePair<String, String> pair in dic)
            {
                props.Add(pair.Key, pair.Value);
            }
            // Each key and string value from the panel becomes a string property, which mirrors
            // how the first constructor reads them back.
            ret.Add("formatProperties", props);
            return ret;
        }

        /// <summary>
        /// This is the inverse of the preview handler: it hides the preview and the Return button
        /// and shows the WelriLor editor again.
        /// </summary>
        private void ButtonReturn_Click(object sender, RoutedEventArgs e)
        {
            WelriLorDatasetPreview.Visibility = System.Windows.Visibility.Collapsed;
            gridReturnButton.Visibility = System.Windows.Visibility.Collapsed;
            this.WelriLorDataset.Visibility = System.Windows.Visibility.Visible;
        }

        public XElement getDatasetElement(String datasetName, IEnumerable<String> keys, params XAttribute[] additionalAttributes)
        {
            // Only the Delimited panel produces an element; every other format returns null.
            return (FormatIndex == 0 ? DelimitedDataset.getDatasetElement(datasetName, keys, additionalAttributes) : null);
        }



        /// <summary>
        /// Calling this() first runs the main constructor with no content, so FormatIndex is
        /// already 0 and IsExsistInRegion is false. Assigning 0 again for DELIMITED therefore skips
        /// the setter body. For any format other than DELIMITED or TAGVALUE, only DatasetName is
        /// set and the Delimited panel stays shown.
        /// </summary>
        public DefineDataset(string delimeter, string rowSeparator, string format, string rawdata, string datasetName, int countOfHeaderRows = 0, int countOfFooterRows = 0, int headerLinePosition = 0, string tagvalueSeparator = null) : this()
        {
            DatasetName = datasetName;
            if (format.Equals("DELIMITED"))
            {
                this.FormatIndex = 0;
                DelimitedDataset.cSeparator.Text = delimeter;
                DelimitedDataset.rSeparator.SelectedItem = rowSeparator;
                DelimitedDataset.XmlViewer.Text = rawdata;

                if (countOfHeaderRows > 0)
                {
                    DelimitedDataset.headerCheck.IsChecked = true;
                }
                // Each check box follows whether its count is positive. For example,
                // countOfHeaderRows 2 checks headerCheck and puts 2 in headerNum, while 0 leaves
                // both unchecked and zero.
                DelimitedDataset.headerCheck.IsChecked = countOfHeaderRows > 0;
                DelimitedDataset.footerCheck.IsChecked = countOfFooterRows > 0;
                DelimitedDataset.headerAtCheck.IsChecked = headerLinePosition > 0;
                DelimitedDataset.headerNum.Value = countOfHeaderRows;
                DelimitedDataset.footerNum.Value = countOfFooterRows;
                DelimitedDataset.headerAt.Value = headerLinePosition;
            }
            else if (format.Equals("TAGVALUE"))
            {
                this.FormatIndex = 1;
                TagvalueDataset.cSeparator.Text = delimeter;
                TagvalueDataset.rSeparator.SelectedItem = rowSeparator;
                TagvalueDataset.XmlViewer.Text = rawdata;
                // A null or empty tag/value separator selects "\n".
                TagvalueDataset.tvSeparator.SelectedItem = String.IsNullOrEmpty(tagvalueSeparator) ? "\n" : tagvalueSeparator;
                TagvalueDataset.headerCheck.IsChecked = countOfHeaderRows > 0;
                TagvalueDataset.footerCheck.IsChecked = countOfFooterRows > 0;
                TagvalueDataset.headerNum.Value = countOfHeaderRows;
                TagvalueDataset.footerNum.Value = countOfFooterRows;
            }
        }
    }
}
