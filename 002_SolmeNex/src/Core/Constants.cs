namespace SolmeNex.Core
{
    /// <summary>Server folders (under "tpe/") of the python rules, core and custom; the layout is assumed, no source names it.</summary>
    public static class Constants
    {
        public const string PY_CORE_RULES_PATH = "dynamic/msgcenter/python/core/";
        public const string PY_CUSTOM_RULES_PATH = "dynamic/msgcenter/python/custom/";
        /// <summary>The busy icon shown while an editor loads.</summary>
        public const string IMG_LOADING = "pack://application:,,,/MonitoringControls;component/Icons/wait_state.png";
    }
}
