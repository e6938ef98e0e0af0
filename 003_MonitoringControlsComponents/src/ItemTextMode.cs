using System.Linq;

namespace MonitoringControls.Components
{
    /// <summary>
    /// Text modification modes
    /// </summary>
    public enum ItemTextMode
    {
        /// <summary>
        /// Displayed value from assigned property
        /// </summary>
        Default,
        /// <summary>
        /// Displayed value after result of calling override function
        /// </summary>
        Override,
        /// <summary>
        /// Displayed value after result of calling custom set value function
        /// </summary>
        Custom,
        /// <summary>
        /// Any element can be updated
        /// </summary>
        Updated
    }
}
