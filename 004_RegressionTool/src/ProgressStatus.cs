/*
 * Turns one XML status element into a read-only snapshot of a workflow step. The element's own
 * name gives the step kind. Its descendants supply the status, timestamp, message, file names,
 * correlation id, duration, processing times, record counts and, for comparison steps, summary and
 * per-comparison statistics for the current and prior runs. All parsing happens in the
 * constructor, so an instance is complete once built. Missing status, updateTimestamp or message
 * children lead to exceptions, while optional children leave nulls or defaults.
 * containsElementForStatusType finds the direct child element for a StatusType, which can then be
 * passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Xml;

namespace RegressionTool
{
	public class ProgressStatus
	{
		/// <summary>
		/// Seconds for the main step: either the end minus start difference, or a processingTime
		/// value divided by 1000 and rounded; null when neither is present.
		/// </summary>
		private double? processingTime = null;
		/// <summary>
		/// Same as processingTime, but read from the elements with the "_1" suffix.
		/// </summary>
		private double? additionalProcessingTime = null;
		/// <summary>
		/// Raw text as found in the XML; it is parsed only to compute processingTime and is shown
		/// unchanged in TimeProcessingString.
		/// </summary>
		private string startProcessingTime = null;
		private string endProcessingTime = null;
		private string additionalStartProcessingTime = null;
		private string additionalEndProcessingTime = null;
		/// <summary>
		/// Kept as raw text and never checked to be numeric; only null versus non-null matters for
		/// the summary string.
		/// </summary>
		private string numberOfRecords = null;
		private string numberOfFailedRecords = null;
		/// <summary>
		/// Set to "" in the constructor and replaced only when exactly one fileNames element
		/// exists.
		/// </summary>
		private string fileNames = null;

		/// <summary>
		/// Filled from the "status" text, case-insensitively, so "success" gives SUCCESS.
		/// </summary>
		public enum State
		{
			IN_PROGRESS,
			NO_DATA,
			FAILED,
			WARNING,
			SUCCESS
		}
		/// <summary>
		/// The constructor matches this against the element name case-insensitively, but
		/// containsElementForStatusType needs the exact lower-case name.
		/// </summary>
		public enum StatusType
		{
			UNKNOWN,
			DELETE,
			LOAD,
			EXTRACT,
			ACQUIRE,
			PREPROCESSING,
			PROCESSING,
			REPORTING,
			COMPARISON
		}

		/// <summary>
		/// Holds the comparison counters; any counter whose text was missing or not an integer
		/// holds -1, so -1 cannot be told apart from an absent value.
		/// </summary>
		public class ComparisonStatisticalData
		{
			public int Diffs;
			public int LeftOnly;
			public int RightOnly;
			public int NotReviewed;
			public int CriticalIssues;
			public int KnownIssues;
			public int Ignored;
			public int Resolved;
			public int Triages;
			public int Duplicates;

			/// <summary>
			/// Each argument goes through int.TryParse; null, empty, non-numeric or out-of-range
			/// text yields -1, e.g. "12" gives 12 and "abc" gives -1.
			/// </summary>
			public ComparisonStatisticalData(string diffs, string leftOnly, string rightOnly, string notReviewed, string criticalIssues, string knownIssues, string ignored, string resolved, string triages, string duplicates)
			{
				if(!int.TryParse(diffs, out Diffs) ) {
					Diffs = -1;
				}
				if (!int.TryParse(leftOnly, out LeftOnly)) {
					LeftOnly = -1;
				}
				if (!int.TryParse(rightOnly, out RightOnly)) {
					RightOnly = -1;
				}
				if (!int.TryParse(notReviewed, out NotReviewed)) {
					NotReviewed = -1;
				}
				if (!int.TryParse(criticalIssues, out CriticalIssues)) {
					CriticalIssues = -1;
				}
				if (!int.TryParse(knownIssues, out KnownIssues)) {
					KnownIssues = -1;
				}
				if (!int.TryParse(ignored, out Ignored)) {
					Ignored = -1;
				}
				if (!int.TryParse(resolved, out Resolved)) {
					Resolved = -1;
				}
				if (!int.TryParse(triages, out Triages)) {
					Triages = -1;
				}
				if (!int.TryParse(duplicates, out Duplicates)) {
					Duplicates = -1;
				}
			}
		}

		/// <summary>
		/// Parsed with only "HH-mm-ss", so the date part comes from the current date at parse time,
		/// not from the XML.
		/// </summary>
		public DateTime Timestamp { get { return timestamp; } }
		public string StartProcessingTime { get { return startProcessingTime; } }
		public string EndProcessingTime { get { return endProcessingTime; } }
		public string AdditionalStartProcessingTime { get { return additionalStartProcessingTime; } }
		public string AdditionalEndProcessingTime { get { return additionalEndProcessingTime; } }
		public string NumberOfRecords { get { return numberOfRecords; } }
		public string NumberOfFailedRecords { get { return numberOfFailedRecords; } }
		/// <summary>
		/// Null when there are no processing times and no record counts to report; otherwise lines
		/// joined with "\n".
		/// </summary>
		public string TimeProcessingString { get; private set; }

		public StatusType Type { get { return statusType; } }
		public State Status { get { return status; } }
		public string Message { get { return message; } }
		public string FileNames { get { return fileNames; } }
		/// <summary>
		/// Left at TimeSpan.Zero when either start or end element is absent or fails to parse.
		/// </summary>
		public TimeSpan Duration { get; private set; }
		/// <summary>
		/// Null unless a COMPARISON element carries currentComparisonStatistic; the prior-run
		/// property below follows the same rule.
		/// </summary>
		public ComparisonStatisticalData CurrentRunSummaryComparisonStatisticalData { get; private set; } = null;
		/// <summary>
		/// Keyed by comparisonID; stays empty for non-comparison steps or when no detailed entries
		/// have an id.
		/// </summary>
		public Dictionary<string, ComparisonStatisticalData> CurrentRunDetailedComparisonStatisticalData { get; private set; } = new Dictionary<string, ComparisonStatisticalData>();
		public ComparisonStatisticalData PriorRunSummaryComparisonStatisticalData { get; private set; } = null;
		public Dictionary<string, ComparisonStatisticalData> PriorRunDetailedComparisonStatisticalData { get; private set; } = new Dictionary<string, ComparisonStatisticalData>();
		/// <summary>
		/// Null when no workflowCorrelationId element exists.
		/// </summary>
		public string CorrelationId { get; private set; } = null;

		private DateTime timestamp;
		private StatusType statusType;
		private State status;
		private string message;

		/// <summary>
		/// Reads every value eagerly; several exceptions can escape, so callers must be ready for
		/// construction to fail on malformed input.
		/// </summary>
		public ProgressStatus(XmlElement progressStatusTypeElement)
		{
			// Parse status type
			if (!Enum.TryParse(progressStatusTypeElement.Name, true, out statusType)) {
				// e.g. an element named "processing" or "Processing" maps to
				// StatusType.PROCESSING; any other name stops construction here.
				throw new Exception("Unkown value '" + progressStatusTypeElement.Name + "' for the status type");
			}

			// Parse status
			string statusString = progressStatusTypeElement.GetElementsByTagName("status")[0].InnerText;
			if (!Enum.TryParse(statusString, true, out status)) {
				throw new Exception("Unknown status '" + statusString + "'");
			}

			// Parse timestamp
			try {
				// The literal dashes are required, e.g. "14-05-09"; a missing updateTimestamp
				// element also lands in this catch.
				timestamp = DateTime.ParseExact(progressStatusTypeElement.GetElementsByTagName("updateTimestamp")[0].InnerText, "HH-mm-ss", null);
			} catch (Exception e){
				string details = Utils.GetErrorDetails(e);
				// The original message is kept and the Utils details are appended only when
				// non-empty.
				throw new Exception("Wrong date format: " + e.Message + (!string.IsNullOrEmpty(details) ? "\nDetails: " + details : string.Empty));
			}

			// Statistics are read only for comparison steps; other types keep a null summary and
			// empty dictionaries.
			if(statusType == StatusType.COMPARISON) {
				// GetElementsByTagName searches all descendants, not just direct children, and
				// only the first match is used.
				XmlNodeList currentComparisonStatisticsList = progressStatusTypeElement.GetElementsByTagName("currentComparisonStatistic");
				if(currentComparisonStatisticsList.Count > 0) {
					XmlElement currentComparisonStatisticElement = (XmlElement)(currentComparisonStatisticsList.Item(0));
					// XML names differ from field names: totalMissed feeds LeftOnly, totalExtra
					// feeds RightOnly, totalErrors feeds CriticalIssues; a missing child becomes
					// -1 through the null-conditional and TryParse.
					CurrentRunSummaryComparisonStatisticalData = 
						new ComparisonStatisticalData(
							Utils.GetValuesOfXmlElementByName(currentComparisonStatisticElement, "totalDiffs")?[0],
							Utils.GetValuesOfXmlElementByName(currentComparisonStatisticElement, "totalMissed")?[0],
							Utils.GetValuesOfXmlElementByName(currentComparisonStatisticElement, "totalExtra")?[0],
							Utils.GetValuesOfXmlElementByName(currentComparisonStatisticElement, "totalNotReviewed")?[0],
							Utils.GetValuesOfXmlElementByName(currentComparisonStatisticElement, "totalErrors")?[0],
							Utils.GetValuesOfXmlElementByName(currentComparisonStatisticElement, "totalKnownIssues")?[0],
							Utils.GetValuesOfXmlElementByName(currentComparisonStatisticElement, "totalIgnored")?[0],
							Utils.GetValuesOfXmlElementByName(currentComparisonStatisticElement, "totalResolved")?[0],
							Utils.GetValuesOfXmlElementByName(currentComparisonStatisticElement, "totalTriages")?[0],
							Utils.GetValuesOfXmlElementByName(currentComparisonStatisticElement, "totalDuplicates")?[0]
						);

					// Nested inside the summary branch, so detailed current statistics are ignored
					// when no currentComparisonStatistic element exists.
					XmlNodeList currentDetailedComparisonStatisticsList = progressStatusTypeElement.GetElementsByTagName("currentDetailedComparisonStatistic");
					if (currentDetailedComparisonStatisticsList.Count > 0) {
						XmlElement allcurrentDetailedComparisonStatisticElement = (XmlElement)(currentDetailedComparisonStatisticsList.Item(0));
						// Every detailedComparisonStatistic under the first container is visited,
						// including deeper ones.
						XmlNodeList currentDetailedComparisonStatisticList = allcurrentDetailedComparisonStatisticElement.GetElementsByTagName("detailedComparisonStatistic");
						// The count is cached in l before iterating.
						for (int k = 0, l = currentDetailedComparisonStatisticList.Count; k < l; k++) {
							XmlElement currentDetailedComparisonStatisticElement = (XmlElement)(currentDetailedComparisonStatisticList.Item(k));
							string currentComparisonId = Utils.GetValuesOfXmlElementByName(currentDetailedComparisonStatisticElement, "comparisonID")?[0];
							// Entries without a comparisonID cannot be keyed and are dropped.
							if (string.IsNullOrEmpty(currentComparisonId)) {
								continue;
							}
							ComparisonStatisticalData currentDetailedComparisonStatisticalData = 
								new ComparisonStatisticalData(
									Utils.GetValuesOfXmlElementByName(currentDetailedComparisonStatisticElement, "totalDiffs")?[0],
									Utils.GetValuesOfXmlElementByName(currentDetailedComparisonStatisticElement, "totalMissed")?[0],
									Utils.GetValuesOfXmlElementByName(currentDetailedComparisonStatisticElement, "totalExtra")?[0],
									Utils.GetValuesOfXmlElementByName(currentDetailedComparisonStatisticElement, "totalNotReviewed")?[0],
									Utils.GetValuesOfXmlElementByName(currentDetailedComparisonStatisticElement, "totalErrors")?[0],
									Utils.GetValuesOfXmlElementByName(currentDetailedComparisonStatisticElement, "totalKnownIssues")?[0],
									Utils.GetValuesOfXmlElementByName(currentDetailedComparisonStatisticElement, "totalIgnored")?[0],
									Utils.GetValuesOfXmlElementByName(currentDetailedComparisonStatisticElement, "totalResolved")?[0],
									Utils.GetValuesOfXmlElementByName(currentDetailedComparisonStatisticElement, "totalTriages")?[0],
									Utils.GetValuesOfXmlElementByName(currentDetailedComparisonStatisticElement, "totalDuplicates")?[0]
								);
							// Indexer assignment, so a repeated comparisonID overwrites the
							// earlier entry and the last one wins.
							CurrentRunDetailedComparisonStatisticalData[currentComparisonId] = currentDetailedComparisonStatisticalData;
						}
					}
				}

				// Independent of the current-run block: prior statistics are read even when
				// current ones are absent.
				XmlNodeList priorComparisonStatisticsList = progressStatusTypeElement.GetElementsByTagName("priorComparisonStatistic");
				if (priorComparisonStatisticsList.Count > 0) {
					XmlElement priorComparisonStatisticElement = (XmlElement)(priorComparisonStatisticsList.Item(0));
					PriorRunSummaryComparisonStatisticalData =
						new ComparisonStatisticalData(
							Utils.GetValuesOfXmlElementByName(priorComparisonStatisticElement, "totalDiffs")?[0],
							Utils.GetValuesOfXmlElementByName(priorComparisonStatisticElement, "totalMissed")?[0],
							Utils.GetValuesOfXmlElementByName(priorComparisonStatisticElement, "totalExtra")?[0],
							Utils.GetValuesOfXmlElementByName(priorComparisonStatisticElement, "totalNotReviewed")?[0],
							Utils.GetValuesOfXmlElementByName(priorComparisonStatisticElement, "totalErrors")?[0],
							Utils.GetValuesOfXmlElementByName(priorComparisonStatisticElement, "totalKnownIssues")?[0],
							Utils.GetValuesOfXmlElementByName(priorComparisonStatisticElement, "totalIgnored")?[0],
							Utils.GetValuesOfXmlElementByName(priorComparisonStatisticElement, "totalResolved")?[0],
							Utils.GetValuesOfXmlElementByName(priorComparisonStatisticElement, "totalTriages")?[0],
							Utils.GetValuesOfXmlElementByName(priorComparisonStatisticElement, "totalDuplicates")?[0]
						);

					// Like the current-run case, detailed prior entries are read only when the
					// prior summary exists.
					XmlNodeList priorDetailedComparisonStatisticsList = progressStatusTypeElement.GetElementsByTagName("priorDetailedComparisonStatistic");
					if (priorDetailedComparisonStatisticsList.Count > 0) {
						XmlElement allpriorDetailedComparisonStatisticElement = (XmlElement)(priorDetailedComparisonStatisticsList.Item(0));
						XmlNodeList priorDetailedComparisonStatisticList = allpriorDetailedComparisonStatisticElement.GetElementsByTagName("detailedComparisonStatistic");
						for (int k = 0, l = priorDetailedComparisonStatisticList.Count; k < l; k++) {
							XmlElement priorDetailedComparisonStatisticElement = (XmlElement)(priorDetailedComparisonStatisticList.Item(k));
							string priorComparisonId = Utils.GetValuesOfXmlElementByName(priorDetailedComparisonStatisticElement, "comparisonID")?[0];
							if (string.IsNullOrEmpty(priorComparisonId)) {
								continue;
							}
							ComparisonStatisticalData priorDetailedComparisonStatisticalData =
								new ComparisonStatisticalData(
									Utils.GetValuesOfXmlElementByName(priorDetailedComparisonStatisticElement, "totalDiffs")?[0],
									Utils.GetValuesOfXmlElementByName(priorDetailedComparisonStatisticElement, "totalMissed")?[0],
									Utils.GetValuesOfXmlElementByName(priorDetailedComparisonStatisticElement, "totalExtra")?[0],
									Utils.GetValuesOfXmlElementByName(priorDetailedComparisonStatisticElement, "totalNotReviewed")?[0],
									Utils.GetValuesOfXmlElementByName(priorDetailedComparisonStatisticElement, "totalErrors")?[0],
									Utils.GetValuesOfXmlElementByName(priorDetailedComparisonStatisticElement, "totalKnownIssues")?[0],
									Utils.GetValuesOfXmlElementByName(priorDetailedComparisonStatisticElement, "totalIgnored")?[0],
									Utils.GetValuesOfXmlElementByName(priorDetailedComparisonStatisticElement, "totalResolved")?[0],
									Utils.GetValuesOfXmlElementByName(priorDetailedComparisonStatisticElement, "totalTriages")?[0],
									Utils.GetValuesOfXmlElementByName(priorDetailedComparisonStatisticElement, "totalDuplicates")?[0]
								);
							// Duplicate ids overwrite here too, so the last one wins.
							PriorRunDetailedComparisonStatisticalData[priorComparisonId] = priorDetailedComparisonStatisticalData;
						}
					}
				}
			}

			// Parse message
			message = string.Empty;
			// Only the first message element is used; it must exist, otherwise the HasChildNodes
			// call below fails.
			XmlElement messageElement = progressStatusTypeElement.GetElementsByTagName("message")[0] as XmlElement;
			// When the first child is a CDATA section it is read as the message. Otherwise the
			// element's text is used.
			if (messageElement.HasChildNodes) {
				// An empty message element keeps message as string.Empty.
				XmlCDataSection messageSection = messageElement.FirstChild as XmlCDataSection;
				message = messageSection != null ? messageSection.Data : messageElement.InnerText;
			}

			// Parse file names			
			fileNames = "";
			XmlNodeList fileNamesXmlElements = progressStatusTypeElement.GetElementsByTagName("fileNames");
			// Zero or several fileNames elements both leave fileNames as "".
			if (fileNamesXmlElements.Count == 1) {
				fileNames = fileNamesXmlElements[0].InnerText;
			}

			// Parse correlation id			
			XmlNodeList correlationIdXmlElements = progressStatusTypeElement.GetElementsByTagName("workflowCorrelationId");
			// The first match wins when several exist.
			if (correlationIdXmlElements.Count > 0) {
				CorrelationId = correlationIdXmlElements[0].InnerText;
			}

			// Parse duration
			XmlNodeList durationStartNodes = progressStatusTypeElement.GetElementsByTagName("startDateTime");
			XmlNodeList durationEndNodes = progressStatusTypeElement.GetElementsByTagName("endDateTime");
			// Both ends are needed for a duration; one without the other leaves Duration at zero.
			if (durationStartNodes.Count > 0 && durationEndNodes.Count > 0) {
				try {
					// This format has a dash between date and time, unlike the processing-time
					// format below, which uses a space.
					DateTime startTime = DateTime.ParseExact(durationStartNodes[0].InnerText, "yyyy-MM-dd-HH-mm-ss", null);
					DateTime endTime = DateTime.ParseExact(durationEndNodes[0].InnerText, "yyyy-MM-dd-HH-mm-ss", null);
					// Any parse failure is swallowed by the empty catch, so Duration silently
					// stays zero.
					Duration = endTime - startTime;
				}
				catch (Exception) {
				}
			}

			// Parse starting and ending logged processing time
			XmlNodeList processingStartingTimes = progressStatusTypeElement.GetElementsByTagName("startProcessingTime");
			XmlNodeList processingEndingTimes = progressStatusTypeElement.GetElementsByTagName("endProcessingTime");
			XmlNodeList processingTimes = progressStatusTypeElement.GetElementsByTagName("processingTime");
			// Start and end times take priority over processingTime. These ParseExact calls are
			// outside any try, so malformed text here ends construction with an exception.
			if (processingStartingTimes.Count > 0 && processingEndingTimes.Count > 0) {
				startProcessingTime = processingStartingTimes[0].InnerText;
				endProcessingTime = processingEndingTimes[0].InnerText;
				// Expects a space between date and time, e.g. "…-05 10-00-00".
				DateTime startTime = DateTime.ParseExact(startProcessingTime, "yyyy-MM-dd HH-mm-ss", null);
				DateTime endTime = DateTime.ParseExact(endProcessingTime, "yyyy-MM-dd HH-mm-ss", null);
				// e.g. a start at 10-00-00 and an end at 10-01-30 on the same day give 90.
				processingTime = (endTime - startTime).TotalSeconds;
			}
			else if (processingTimes.Count > 0) {
				// Divided by 1000 to turn milliseconds into seconds, then rounded with
				// Math.Round's default to-even mode: "1500" gives 1.5, rounded to 2, while "2500"
				// gives 2.5, also rounded to 2.
				processingTime = Math.Round(double.Parse(processingTimes[0].InnerText, CultureInfo.InvariantCulture) / 1000.0);
			}
			// The same three lists are reused for the "_1" suffixed elements, which fill the
			// additional start, end and processing time fields.
			processingStartingTimes = progressStatusTypeElement.GetElementsByTagName("startProcessingTime_1");
			processingEndingTimes = progressStatusTypeElement.GetElementsByTagName("endProcessingTime_1");
			processingTimes = progressStatusTypeElement.GetElementsByTagName("processingTime_1");
			if (processingStartingTimes.Count > 0 && processingEndingTimes.Count > 0) {
				additionalStartProcessingTime = processingStartingTimes[0].InnerText;
				additionalEndProcessingTime = processingEndingTimes[0].InnerText;
				DateTime startTime = DateTime.ParseExact(additionalStartProcessingTime, "yyyy-MM-dd HH-mm-ss", null);
				DateTime endTime = DateTime.ParseExact(additionalEndProcessingTime, "yyyy-MM-dd HH-mm-ss", null);
				additionalProcessingTime = (endTime - startTime).TotalSeconds;
			}
			else if (processingTimes.Count > 0) {
				additionalProcessingTime = Math.Round(double.Parse(processingTimes[0].InnerText, CultureInfo.InvariantCulture) / 1000.0);
			}

			// Time processing summary string
			XmlNodeList numberOfRecordsTimes = progressStatusTypeElement.GetElementsByTagName("numberOfRecords");
			// Read regardless of status type, so counts can appear in TimeProcessingString even
			// for types that get no timing text.
			if(numberOfRecordsTimes.Count > 0) {
				numberOfRecords = numberOfRecordsTimes[0].InnerText;
			}
			XmlNodeList numberOfFailedRecordsTimes = progressStatusTypeElement.GetElementsByTagName("numberOfFailedRecords");
			if (numberOfFailedRecordsTimes.Count > 0) {
				numberOfFailedRecords = numberOfFailedRecordsTimes[0].InnerText;
			}
			// The branches below choose the text from whichever raw values were found.
			TimeProcessingString = null;
			// The check uses the raw start and end strings, so a step with both strings present
			// never falls back to the processingTime-only format.
			if(startProcessingTime != null && endProcessingTime != null) {
				if (statusType == StatusType.PROCESSING) {
					// e.g. "start time - …\nend time - … (90s)", with the seconds value formatted
					// in the current culture.
					TimeProcessingString = "start time - " + startProcessingTime + "\nend time - " + endProcessingTime + " (" + processingTime + "s)";
				}
				else if (statusType == StatusType.REPORTING) {
					// REPORTING labels the main times with "q" and, when the "_1" pair exists,
					// adds a "t" pair with its own seconds.
					TimeProcessingString = "q start time - " + startProcessingTime + "\nq end time - " + endProcessingTime + " (" + processingTime + "s)";
					if (additionalStartProcessingTime != null && additionalEndProcessingTime != null) {
						TimeProcessingString = TimeProcessingString + "\nt start time - " + additionalStartProcessingTime + "\nt end time - " + additionalEndProcessingTime + " (" + additionalProcessingTime + "s)";
					}
				}
			}
			else if (processingTime != null) {
				// Only PROCESSING and REPORTING produce timing text; other types leave the string
				// null before the record counts are added.
				if (statusType == StatusType.PROCESSING) {
					// e.g. processingTime 2 gives "2s".
					TimeProcessingString = processingTime + "s";
				}
				else if(statusType == StatusType.REPORTING) {
					// e.g. main 2 and additional 5 give "q - 2s; t - 5s".
					TimeProcessingString = "q - " + processingTime + "s";
					if (additionalProcessingTime != null) {
						TimeProcessingString = TimeProcessingString + "; t - " + additionalProcessingTime + "s";
					}
				}
			}
			if(numberOfRecords != null) {
				// Adds a newline only when text already exists, so a step with only a record count
				// of "10" gives "total records - 10".
				TimeProcessingString = (string.IsNullOrEmpty(TimeProcessingString) ? "" : TimeProcessingString + "\n") + "total records - " + numberOfRecords;
			}
			if (numberOfFailedRecords != null) {
				// Added after the total, so when both exist the failed count is always the last
				// line.
				TimeProcessingString = (string.IsNullOrEmpty(TimeProcessingString) ? "" : TimeProcessingString + "\n") + "failed records - " + numberOfFailedRecords;
			}
		}

		/// <summary>
		/// Looks only at direct children and compares names case-sensitively with the lower-case
		/// enum name, e.g. LOAD needs an element named "load". It returns the first match; on no
		/// match, element is set to null and the result is false.
		/// </summary>
		public static bool containsElementForStatusType(StatusType type, XmlElement progressStatusElement, out XmlElement element)
		{
			XmlNodeList progressStatusTypeList = progressStatusElement.ChildNodes;
			for (int i = 0, n = progressStatusTypeList.Count; i < n; i++) {
				if (progressStatusTypeList[i].Name.Equals(type.ToString().ToLower())) {
					element = progressStatusTypeList[i] as XmlElement;
					return true;
				}
			}
			element = null;
			return false;
		}
	}
}
