/*
 * Builds the Notifications tab's view model from a notifications model and a destination manager,
 * wrapping each in its own view model once, at construction.
 */
using RegressionTool.Components.Forms.DestinationManagerForms.Models;
using RegressionTool.Components.Forms.DestinationManagerForms.ViewModels;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.NotificationProfilesForms.Models;
using RegressionTool.Components.NotificationProfilesForms.ViewModels;

namespace RegressionTool.Components.NotificationForms
{
    /// <summary>The Notifications tab: the region's notification profiles and report destinations.</summary>
    public class Notification_VM : NotifyPropertyChangedHelper
    {
        /// <summary>
        /// Both properties are set only in the constructor, so no change notification is raised for
        /// them.
        /// </summary>
        public NotificationsModel_VM Profiles { get; private set; }
        public DestinationManager_VM Destinations { get; private set; }

        public Notification_VM(NotificationsModel notificationsModel, DestinationManager destinationManager)
        {
            Profiles = new NotificationsModel_VM(notificationsModel);
            Destinations = new DestinationManager_VM(destinationManager);
        }
    }
}
