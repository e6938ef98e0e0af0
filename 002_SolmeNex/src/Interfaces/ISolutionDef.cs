/*
 * Holds a solution's settings, all read-write strings or flags except SolName, which is read-only
 * here.
 */
namespace SolmeNex.Interfaces
{
	public interface ISolutionDef
	{
		string RuleFolder { get; set; }
		string MainWorkflowName { get; set; }
		string SolName { get; }
		bool UsingWRFWorkflowGeneration { get; set; }
		string UserDescription { get; set; }
		string CreatedByUser { get; set; }
		string CreatedDateTime { get; set; }
		string Extension { get; set; }

	    string PythonPackage { get; set; }
        string PythonModule { get; set; }
        /// <summary>
        /// Any class already satisfies this through object.ToString.
        /// </summary>
        string ToString();
	}
}
