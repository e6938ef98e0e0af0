using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using TaskDialogInterop;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Windows.Automation.Peers;
using Path = System.IO.Path;       // Resolves ambiguous reference Path from System.IO
using DialogBox = System.Windows.MessageBox;
using System.IO;
using Ionic.Zip;
using System.Runtime.Serialization.Json;
using SolmeNex.DataExchange;
using MonitoringControls.Components.SetupControls.HubControls;
using MonitoringControls.Components.SetupControls.SpokeControls;

namespace MonitoringControls.Components.SetupControls
{
    /// <summary>
    /// Interaction logic for I2IControl.xaml
    /// </summary>
    public partial class I2IControl : System.Windows.Controls.UserControl
    {
        public I2IControl()
        {
            // This must run before any named element such as HubStatus is touched, since those
            // fields stay null until the XAML is loaded here.
            InitializeComponent();
        }

        /// <summary>The hub and spoke setups hosted in the tabs, made on first use.</summary>
        SetupHubControl hubControl;
        SetupSpokeControl spokeControl;

        /// <summary>
        /// Shows whether the config include marks this environment as hub or spoke (the markers the
        /// hub and spoke setups write); a region without the include is neither. The read is silent,
        /// so a missing include comes back as an entry without data.
        /// </summary>
        public void RefreshStatus()
        {
            try
            {
                var files = new FileManager().ReadByList(new List<FileManager.FileInfo> { new FileManager.FileInfo { FileName = "/welrilor-2-0_custom_cm/w_config_custom.inc" } }, FileManager.ProcessMode.AUTO, false, true);
                string data = files[0].FileData ?? "";
                HubStatus.Text = data.Contains("<COL TAG=\"W_I2I_IS_HUB\" EXPRESSION=\"'YES'\"/>") ? "This env is setup as Hub"
                    : data.Contains("<COL TAG=\"W_I2I_IS_SPOKE\" EXPRESSION=\"'YES'\"/>") ? "This env is setup as Spoke" : "This env is not setup as Hub or Spoke";
            }
            catch (Exception ex)
            {
                SolmeNex.Core.ErrorsManager.ReportException(ex, null);
            }
        }

        /// <summary>Adds a tab holding control and selects it.</summary>
        void Host(string header, UserControl control)
        {
            TabItem tab = new TabItem { Header = header, Content = control };
            setupTabs.Items.Add(tab);
            tab.IsSelected = true;
        }
        
        #region RunFull Click
        private void RunFullbtn_Click(object sender, RoutedEventArgs e)
        {
           
        }
        #endregion
        
        #region Run Delta Click
        private void RunDeltabtn_Click(object sender, RoutedEventArgs e)
        {
           
        }
        #endregion
        
        #region Open btn Click
        private void Openbtn_Click(object sender, RoutedEventArgs e)
        {
            // The monitoring window hosting this tab opens the profiles window.
            (Window.GetWindow(this) as MTWindow)?.Openbtn_Click(sender, e);
        }
        #endregion
        
        #region Reset Delta Click
        private void ResetDelta_Click(object sender, RoutedEventArgs e)
        {
            // The monitoring window hosting this tab opens the delta reset dialog.
            (Window.GetWindow(this) as MTWindow)?.ResetDelta_Click(sender, e);
        }
        #endregion
        
        #region Refersh button Click 
        private void RefreshHubStatus_Click(object sender, RoutedEventArgs e)
        {
            RefreshStatus();
        }
        #endregion
        
        #region MakeAsHUb EagleSTF Policies
        /// <summary>
        /// One handler serves the Click of all five hub and spoke buttons (Make As Hub, Disable
        /// Hub, Make As Spoke, Disable Spoke, Save All), so only sender tells which button was
        /// pressed. Make As Hub hosts the hub setup (its spokes map) and marks the environment as
        /// hub; Make As Spoke hosts the spoke setup; Save All saves what the hosted setups hold.
        /// Disable Hub and Disable Spoke do nothing: no setup removes its marker.
        /// </summary>
        private void MakeAsHub_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender == MakeAsHub)
                {
                    if (hubControl == null)
                    {
                        hubControl = new SetupHubControl();
                        hubControl.SetupDone += (s, args) => RefreshStatus();
                        Host("Hub", hubControl);
                    }
                    hubControl.MakeAsHub_Click_1(sender, e);
                }
                else if (sender == MakeAsSpoke && spokeControl == null)
                {
                    spokeControl = new SetupSpokeControl(true);
                    Host("Spoke", spokeControl);
                }
                else if (sender == SaveAll)
                {
                    hubControl?.ProcessSave();
                    spokeControl?.ProcessSaveUseSecurityAliasAsXREF();
                    spokeControl?.ProcessSaveSaveSourceMap();
                }
            }
            catch (Exception ex)
            {
                SolmeNex.Core.ErrorsManager.ReportException(ex, null);
            }
        }
        #endregion
        
    } //End of class

    class I2IUtils
    {
       
    } // End of class

    //Required class for accessing eagle
    public class ZenraRelForHub
    {
        /// <summary>
        /// All four values start null and are filled by assignment only.
        /// </summary>
        public string Protocol { get; set; }
        public string Host { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
    }

    public class ZenraRelForSpoke : ZenraRelForHub
    {
        /// <summary>
        /// SpokeID is not set here, so it stays null until assigned.
        /// </summary>
        public ZenraRelForSpoke(string SI_SID)
        { }

        public string SpokeID { get; set; }
    }
} //End of namespace
