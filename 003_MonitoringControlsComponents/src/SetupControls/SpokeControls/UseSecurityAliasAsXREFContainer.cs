/*
 * A WPF user control that only loads its markup, plus a nested class carrying one flag and three
 * string settings.
 */
using System.Windows.Controls;
using Ionic.Zip;                                                  //This is the DotNetZip library
using System.Xml.Serialization;

namespace MonitoringControls.Components.SetupControls.SpokeControls
{
	/// <summary>
	/// Interaction logic for UseSecurityAliasAsXREFContainer.xaml
	/// </summary>
	public partial class UseSecurityAliasAsXREFContainer : UserControl
	{
		public UseSecurityAliasAsXREFContainer()
		{
			// Loads the XAML; named elements are null until this runs.
			this.InitializeComponent();
		}

		/// <summary>
		/// Unset strings stay null and the flag stays false.
		/// </summary>
		public class UseSecurityAliasAsXREFConrolValues
		{
			public bool UseSecAliasAsXREF { get; set; }
			public string secAliasXREFType { get; set; }
			public string battingOrder { get; set; }
			public string securityResolutionOption { get; set; }
		}
	}
}
