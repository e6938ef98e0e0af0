/*
 * Holds one editable comparison and turns it into JSON. The comparison is either a left file
 * against a right file, or a right file against a target checksum. Property setters raise change
 * notifications and keep dependent values consistent: a Dataset or Baseline source forces that
 * side's type to Raw, clearing the matching definition turns rollover off, and replacing the XPath
 * set rebuilds its display text. The indexer gives per-field messages to WPF validation, and
 * IsValid gives one blocking message. ToJSONObject writes either a keyed layout driven by Policy
 * or an older flat layout with fixed key names.
 */
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RegressionTool.Components.Controls.Forms
{
    /// <summary>
    /// Implements IDataErrorInfo so a WPF binding with error validation can ask the indexer about
    /// each bound property name.
    /// </summary>
    public class ComparisonDetail : NotifyPropertyChangedHelper, System.ComponentModel.IDataErrorInfo
	{
		private String _ComparisonID;
		public String ComparisonID
		{
			get
			{
				return _ComparisonID;
			}
			set
			{
				if (_ComparisonID != value)
				{
					_ComparisonID = value;
					NotifyPropertyChanged("ComparisonID");
				}
			}
		}

		/// <summary>
		/// Selects which fields are validated and serialized; under COMPARE_CHECKSUMS the left side
		/// is neither checked by IsValid nor written to JSON.
		/// </summary>
		private ComparisonPolicyEnum _Policy = ComparisonPolicyEnum.COMPARE_FILES;
		public ComparisonPolicyEnum Policy
		{
			get
			{
				return _Policy;
			}

			set
			{
				_Policy = value;

				NotifyPropertyChanged("Policy");
			}
		}

		/// <summary>
		/// Used only under COMPARE_CHECKSUMS, where it is written to JSON by its enum name.
		/// </summary>
		private ChecksumCalculationAlgorithmEnum _ChecksumAlgorithm = ChecksumCalculationAlgorithmEnum.CRC32;

		public ChecksumCalculationAlgorithmEnum ChecksumAlgorithm
		{
			get
			{
				return _ChecksumAlgorithm;
			}

			set
			{
				_ChecksumAlgorithm = value;

				NotifyPropertyChanged("ChecksumAlgorithm");
			}
		}

		private String _TargetCheckSum;
		public String TargetChecksum
		{
			get
			{
				return _TargetCheckSum;
			}
			set
			{
				_TargetCheckSum = value;

				NotifyPropertyChanged("TargetCheckSum");
			}
		}

		private FileTypeEnum _LeftFileType = FileTypeEnum.Raw;
		public FileTypeEnum LeftFileType
		{
			get
			{
				return _LeftFileType;
			}
			set
			{
				if (_LeftFileType != value)
				{
					_LeftFileType = value;

					NotifyPropertyChanged("LeftFileType");
				}
			}
		}

		private FileSourceEnum _LeftFileSource = FileSourceEnum.Baseline;
		public FileSourceEnum LeftFileSource
		{
			get
			{
				return _LeftFileSource;
			}
			set
			{
				if (_LeftFileSource != value)
				{
					_LeftFileSource = value;

					// A Dataset or Baseline side is treated as a raw file, so the type is reset
					// through the property, which raises its own LeftFileType notification before
					// this one. Because the constructors set the type before the source, a TSR
					// type passed together with a Dataset source ends up Raw.
					if (_LeftFileSource == FileSourceEnum.Dataset || _LeftFileSource == FileSourceEnum.Baseline)
					{
						LeftFileType = FileTypeEnum.Raw;
					}

					NotifyPropertyChanged("LeftFileSource");
				}
			}
		}

		private String _LeftFileTaskName;
		public String LeftFileTaskName
		{
			get
			{
				return _LeftFileTaskName;
			}
			set
			{
				if (_LeftFileTaskName != value)
				{
					_LeftFileTaskName = value;

					NotifyPropertyChanged("LeftFileTaskName");
				}
			}
		}

		private FileTypeEnum _RightFileType = FileTypeEnum.Extract;
		public FileTypeEnum RightFileType
		{
			get
			{
				return _RightFileType;
			}
			set
			{
				if (_RightFileType != value)
				{
					_RightFileType = value;

					NotifyPropertyChanged("RightFileType");
				}
			}
		}

		private FileSourceEnum _RightFileSource = FileSourceEnum.ReportingStep;
		public FileSourceEnum RightFileSource
		{
			get
			{
				return _RightFileSource;
			}
			set
			{
				if (_RightFileSource != value)
				{
					_RightFileSource = value;

					// Same rule as the left side: a Dataset or Baseline source forces the right
					// type back to Raw.
					if (_RightFileSource == FileSourceEnum.Dataset || _RightFileSource == FileSourceEnum.Baseline)
					{
						RightFileType = FileTypeEnum.Raw;
					}

					NotifyPropertyChanged("RightFileSource");
				}
			}
		}

		private String _RightFileTaskName;
		public String RightFileTaskName
		{
			get
			{
				return _RightFileTaskName;
			}
			set
			{
				if (_RightFileTaskName != value)
				{
					_RightFileTaskName = value;

					NotifyPropertyChanged("RightFileTaskName");
				}
			}
		}

		private String _MatchingDefinition;
		public String MatchingDefinition
		{
			get
			{
				return _MatchingDefinition;
			}

			set
			{
				if (_MatchingDefinition != value)
				{
					_MatchingDefinition = value;

					// An empty or null definition cannot carry rollover, so the flag is cleared;
					// setting a definition later does not turn it back on.
					if (String.IsNullOrEmpty(value))
					{
						IsApprovalsRolloverEnabled = false;
					}

					NotifyPropertyChanged("MatchingDefinition");
				}
			}
		}

		/// <summary>
		/// Nothing in this class assigns this field after its initializer and there is no setter,
		/// so it always has a value and both JSON layouts include mismatchesLimitation.
		/// </summary>
		private int? _MismatchesLimitation = 1000000000;
		public int? MismatchesLimitation
		{
			get
			{
				return _MismatchesLimitation;
			}
		}

		private SortedSet<String> _XPathsToCompare = new SortedSet<String>();
		public SortedSet<String> XPathsToCompare
		{
			get
			{
				return _XPathsToCompare;
			}
			set
			{
				_XPathsToCompare = value;

				// Keeps the display text in step with the set: for example {"/a", "/b"} gives "/a,
				// /b", and null gives an empty string. Writing XPathsToCompareText directly does
				// not change the set.
				XPathsToCompareText = _XPathsToCompare != null ? String.Join(", ", _XPathsToCompare) : String.Empty;

				NotifyPropertyChanged("XPathsToCompare");
			}
		}
		
		private String _XPathsToCompareText;
		public String XPathsToCompareText
		{
			get
			{
				return _XPathsToCompareText;
			}
			set
			{
				_XPathsToCompareText = value;

				NotifyPropertyChanged("XPathsToCompareText");
			}
		}

		/// <summary>
		/// Names offered as matching definitions; the form gives one shared list instance to every
		/// detail it shows.
		/// </summary>
		public List<String> MatchingDefinitionFiles { get; set; }

		private Boolean _IsApprovalsRolloverEnabled = false;
		public Boolean IsApprovalsRolloverEnabled
		{
			get
			{
				return _IsApprovalsRolloverEnabled;
			}
			set
			{
				_IsApprovalsRolloverEnabled = value;

				NotifyPropertyChanged("IsApprovalsRolloverEnabled");
			}
		}

		/// <summary>
		/// Returns a message for one property or an empty string. Only the three name fields are
		/// checked, so any other property name reports no error.
		/// </summary>
		public String this[string columnName]
		{
			get
			{
				String result = String.Empty;

				switch (columnName)
				{
					case ("ComparisonID"):
						if (String.IsNullOrEmpty(ComparisonID))
						{
							result = "This field can't be empty";
						}
						break;

					case ("LeftFileTaskName"):
						if (String.IsNullOrEmpty(LeftFileTaskName))
						{
							result = "This field can't be empty";
						}
						break;

					case ("RightFileTaskName"):
						if (String.IsNullOrEmpty(RightFileTaskName))
						{
							result = "This field can't be empty";
						}
						break;
				}

				return result;
			}
		}

		/// <summary>
		/// The object-level error is always empty, so only the indexer's per-field messages are
		/// reported.
		/// </summary>
		public string Error
		{
			get
			{
				return String.Empty;
			}
		}

		/// <summary>
		/// Values go through the property setters, so order matters. Each side's type is set before
		/// its source so the source rule can override it. MatchingDefinition comes before
		/// IsApprovalsRolloverEnabled, so the passed flag is the final value even when the
		/// definition is empty. A null XPath sequence becomes an empty set.
		/// </summary>
		public ComparisonDetail(
			String comparisonID,
			FileTypeEnum leftFileType,
			FileSourceEnum leftFileSource,
			String leftFileTaskName,
			FileTypeEnum rightFileType,
			FileSourceEnum rightFileSource,
			String rightFileTaskName,
			List<String> matchingDefinitionFiles,
			String matchingDefinition,
			IEnumerable<String> xPathsToCompare,
			Boolean isApprovalsRolloverEnabled)
		{
			ComparisonID = comparisonID;

			LeftFileType = leftFileType;
			LeftFileSource = leftFileSource;
			LeftFileTaskName = leftFileTaskName;

			RightFileType = rightFileType;
			RightFileSource = rightFileSource;
			RightFileTaskName = rightFileTaskName;

			MatchingDefinitionFiles = matchingDefinitionFiles;
			MatchingDefinition = matchingDefinition;
			XPathsToCompare = new SortedSet<String>(xPathsToCompare ?? Enumerable.Empty<String>());
			IsApprovalsRolloverEnabled = isApprovalsRolloverEnabled;
		}

		/// <summary>
		/// Same as the previous constructor, except MatchingDefinitionFiles is not assigned.
		/// </summary>
		public ComparisonDetail(String comparisonID,
			FileTypeEnum leftFileType,
			FileSourceEnum leftFileSource,
			String leftFileTaskName,
			FileTypeEnum rightFileType,
			FileSourceEnum rightFileSource,
			String rightFileTaskName,
			String matchingDefinition,
			IEnumerable<String> xPathsToCompare,
			Boolean isApprovalsRolloverEnabled)
		{
			ComparisonID = comparisonID;

			LeftFileType = leftFileType;
			LeftFileSource = leftFileSource;
			LeftFileTaskName = leftFileTaskName;

			RightFileType = rightFileType;
			RightFileSource = rightFileSource;
			RightFileTaskName = rightFileTaskName;

			MatchingDefinition = matchingDefinition;
			XPathsToCompare = new SortedSet<String>(xPathsToCompare ?? Enumerable.Empty<String>());
			IsApprovalsRolloverEnabled = isApprovalsRolloverEnabled;
		}

		/// <summary>
		/// Maps the older flat description onto the two-sided model. For example, comparisonType
		/// "ItoO" with outgoingType "Processing Extract" gives left Raw/Dataset and right
		/// Extract/ProcessingStep. "FILE_TO_FILE" sets the right source to Dataset, which the
		/// source setter then forces to Raw. The string tests are case-sensitive and run in the
		/// order written, and the result always starts with no XPaths and rollover off.
		/// </summary>
		public ComparisonDetail(String comparisonID, String comparisonType, String incomingFileName,
			String outgoingType, String outgoingFileName, List<String> matchingDefinitionFiles, String matchingDefinition)
			: this(
				comparisonID,
				FileTypeEnum.Raw, 
				comparisonType == "ItoO" ? FileSourceEnum.Dataset : FileSourceEnum.Baseline,
				incomingFileName, 
				outgoingType.EndsWith(" TSR") ? FileTypeEnum.TSR : outgoingType.EndsWith(" Extract") ? FileTypeEnum.Extract : FileTypeEnum.Raw,
				comparisonType == "FILE_TO_FILE" ? FileSourceEnum.Dataset :
					outgoingType.Contains("Preprocessing ") ? FileSourceEnum.SetupStep :
					outgoingType.Contains("Processing ") ? FileSourceEnum.ProcessingStep :
					FileSourceEnum.ReportingStep,
				outgoingFileName, 
				matchingDefinitionFiles, 
				matchingDefinition,
				new HashSet<string>(),
				false)
		{
		}

		/// <summary>
		/// Leaves every field at its initializer: files policy, CRC32, left Raw/Baseline, right
		/// Extract/ReportingStep and an empty XPath set.
		/// </summary>
		public ComparisonDetail()
		{

		}

		/// <summary>
		/// Starting point for a new form row: the defaults plus the shared list of definition
		/// names.
		/// </summary>
		public ComparisonDetail(List<String> matchingDefinitionFiles)
		{
			MatchingDefinitionFiles = matchingDefinitionFiles;
		}

		/// <summary>
		/// Checksum comparison: only the right side is set, and the left side keeps defaults that
		/// this policy neither validates nor serializes.
		/// </summary>
		public ComparisonDetail(string comparisonId, ChecksumCalculationAlgorithmEnum checksumAlgorithm, string targetChecksum,
			FileTypeEnum rightFileType, FileSourceEnum rightFileSource, string rightFileTaskName)
		{
			ComparisonID = comparisonId;
			Policy = ComparisonPolicyEnum.COMPARE_CHECKSUMS;
			ChecksumAlgorithm = checksumAlgorithm;
			TargetChecksum = targetChecksum;
			RightFileType = rightFileType;
			RightFileSource = rightFileSource;
			RightFileTaskName = rightFileTaskName;
		}

		/// <summary>
		/// Checks run in a fixed order and stop at the first failure, so error holds one message. A
		/// policy other than the two handled here passes once ComparisonID is present.
		/// </summary>
		public bool IsValid(out String error)
		{
			error = String.Empty;

			if (String.IsNullOrEmpty(ComparisonID))
			{
				error = "Comparison ID can not be empty";
				return false;
			}
			else if (Policy == ComparisonPolicyEnum.COMPARE_FILES)
			{
				if (String.IsNullOrEmpty(LeftFileTaskName))
				{
					error = "Left File/Task Name can not be empty";
					return false;
				}
				else if (String.IsNullOrEmpty(RightFileTaskName))
				{
					error = "Right File/Task Name can not be empty";
					return false;
				}
			}
			else if (Policy == ComparisonPolicyEnum.COMPARE_CHECKSUMS)
			{
				if (String.IsNullOrEmpty(TargetChecksum))
				{
					error = "Target checksum can not be empty";
					return false;
				}
				else if (String.IsNullOrEmpty(RightFileTaskName))
				{
					error = "Right File/Task Name can not be empty";
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Backward compatibility mode writes the flat layout and ignores Policy, the XPaths and
		/// rollover; otherwise the keys depend on Policy.
		/// </summary>
		public JObject ToJSONObject(Boolean isBackwardCompatibilityMode)
		{
			JObject result = new JObject();

			if (isBackwardCompatibilityMode)
			{
				// Only raw left files have a flat form. For example, left Raw/Baseline with right
				// Raw/Dataset gives FILE_TO_FILE, left Raw/Baseline with any other right side
				// gives Baseline, and left Raw/Dataset gives ItoO.
				String compareType =
					LeftFileType == FileTypeEnum.Raw && LeftFileSource == FileSourceEnum.Baseline && 
						RightFileType == FileTypeEnum.Raw && RightFileSource == FileSourceEnum.Dataset ?
							"FILE_TO_FILE" :
					LeftFileType == FileTypeEnum.Raw && LeftFileSource == FileSourceEnum.Baseline ?
							"Baseline" :
					LeftFileType == FileTypeEnum.Raw && LeftFileSource == FileSourceEnum.Dataset ?
							"ItoO" :
							null;

				String incomingFileNameKey =
					LeftFileType == FileTypeEnum.Raw && LeftFileSource == FileSourceEnum.Baseline ?
						"baselineFileName" :
					LeftFileType == FileTypeEnum.Raw && LeftFileSource == FileSourceEnum.Dataset ?
						"incomingFileName" :
						null;

				// TSR from a setup, processing or reporting step gets its own key, and an Extract
				// must come from the reporting step. A raw file must also come from the reporting
				// step, unless the pair is the FILE_TO_FILE case. For example, right
				// Extract/ProcessingStep yields null and so triggers the exception below.
				String outgoingFileNameKey =
					RightFileType == FileTypeEnum.TSR ?
						RightFileSource == FileSourceEnum.SetupStep ?
							"preprocessingTaskTSR" :
						RightFileSource == FileSourceEnum.ProcessingStep ?
							"processingTaskTSR" :
						RightFileSource == FileSourceEnum.ReportingStep ?
							"reportingTaskTSR" :
							null
					:
					RightFileType == FileTypeEnum.Extract && RightFileSource == FileSourceEnum.ReportingStep ?
						"reportingTask"
					:
					RightFileType == FileTypeEnum.Raw && RightFileSource == FileSourceEnum.ReportingStep ||
							LeftFileType == FileTypeEnum.Raw && LeftFileSource == FileSourceEnum.Baseline &&
							RightFileType == FileTypeEnum.Raw && RightFileSource == FileSourceEnum.Dataset ?
						"reportingFileName"
					:
						null;

				// A combination with no flat form is rejected instead of being written with
				// missing keys.
				if (String.IsNullOrEmpty(compareType) || String.IsNullOrEmpty(incomingFileNameKey) || String.IsNullOrEmpty(outgoingFileNameKey))
				{
					throw new Exception("Selected comparison configurations are not supported by the installed version of the back-end");
				}

				result.Add("comparisonID", ComparisonID);
				result.Add("compareType", compareType);
				result.Add(incomingFileNameKey, LeftFileTaskName);
				result.Add(outgoingFileNameKey, RightFileTaskName);

				if (!String.IsNullOrEmpty(MatchingDefinition))
				{
					result.Add("matchingDefinition", MatchingDefinition);
				}

				if (MismatchesLimitation.HasValue)
				{
					result.Add("mismatchesLimitation", MismatchesLimitation.Value);
				}
			}
			else
			{
				result.Add("comparisonID", ComparisonID);
				// Enum values are written by their member names, so renaming an enum member
				// changes the JSON.
				result.Add("comparisonPolicy", Policy.ToString());

				if (Policy == ComparisonPolicyEnum.COMPARE_FILES)
				{
					result.Add("leftFileType", LeftFileType.ToString());
					result.Add("leftFileSource", LeftFileSource.ToString());
					result.Add("leftFileTaskName", LeftFileTaskName);

					result.Add("rightFileType", RightFileType.ToString());
					result.Add("rightFileSource", RightFileSource.ToString());
					result.Add("rightFileTaskName", RightFileTaskName);

					if (!String.IsNullOrEmpty(MatchingDefinition))
					{
						result.Add("matchingDefinition", MatchingDefinition);
					}

					if (MismatchesLimitation.HasValue)
					{
						result.Add("mismatchesLimitation", MismatchesLimitation.Value);
					}

					// The array is left out when the set is empty; the set's sorted order gives a
					// stable element order.
					if (XPathsToCompare.Count > 0)
					{
						JArray jArray = new JArray();

						foreach (String path in XPathsToCompare)
						{
							jArray.Add(path);
						}

						result.Add("xPathsToCompare", jArray);
					}

					result.Add("rolloverApprovals", IsApprovalsRolloverEnabled);
				}
				else if (Policy == ComparisonPolicyEnum.COMPARE_CHECKSUMS)
				{
					// The left side is not written for checksum comparisons.
					result.Add("checksumCalculationAlgorithm", ChecksumAlgorithm.ToString());
					result.Add("targetChecksum", TargetChecksum.ToString());

					result.Add("rightFileType", RightFileType.ToString());
					result.Add("rightFileSource", RightFileSource.ToString());
					result.Add("rightFileTaskName", RightFileTaskName);
				}
			}

			return result;
		}
	}
}
