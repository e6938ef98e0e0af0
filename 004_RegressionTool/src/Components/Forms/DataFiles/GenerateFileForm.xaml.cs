/*
 * Hosts a dataset control and a preview of its composed XML, and turns that XML into a named .xml
 * file in GlobalConfigs.GeneratedDataFilesFolder. When the dataset raises doPreview, its XML is
 * composed into WelriLorDatasetPreview and the two views swap; the return button swaps them back.
 * Generate_Click goes straight to the file-name prompt, while PreviewGenerate_Click first shows a
 * text preview whose Generate event hands its text to GenerateFile. The text to save waits in
 * xmlWelriLorEntityFormatted until FileNameEnter writes it. The cancel handler on the name prompt
 * is attached only on the preview path, so cancelling there reopens the preview.
 */
using RegressionTool.Components.Helpers;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;

namespace RegressionTool.Components.Forms.DataFiles
{
    /// <summary>
    /// Логика взаимодействия для GenerateFileForm.xaml
    /// </summary>
    public partial class GenerateFileForm : UserControl
    {
        public delegate void GenerateFileFormHandler(string fileName);
        public event GenerateFileFormHandler FileGeneratedEvent;

        /// <summary>
        /// xmlWelriLorEntity holds the last document read from the preview control.
        /// xmlWelriLorEntityFormatted holds the text FileNameEnter finally writes, set either by
        /// formatting that document or from the preview dialog's text.
        /// </summary>
        private XmlDocument xmlWelriLorEntity = null;
        private string xmlWelriLorEntityFormatted = string.Empty;

        /// <summary>
        /// Tracks whether FileNameCancel is attached to askForDialog.CancelPressedEvent, so it is
        /// added at most once and removed only when present.
        /// </summary>
        private bool IsPreviewDialogCloseClickedSubscribed = false;

        /// <summary>
        /// One preview dialog and one name prompt live as long as the form and are reused, so their
        /// handlers are wired once in the constructor.
        /// </summary>
        private PreviewView previewView = new PreviewView();
        private AskForDialog askForDialog = new AskForDialog()
        {
            CheckIfFieldIsEmpty = true,
            MessageIfFieldIsEmpty = "Field cannot be empty"
        };

        public GenerateFileForm()
        {
            InitializeComponent();

            // XDocument.Parse throws on malformed preview text; on success the composed preview
            // replaces the dataset view and the return button appears.
            WelriLorDataset.doPreview += (object o, RoutedEventArgs args) =>
            {
                WelriLorDataset.GetDataForPreview(out string previewXmlText);
                WelriLorDatasetPreview.ComposeByXML(XDocument.Parse(previewXmlText), string.Empty, false);
                WelriLorDatasetPreview.Visibility = Visibility.Visible;
                gridReturnButton.Visibility = Visibility.Visible;
                WelriLorDataset.Visibility = Visibility.Collapsed;
            };

            askForDialog.OkPressedEvent += FileNameEnter;
            previewView.GenerateClickedEvent += GenerateFile;
            previewView.CloseClickedEvent += PreviewDialogCloseClicked;
        }

        /// <summary>
        /// Reverses the view swap done by the doPreview handler.
        /// </summary>
        private void ButtonReturn_Click(object sender, RoutedEventArgs e)
        {
            WelriLorDatasetPreview.Visibility = Visibility.Collapsed;
            gridReturnButton.Visibility = Visibility.Collapsed;
            WelriLorDataset.Visibility = Visibility.Visible;
        }

        public static void ShowDialog()
        {
            var formContent = new GenerateFileForm();
            var windowOptions = new WindowOptions
            {
                Title = "Generate File",
                SizeType = WindowOptions.SizeTypeEnum.OwnerRelative,
                Width = 1,
                Height = 1
            };
            DialogService.ShowDialog(formContent, windowOptions);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this)?.Close();
        }

        /// <summary>
        /// Detaches the cancel handler first, so cancelling the name prompt on this direct path
        /// just closes it instead of reopening the preview. The preview's data is formatted as
        /// indented XML (IsSave false returns the text) and kept for FileNameEnter.
        /// </summary>
        private void Generate_Click(object sender, RoutedEventArgs e)
        {
            PreviewDialogCloseClicked();
            xmlWelriLorEntity = null;
            xmlWelriLorEntity = WelriLorDatasetPreview.GetData();
            xmlWelriLorEntityFormatted = SaveGeneratedXmlDocumentOrReturnFormattedString(xmlWelriLorEntity, string.Empty, string.Empty, false);

            askForDialog.CurrentTextBoxText = string.Empty;
            askForDialog.ShowDialog();
        }

        /// <summary>
        /// Runs when the preview dialog's Generate is pressed; the text it passes, not a fresh read
        /// of the preview control, is what gets saved.
        /// </summary>
        private void GenerateFile(string fileContent)
        {
            xmlWelriLorEntityFormatted = fileContent;
            askForDialog.CurrentTextBoxText = string.Empty;
            askForDialog.ShowDialog();
        }

        /// <summary>
        /// Attaches FileNameCancel so that a cancelled name prompt returns to the preview with the
        /// text last handed over by GenerateFile.
        /// </summary>
        private void PreviewGenerate_Click(object sender, RoutedEventArgs e)
        {
            if (!IsPreviewDialogCloseClickedSubscribed)
            {
                askForDialog.CancelPressedEvent += FileNameCancel;
                IsPreviewDialogCloseClickedSubscribed = true;
            }

            xmlWelriLorEntity = null;
            xmlWelriLorEntity = WelriLorDatasetPreview.GetData();
            // Only the preview dialog receives the formatted text here; xmlWelriLorEntityFormatted
            // is set later from what GenerateFile receives.
            previewView.TextToPreview
                = SaveGeneratedXmlDocumentOrReturnFormattedString(xmlWelriLorEntity, string.Empty, string.Empty, false);
            previewView.ShowDialog();
        }

        /// <summary>
        /// Also wired to the preview's CloseClickedEvent, so closing the preview ends the
        /// return-to-preview behaviour of a cancelled prompt.
        /// </summary>
        private void PreviewDialogCloseClicked()
        {
            if (IsPreviewDialogCloseClickedSubscribed)
            {
                askForDialog.CancelPressedEvent -= FileNameCancel;
                IsPreviewDialogCloseClickedSubscribed = false;
            }
        }

        /// <summary>
        /// Creates the folder on demand and builds the path as folder, backslash, name, ".xml";
        /// e.g. "run1" gives GeneratedDataFilesFolder + "\\run1.xml". An existing file needs a Yes
        /// to overwrite; No reopens an empty prompt, and a file held by another process is reported
        /// without writing anything.
        /// </summary>
        private void FileNameEnter(string FileName)
        {
            if (!Directory.Exists(GlobalConfigs.GeneratedDataFilesFolder))
            {
                Directory.CreateDirectory(GlobalConfigs.GeneratedDataFilesFolder);
            }
            FileName = GlobalConfigs.GeneratedDataFilesFolder + "\\" + FileName + ".xml";
            if (File.Exists(FileName))
            {
                if (DialogService.YesNoDialogResult(
                    "File with the entered name already exists. Do you want to replace it?", "Information", TaskDialogInterop.VistaTaskDialogIcon.Information))
                {
                    if (Utils.IsFileInUse(new FileInfo(FileName)))
                    {
                        DialogService.ReportException("File \"" + FileName + "\" is used by another process. Please, close a program using the file or choose another name.", "", "");
                    }
                    else
                    {
                        // Passing a null document makes the helper write
                        // xmlWelriLorEntityFormatted unchanged.
                        SaveGeneratedXmlDocumentOrReturnFormattedString(null, xmlWelriLorEntityFormatted, FileName);

                        //Closing of modal dialog
                        Window.GetWindow(this).Close();
                    }
                }
                else
                {
                    askForDialog.CurrentTextBoxText = string.Empty;
                    askForDialog.ShowDialog();
                }
            }
            else
            {
                SaveGeneratedXmlDocumentOrReturnFormattedString(null, xmlWelriLorEntityFormatted, FileName);

                //Closing of modal dialog
                Window.GetWindow(this).Close();
                // Raised after the window closes and only on the new-file branch; the overwrite
                // branch closes without raising it.
                FileGeneratedEvent?.Invoke(FileName);
            }
        }

        /// <summary>
        /// Reopens the preview with the stored text when the name prompt is cancelled on the
        /// preview path.
        /// </summary>
        private void FileNameCancel()
        {
            previewView.TextToPreview = xmlWelriLorEntityFormatted;
            previewView.ShowDialog();
        }

        /// <summary>
        /// With a document and IsSave false it returns the document as indented UTF-8 text; with a
        /// null document and IsSave true it writes xmlStringToFile to fileName and returns empty.
        /// If both a document and IsSave are given, the formatted document is written instead of
        /// xmlStringToFile. The writer and stream are flushed before ToArray so the buffered tail
        /// of the XML is included.
        /// </summary>
        private string SaveGeneratedXmlDocumentOrReturnFormattedString(XmlDocument xml, string xmlStringToFile, string fileName, bool IsSave = true)
        {
            using (var stringWriter = new MemoryStream())
            {
                using (var xmlTextWriter = new XmlTextWriter(stringWriter, Encoding.UTF8))
                {
                    string result = string.Empty;
                    if (xml != null)
                    {
                        xmlTextWriter.Formatting = Formatting.Indented;
                        xml.WriteContentTo(xmlTextWriter);
                        xmlTextWriter.Flush();
                        stringWriter.Flush();
                        result = Encoding.UTF8.GetString(stringWriter.ToArray());
                    }
                    if (IsSave)
                    {
                        File.WriteAllText(fileName, string.IsNullOrEmpty(result) ? xmlStringToFile : result);
                        return string.Empty;
                    }
                    else
                    {
                        return result;
                    }
                }
            }
        }
    }
}
