using CodeBoxControl;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using SolmeNex.Core;
using SolmeNex.DataExchange;

namespace MonitoringControls.Components
{
    /// <summary>
    /// A window that allows to set preferences for SubWorkflow activity
    /// </summary>
    public partial class RunSubWorkflowWindow : Window
    {
        private string stepName { get; set; }

        /// <summary>
        /// Constructor. The window is filled with data from the given control message
        /// </summary>
        public RunSubWorkflowWindow(string cm, string name)
        {
            InitializeComponent();

            // Must run after InitializeComponent, because it fills sv_form, which exists only once
            // the XAML is loaded.
            GetParamsFromCM(cm);

            stepName = name;
            tb_StepName.Text = name;
            // The preview is built from the form, so it reflects the parameters loaded by
            // GetParamsFromCM above.
            tb_rawRtr.Text = Utils.MakeXMLFormatting(MakeRTRMessage()); ;
            
        }

        /// <summary>
        /// Maps parameters from given control message
        /// </summary>
        /// <param name="oldcm">Control message to be mapped</param>
        private void GetParamsFromCM(string oldcm)
        {
            XDocument doc = XDocument.Parse(oldcm);

            XNamespace ds = "http://schemas.vendor.example/2011/ML-2-0";

            var nodeList = doc.Descendants(ds + "taskParameter");

            var Params = new Dictionary<string, string>();

            foreach (XElement paramNode in nodeList)
            {
                // Only the first name and value found anywhere under the parameter are used; a
                // parameter missing either one is skipped.
                var nameElem = paramNode.Descendants(ds + "name").FirstOrDefault();
                var valueElem = paramNode.Descendants(ds + "value").FirstOrDefault();

                if (nameElem != null && valueElem != null)
                {
                    // Add throws on a repeated parameter name, so a control message with duplicate
                    // names fails in the constructor.
                    Params.Add(nameElem.Value, valueElem.Value);
                }
            }

            sv_form.setParams(Params);
        }

        /// <summary>
        /// A function that is performed when Ok button is pressed
        /// </summary>
        private void Btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            RunNow();
        }

        /// <summary>
        /// A function that is performed to run new sub workflow now
        /// </summary>
        private void RunNow()
        {
            var icon = TaskDialogInterop.VistaTaskDialogIcon.Error;
            var mainInstruction = "There are some errors during execution. Please,try later.";
            try
            {
                FileManager fileManager = new FileManager();
                // The message is rebuilt from the form at send time, so edits made after the last
                // preview are included.
                if (fileManager.ExecuteCMSync(MakeRTRMessage(), stepName))
                {
                    // The grid is refreshed before this window closes, while the main window list
                    // still holds the MTWindow.
                    RefreshProcesses();
                    this.Close();
                }
                else
                {
                    TaskDialogInterop.TaskDialogResult result = TaskDialogInterop.TaskDialog.Show(new TaskDialogInterop.TaskDialogOptions
                    {
                        Owner = Utils.ActiveWindow,
                        Title = "Information",
                        MainInstruction = mainInstruction,
                        CommonButtons = TaskDialogInterop.TaskDialogCommonButtons.Close,
                        AllowDialogCancellation = true,
                        MainIcon = icon
                    });
                    
                }
            }
            catch
            {
                TaskDialogInterop.TaskDialogResult result = TaskDialogInterop.TaskDialog.Show(new TaskDialogInterop.TaskDialogOptions
                {
                    Owner = Utils.ActiveWindow,
                    Title = "Information",
                    MainInstruction = mainInstruction,
                    CommonButtons = TaskDialogInterop.TaskDialogCommonButtons.Close,
                    AllowDialogCancellation = true,
                    MainIcon = icon
                });
            }
        }

        /// <summary>
        /// Refreshes the Activity Grid control on external window
        /// </summary>
        private void RefreshProcesses()
        {
            foreach (Window wnd in Application.Current.Windows)
            {
                
                if (wnd is MTWindow)
                {
                    var outer_wnd = wnd as MTWindow;
                    if (outer_wnd == null) return;
                    outer_wnd.activityGrid1.Refresh();
                    // Switches the main window to the activity view when it is not already
                    // checked, so the new run is visible.
                    if (MTWindow.MainWindow.EJMBtn.IsChecked.Value == false)
                        MTWindow.MainWindow.EJMBtn.IsChecked = true;
                }
                    
            }
        }

        /// <summary>
        /// A function that is performed when Cancel button is pressed
        /// </summary>
        private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Generates Control Message according to given preferences.
        /// </summary>
        /// <returns>Generated Control Message</returns>
        private string MakeRTRMessage()
        {
            // The true argument is passed through to getParams unchanged.
            var Params = sv_form.getParams(true);
            string errorMessage;

            return WSWelriLor.GenerateWelriLorRequestText("http://schemas.vendor.example/ml-2-0_default_cm_control_message", Params,
                out errorMessage, false, "", "", "");
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Fires on every tab change, not only when the RTR tab is opened, so the preview
            // always matches the current form values.
            tb_rawRtr.Text = Utils.MakeXMLFormatting(MakeRTRMessage());
        }
    }
}
