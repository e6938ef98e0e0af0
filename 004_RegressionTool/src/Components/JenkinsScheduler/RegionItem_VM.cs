/*
 * Wraps a RegionItem with a selection flag that raises change notification when set; Name reads
 * through to the model.
 */
using RegressionTool.Components.Helpers;

namespace RegressionTool.Components.JenkinsScheduler
{
    /// <summary>A region offered to a schedule, and whether the schedule runs on it.</summary>
    public class RegionItem_VM : NotifyPropertyChangedHelper
    {
        private bool isSelected;

        public RegionItem Model { get; private set; }
        public string Name { get { return Model.Name; } }

        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; NotifyPropertyChanged(nameof(IsSelected)); }
        }

        public RegionItem_VM(RegionItem model, bool isSelected)
        {
            Model = model;
            // The field is set directly, so construction raises no IsSelected notification.
            this.isSelected = isSelected;
        }
    }
}
