using System.Collections.Generic;

namespace RegressionTool
{
    /// <summary>The tests of a legacy test set run.</summary>
    public class TestSet : List<Test>
    {
    }
}
