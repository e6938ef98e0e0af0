using Newtonsoft.Json.Linq;
using RegressionTool.Editors.TestCaseTemplates;

namespace RegressionTool.Editors.PerformanceTestCase
{
    /// <summary>The expected value of one particle of a metric (e.g. its maximum) and the margins allowed around it.</summary>
    public class BaselineItem
    {
        public MetricParticleEnum Particle { get; set; }
        public double BaseValue { get; set; }
        public ToleranceTypeEnum ToleranceType { get; set; }
        public double LeftMargin { get; set; } = double.NegativeInfinity;
        public double RightMargin { get; set; } = double.PositiveInfinity;

        /// <summary>Infinite margins (no bound on that side) are left out.</summary>
        public JObject BuildJSON()
        {
            var obj = new JObject { ["particle"] = Particle.ToString(), ["baseValue"] = BaseValue, ["toleranceType"] = ToleranceType.ToString() };
            if (!double.IsInfinity(LeftMargin)) obj["leftMargin"] = LeftMargin;
            if (!double.IsInfinity(RightMargin)) obj["rightMargin"] = RightMargin;
            return obj;
        }
    }
}
