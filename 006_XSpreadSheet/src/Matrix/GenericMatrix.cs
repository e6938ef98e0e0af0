namespace XSpreadSheet.Matrix
{
    /// <summary>
    /// Column numbers of the rows of a panel grid: name, expression and data type; the extended
    /// layout (XSLT source) keeps the expression in the value column.
    /// </summary>
    public static class GenericMatrix
    {
        public enum MatrixSchema { NameCol = 0, ExpressionCol = 1, DataTypeCol = 4 }

        public enum ExtMatrixSchema { ExpressionCol = 2 }
    }
}
