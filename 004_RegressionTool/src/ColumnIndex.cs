namespace RegressionTool
{
    /// <summary>
    /// The columns of a test row's status, in order. The three execution phases are also named
    /// after the steps they run in a file-based plan.
    /// </summary>
    public enum ColumnIndex
    {
        TEST_ID,
        ROUTE_NAME,
        OBJECT_TYPE,
        DELETION,
        LOAD,
        EXTRACT,
        WAIT_FOR_COMPARISON,
        COMPARISON_DETAILS,
        COMPARISON,
        COMMENT,
        PREPROCESSING = DELETION,
        PROCESSING = LOAD,
        REPORTING = EXTRACT
    }
}
