namespace XSpreadSheet.Tests
{
    public static class Consts
    {
        /// <summary>
        /// Key of the rows that AddEntityToResultTable appends to the spreadsheet itself.
        /// </summary>
        public const string TABL_NAME = "RESULT_TABLE";
    }
}
