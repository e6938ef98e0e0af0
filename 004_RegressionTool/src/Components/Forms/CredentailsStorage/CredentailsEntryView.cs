/*
 * WPF user control code-behind; its constructor only builds the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;


namespace RegressionTool.Components.Forms.CredentailsStorage
{
    /// <summary>
    /// Interaction logic for CredentailsEntryView.xaml
    /// </summary>
    public partial class CredentailsEntryView : UserControl
    {
        public CredentailsEntryView()
        {
            // Named XAML elements stay unset until this call runs.
            InitializeComponent();
        }
    }
}
