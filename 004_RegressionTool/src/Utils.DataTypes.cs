using System;

namespace RegressionTool
{
	public static partial class Utils
	{
		/// <summary>Thrown by the record parsers when a read finds the end of the file.</summary>
		public class EOFException : Exception
		{
			public EOFException() : base() { }
		}

		public class Data
		{
			public DataType dataType;
			public string formatDetails;
			public Data(DataType dataType, string formatDetails)
			{
				this.dataType = dataType;
				this.formatDetails = formatDetails;
			}
		}

		public class DifferenceDescription
		{
			public string originalElement;
			public string reportingElement;
			public string comment;
			public DifferenceType differenceType;
			public ClassificationType classificationType;
		}

		public enum ClassificationType
		{
			NONE,
			RESOLVED,
			IGNORE,
			KNOWN_ISSUE,
			TRIAGE,
			NOT_REVIEWED,
			CRITICAL_ISSUE
		}

		public enum DataType
		{
			CHARACTER,
			NUMERIC,
			DATE
		}

		public enum DifferenceType
		{
			MISSING,
			EXTRA,
			DIFF
		}
	}
}
