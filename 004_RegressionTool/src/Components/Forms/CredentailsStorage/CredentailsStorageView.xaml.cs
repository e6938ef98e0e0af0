/*
 * Code-behind for a WPF user control; its constructor builds the control's visual tree from the
 * paired markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RegressionTool.Components.Forms.CredentailsStorage {
	/// <summary>
	/// Interaction logic for CredentailsStorageView.xaml
	/// </summary>
	public partial class CredentailsStorageView : UserControl {
		public CredentailsStorageView() {
			// InitializeComponent loads the markup, so named elements exist only after this call
			// returns.
			InitializeComponent();
		}

		private void DataGridRow_MouseDoubleClick(object sender, MouseButtonEventArgs e) {

		}
	}
}
