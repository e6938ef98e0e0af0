using RegressionTool.Editors.TestSuites;

namespace RegressionTool
{
    public enum TestType { NONE, TEST_CASE, TEST_SUITE, LEGACY_TEST_PLAN }

    /// <summary>The name of the test a run starts, with what kind of test it is.</summary>
    public class TestNameWithType
    {
        public string Name { get; }
        public TestType Type { get; }

        public TestNameWithType(string name, TestType type = TestType.NONE)
        {
            Name = name;
            Type = type;
        }

        public TestNameWithType(TestCaseSummary testCase) : this(testCase.CurrentName, TestType.TEST_CASE) { }

        public TestNameWithType(TestSuiteModel testSuite) : this(testSuite.CurrentName, TestType.TEST_SUITE) { }
    }
}
