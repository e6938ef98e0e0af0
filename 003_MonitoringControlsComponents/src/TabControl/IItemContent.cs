/*
 * Tab content raising property change events, reporting unsaved changes and holding an untyped
 * change history.
 */
using System.ComponentModel;

namespace MonitoringControls.Components.TabControl
{
   public interface IItemContent
   {
      event PropertyChangingEventHandler PropertyChanging;
      event PropertyChangedEventHandler PropertyChanged;
      bool IsContentChanged();
      object changesHistory { get; set; }
   }
}
