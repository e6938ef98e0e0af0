/*
 * Holds one performance test case's request, run settings, resource use and message counts as
 * plain properties with no logic of its own. Every value except IsUpdated is a string, numbers and
 * counts included, so a caller that needs arithmetic must parse them first and handle empty or
 * null text itself.
 */
namespace RegressionTool
{
	public static partial class Utils
	{
		/// <summary>
		/// Nested in the static Utils class, so code elsewhere names it
		/// Utils.PerformanceTestCaseData.
		/// </summary>
		public class PerformanceTestCaseData 
		{
			public string FeedType { get; set; }
			public string Parameters { get; set; }
			public string Users { get; set; }
			public string Runs { get; set; }
			public string Records { get; set; }
			public string Rate { get; set; }
			public string AverageResourceConsumption { get; set; }
			public string MemoryOverall { get; set; }
			public string MemoryPerProcess { get; set; }
			public string CPUOverall { get; set; }
			public string CPUPerProcess { get; set; }
			public string URL { get; set; }
			public string RequestFileName { get; set; }
			public string ResultMetricsFileName { get; set; }
			public string LogFileName { get; set; }
			public string RequestPayload { get; set; }
			public string RequestHeaders { get; set; }
			public string RequestMethod { get; set; }
			public string LSCPU { get; set; }
			public string Mount { get; set; }
			public string Mean { get; set; }
			public string Mean90 { get; set; }
			public string Deviation { get; set; }
			public string Deviation90 { get; set; }
			public string TotalRequests { get; set; }
			public string FailedRequests { get; set; }
			public string TotalRequestsProcessingTime { get; set; }
			public string SuccessfullySentMessages { get; set; }
			public string AcksToProcess { get; set; }
			public string SuccessfullyProcessedACKs { get; set; }
			public string TsrsToProcess { get; set; }
			public string SuccessfullyProcessedTSRs { get; set; }
			public string ExtractsToProcess { get; set; }
			public string SuccessfullyProcessedextracts { get; set; }
			public string ReceivedACKs { get; set; }
			public string ReceivedTSRs { get; set; }
			public string ReceivedExtracts { get; set; }
			public string DetailedFileName { get; set; }
			/// <summary>
			/// Starts false, and nothing in the class changes it, so only the code that edits a
			/// record can mark it as updated.
			/// </summary>
			public bool IsUpdated { get; set; } = false;
		}
	}
}
