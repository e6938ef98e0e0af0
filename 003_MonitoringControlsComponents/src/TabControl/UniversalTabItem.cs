/*
 * Extends the WPF TabItem with a content kind chosen at construction and a settable IsModal flag.
 */
using System.Windows;
using System.Windows.Controls;

namespace MonitoringControls.Components.TabControl
{
    public class UniversalTabItem : TabItem
    {
        public enum ContentTypes
        {
            Worksheet,
            MT,
            XPanels,
            CommonObject,
            MTDETAILS
        };

        public enum SolutionTypes
        {
            Worksheet,
            MT
        };

        /// <summary>
        /// The private setter means only the constructor assigns this, so a tab's kind stays fixed.
        /// </summary>
        public ContentTypes ContentType { get; private set; }

        /// <summary>
        /// With no argument the tab is a Worksheet tab.
        /// </summary>
        public UniversalTabItem(ContentTypes contentType = ContentTypes.Worksheet)
        {
            ContentType = contentType;
        }

        public bool IsModal { get; set; }
    }
}
