/*
 * Metric particle names; max is the only member, value zero.
 */
namespace RegressionTool.Editors.TestCaseTemplates
{
    public enum MetricParticleEnum
    {
        max
    }
}
