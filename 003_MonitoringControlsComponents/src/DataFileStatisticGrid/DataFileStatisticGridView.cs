/*
 * Grid view for data file statistics; all of its behavior comes from CommonGridView.
 */
using MonitoringControls.Components.CommonGrid;
using System.Windows;
using System.Windows.Controls;

namespace MonitoringControls.Components.DataFileStatisticGrid
{
	public class DataFileStatisticGridView : CommonGridView
	{
		public DataFileStatisticGridView() : base() { }

	}
}
