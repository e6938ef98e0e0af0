/*
 * Exposes a single static RoutedCommand that XAML key bindings and command handlers can share.
 */
using System.Windows.Input;

namespace MonitoringControls.Components {
  public static class EditWrfNameHotKey {
    public static RoutedCommand editWrf = new RoutedCommand();
  }
}
