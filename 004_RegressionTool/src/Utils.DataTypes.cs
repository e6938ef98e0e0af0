/*
 * Declares the plain data types nested in Utils: an end-of-file exception, holders for a column's
 * data type with its format and for one described difference, a delegate over XML nodes, and enums
 * for review classification, row matching, region actions, JMeter requests and assertions, object
 * formats and test plan types.
 */
using System;
using System.Xml;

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

		/// <summary>
		/// With no constructor, the strings start null and the enum fields start at their first
		/// members (MISSING and NONE) until a caller sets them.
		/// </summary>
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

		public delegate void NodeOperation(XmlNode node);

		public enum RowState
		{
			MATCHED,
			UNMATCHED,
			MATCHED_WITHIN_TOLERANCE,
			LEFT_ONLY,
			RIGHT_ONLY,
			DUPLICATE,
			NON_UNIQUE_JOIN
		}

		public enum ActionType
		{
			DELETEFILES,
			GETFILES,
			LISTFILES,
			GETFOLDERSLISTING,
			EXECUTEDBREQUEST,
			RUNCMDMGRCOMMAND,
			LISTRUNS,
			FILE_OPERATIONS,
			MISMATCHES_PROFILES_OPERATIONS,
			COPY_FOLDER,
			FS_BATCH_FILE_OPERATION
		}

		public enum JMeterRequestType
		{
			SYNC_EXTRACT_HTTP_SAMPLER,
			SYNC_EXTRACT_WELRILOR_API_CLIENT,
			ASYNC_EXTRACT_WELRILOR_API_CLIENT,
			IMPORT_SERVICE
		}

		public enum JMeterAssertionType
		{
			NONE,
			EJM_STATUS_SOAP,
			EJM_STATUS_REST_XML,
			EJM_STATUS_REST_JSON
		}

		public enum ObjectType
		{
			XML,
			XMLDBAPI,
			TAGVALUE,
			DELIMITED,
			JSON,
			File
		}

		/// <summary>
		/// RunResults.Show parses the progress root's testPlanType into this enum
		/// case-insensitively, falling back to SIMPLE. The JMS and performance members get their
		/// own grid writers; ADVANCED and ADHOC get the test-case tree writer.
		/// </summary>
		public enum TestPlanTypeEnum
		{
			SIMPLE,
			ADVANCED,
			PERFORMANCE_EXTRACT,
			PERFORMANCE,
			ADHOC,
			JMS_OUTBOUND,
			JMS_INBOUND
		}
	}
}
