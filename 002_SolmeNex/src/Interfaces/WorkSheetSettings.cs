using System.Collections.Generic;

namespace SolmeNex.Interfaces
{
    /// <summary>The settings of a worksheet type, by name.</summary>
    public class WorkSheetSettings : Dictionary<string, string>
    {
        /// <summary>Lines between shapes that are not highlighted are hidden ("1" or "true").</summary>
        public bool Visual_HideInactiveLines
        {
            get
            {
                string v;
                return TryGetValue("Visual_HideInactiveLines", out v) && (v == "1" || string.Equals(v, "true", System.StringComparison.OrdinalIgnoreCase));
            }
        }
    }
}
