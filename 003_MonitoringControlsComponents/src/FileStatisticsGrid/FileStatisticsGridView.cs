/*
 * A grid view that adds no behaviour to CommonGridView and only passes the string "FileStatistics"
 * to its constructor.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using SolmeNex;
using MonitoringControls.Components.CommonGrid;


namespace MonitoringControls.Components.FileStatisticsGrid
{
	public class FileStatisticsGridView:CommonGridView
	{
        public FileStatisticsGridView()
            : base("FileStatistics")
        {	
		}
	}
}
