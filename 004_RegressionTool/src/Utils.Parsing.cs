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
	}
}
