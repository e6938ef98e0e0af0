namespace RegressionTool.Components.Helpers
{
    /// <summary>Levels of the lines of the column statistics table (LevelToMarginConverter indents by them).</summary>
    public static class Dashboard
    {
        public static class Level
        {
            /// <summary>A column with mismatches.</summary>
            public const int TOP = 1;
            /// <summary>A fully matching column, shown under "Consolidated matches".</summary>
            public const int BOTTOM = 2;
            /// <summary>The totals line.</summary>
            public const int TOTAL = 3;
        }
    }
}
