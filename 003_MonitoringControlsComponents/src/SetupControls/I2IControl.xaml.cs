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
            
        }
        #endregion
        
        #region Reset Delta Click
        private void ResetDelta_Click(object sender, RoutedEventArgs e)
        {
            
        }
        #endregion
        
        #region Refersh button Click 
        private void RefreshHubStatus_Click(object sender, RoutedEventArgs e)
        {
           
        }
        #endregion
        
        #region MakeAsHUb EagleSTF Policies
        /// <summary>
        /// One handler serves the Click of all five hub and spoke buttons (Make As Hub, Disable
        /// Hub, Make As Spoke, Disable Spoke, Save All), so only sender tells which button was
        /// pressed.
        /// </summary>
        private void MakeAsHub_Click_1(object sender, RoutedEventArgs e)
        {
            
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
