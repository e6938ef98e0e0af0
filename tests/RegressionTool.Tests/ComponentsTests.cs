using System;
using System.Collections.Generic;
using RegressionTool.Components.Controls.Forms;
using RegressionTool.Components.Forms.ParametersOverrideForms;
using RegressionTool.Components.JenkinsScheduler;
using Xunit;

namespace RegressionTool.Tests
{
    public class ComponentsTests
    {
        [Fact]
        public void LegacyComparisonDetail_MapsOldTypesToSidesAndWritesTheOldKeys()
        {
            var detail = new ComparisonDetail("C1", "ItoO", "in.csv", "Preprocessing TSR", "out.tsr", new List<string>(), "match.json");

            Assert.Equal(FileSourceEnum.Dataset, detail.LeftFileSource);
            Assert.Equal(FileTypeEnum.TSR, detail.RightFileType);
            Assert.Equal(FileSourceEnum.SetupStep, detail.RightFileSource);

            var json = detail.ToJSONObject(true);
            Assert.Equal("ItoO", (string)json["compareType"]);
            Assert.Equal("in.csv", (string)json["incomingFileName"]);
            Assert.Equal("out.tsr", (string)json["preprocessingTaskTSR"]);
            Assert.Equal("match.json", (string)json["matchingDefinition"]);
        }

        [Fact]
        public void ComparisonDetail_OldFormatRejectsSidesItHasNoKeyFor()
        {
            var detail = new ComparisonDetail("C1", FileTypeEnum.Raw, FileSourceEnum.ProcessingStep, "left", FileTypeEnum.Raw,
                FileSourceEnum.ReportingStep, "right", new List<string>(), null, new HashSet<string>(), false);

            Assert.Throws<Exception>(() => detail.ToJSONObject(true));
        }

        [Fact]
        public void ChecksumComparisonDetail_WritesOnlyTheRightSide()
        {
            var detail = new ComparisonDetail("C2", ChecksumCalculationAlgorithmEnum.CRC32, "cbf43926", FileTypeEnum.Extract, FileSourceEnum.ReportingStep, "extract");

            var json = detail.ToJSONObject(false);
            Assert.Equal("COMPARE_CHECKSUMS", (string)json["comparisonPolicy"]);
            Assert.Equal("CRC32", (string)json["checksumCalculationAlgorithm"]);
            Assert.Equal("extract", (string)json["rightFileTaskName"]);
            Assert.Null(json["leftFileTaskName"]);
        }

        [Theory]
        [InlineData("", ComparisonPolicyEnum.COMPARE_FILES, "l", "r", null, "Comparison ID can not be empty")]
        [InlineData("C", ComparisonPolicyEnum.COMPARE_FILES, "", "r", null, "Left File/Task Name can not be empty")]
        [InlineData("C", ComparisonPolicyEnum.COMPARE_CHECKSUMS, "", "r", null, "Target checksum can not be empty")]
        [InlineData("C", ComparisonPolicyEnum.COMPARE_CHECKSUMS, "", "", "x", "Right File/Task Name can not be empty")]
        [InlineData("C", ComparisonPolicyEnum.COMPARE_CHECKSUMS, "", "r", "x", "")]
        public void ComparisonDetail_IsValidReportsTheFirstBrokenRule(string id, ComparisonPolicyEnum policy, string left, string right, string checksum, string expected)
        {
            var detail = new ComparisonDetail { ComparisonID = id, Policy = policy, LeftFileTaskName = left, RightFileTaskName = right, TargetChecksum = checksum };

            Assert.Equal(expected == "", detail.IsValid(out string error));
            Assert.Equal(expected, error);
        }

        [Theory]
        [InlineData("30 6 * * 1-5", "30 6 * * 1,2,3,4,5", null)]
        [InlineData("0 22 * * SUN,SAT", "0 22 * * 0,6", null)]
        [InlineData("15 2 * * 0-7", "15 2 * * *", true)]
        [InlineData("5 1 * * *", "5 1 * * *", true)]
        public void CronExpression_ReadsDaysAndWritesThemBack(string cron, string expected, bool? isAllDays)
        {
            var expression = new CronExpression(cron);

            Assert.Equal(expected, expression.BuildCronString());
            Assert.Equal(isAllDays, expression.IsAllDays);
        }

        [Fact]
        public void CronExpression_ClearingAllDaysIsSeenAndKeptByTheClone()
        {
            var expression = new CronExpression("0 12 * * *") { IsAllDays = false };
            expression.Wednesday = true;
            var clone = (CronExpression)expression.Clone();
            expression.Wednesday = false;

            Assert.False(expression.IsAllDays);
            Assert.Equal("0 12 * * 3", clone.BuildCronString());
            Assert.Throws<FormatException>(() => new CronExpression("0 12 * *"));
        }

        [Fact]
        public void TestCaseInterface_RejectsRepeatedNamesAndDefaultsOutsideTheValues()
        {
            var parameters = new[]
            {
                new TcLaunchParameter { Name = "Endpoint", AvailableValues = new[] { "A", "B" }, IsCustomValueAllowed = false, DefaultValue = "C" },
                new TcLaunchParameter { Name = "Users", DefaultValue = "5" },
                new TcLaunchParameter { Name = "Users" },
            };

            Assert.False(new TcExternalInterface(parameters).IsValid(out string error));
            Assert.Contains("'Endpoint' is not one of its available values", error);
            Assert.Contains("'Users' is defined more than once", error);
            Assert.True(new TcExternalInterface(new[] { parameters[1] }).IsValid(out error));
        }
    }
}
