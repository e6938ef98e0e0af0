/*
 * Static wrapper over the native starparser.dll that looks up function descriptions and compiles
 * or runs expressions, turning native ANSI results into managed strings. The compile and execute
 * calls follow the same order: call native code, copy the result and error text, then hand both
 * buffers back to CSTARFree.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SolmeNex.ExecuteAndValidateExpression.Interop
{
	//--------------------------------------------------
	//STARParser
	//--------------------------------------------------
	public sealed class STARParser
	{
		#region DllImport
		//DllImport STARParser.dll

		[DllImport("starparser.dll", EntryPoint="CSTARFree",
					CharSet=CharSet.Ansi, SetLastError=true,
					CallingConvention=CallingConvention.Cdecl)]
		static extern void CSTARFree( System.IntPtr buffer );


		/// <summary>
		/// Takes the function name as an ANSI buffer built from a StringBuilder and returns a
		/// pointer to ANSI text, or a null pointer.
		/// </summary>
		[DllImport("starparser.dll", EntryPoint="CSTARGetFuncDescriptionByName",
				   CharSet=CharSet.Ansi, SetLastError=true,
                   CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr CSTARGetFuncDescriptionByName( StringBuilder expression );

        /// <summary>
        /// Writes native buffers for the result and error text into tags and error; the wrapper
        /// releases both through CSTARFree after copying them.
        /// </summary>
        [DllImport( "starparser.dll", EntryPoint="CSTARCompileExpression",
             CharSet=CharSet.Ansi, SetLastError=true,
                    CallingConvention=CallingConvention.Cdecl)]
		static extern int CSTARCompileExpression( StringBuilder expression, [In, Out] ref System.IntPtr tags, [In, Out] ref System.IntPtr error );

        [DllImport( "starparser.dll", EntryPoint="CSTARExecuteExpression",
	   				CharSet=CharSet.Ansi, SetLastError=true,
                    CallingConvention=CallingConvention.Cdecl)]
		static extern int CSTARExecuteExpression( StringBuilder expression, StringBuilder parameters, [In, Out] ref System.IntPtr result, [In, Out] ref System.IntPtr error );

		#endregion

		#region Constructors
		/// <summary>
		/// All members are static, and the private constructor keeps the class from being
		/// instantiated.
		/// </summary>
		private STARParser() {}

		#endregion

		#region API methods

		/// <summary>
		/// Returns "" rather than null when the native call gives back a null pointer.
		/// </summary>
		public static string API_CSTARGetFuncDescriptionByName( string fname )
		{
			string desc = "";
			System.IntPtr ip = STARParser.CSTARGetFuncDescriptionByName( new StringBuilder( fname ) );

			if( ip != System.IntPtr.Zero )
				desc = Marshal.PtrToStringAnsi( ip );

			return desc;
		}

		/// <summary>
		/// Passes the native return code through unchanged. result and errors receive copies of the
		/// native output, and either is null when the native side leaves its pointer at zero,
		/// because PtrToStringAnsi returns null for a zero pointer.
		/// </summary>
		public static int API_CSTARCompileExpression( string expression, ref string result, ref string errors )
		{
			int rc;

			StringBuilder expressionSB = new StringBuilder( expression );
			System.IntPtr rptrResult = new System.IntPtr();
			System.IntPtr rptrErrors = new System.IntPtr();


			rc = STARParser.CSTARCompileExpression( expressionSB, ref rptrResult, ref rptrErrors );

			// Both strings must be copied before the CSTARFree calls below, because the native
			// memory is not valid once it is released.
			result = Marshal.PtrToStringAnsi( rptrResult );
			errors = Marshal.PtrToStringAnsi( rptrErrors );

			STARParser.CSTARFree( rptrResult );
			STARParser.CSTARFree( rptrErrors );

			rptrResult = System.IntPtr.Zero;
			rptrErrors = System.IntPtr.Zero;

			return rc;
		}


		/// <summary>
		/// Follows the same sequence as API_CSTARCompileExpression, with context passed as a second
		/// ANSI input buffer.
		/// </summary>
		public static int API_CSTARExecuteExpression( string expression, string context, ref string result, ref string errors )
		{
			int rc;

			StringBuilder expressionSB = new StringBuilder( expression );
			StringBuilder contextSB = new StringBuilder( context );
			System.IntPtr rptrResult = new System.IntPtr();
			System.IntPtr rptrErrors = new System.IntPtr();


			rc = STARParser.CSTARExecuteExpression( expressionSB, contextSB, ref rptrResult, ref rptrErrors );

			result = Marshal.PtrToStringAnsi( rptrResult );
			errors = Marshal.PtrToStringAnsi( rptrErrors );

			STARParser.CSTARFree( rptrResult );
			STARParser.CSTARFree( rptrErrors );

			rptrResult = System.IntPtr.Zero;
			rptrErrors = System.IntPtr.Zero;

			return rc;
		}

		#endregion

	}
}
