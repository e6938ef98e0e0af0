/*
 * Lists item options; members count up from zero except where one is pinned.
 */
namespace SolmeNex.Interfaces
{
	public enum BRILELINItemOptions
	{
		DEFAULT,
		TASK_LOADER,
		TASK_EXTRACTOR,
		/// <summary>
		/// Pinned to 4, so no member is 3, and the later members run 5 to 17.
		/// </summary>
		TASK_LOADER_XSLT = 4,
		TASK_EXTRACTOR_XSLT,
		TASK_ADAPTER,
		TASK_TRANSFORM,
		SUBPROCESS_PRF,
		TASK_TRANSLATOR_XSLT,
		TASK_EXTRACT,
		TASK_GENERICEXTRACT_TRANSFORM,
		I2I,
		TASK_GENERICEXTRACT_ENRICHMENT,
		TASK_REQUEST,
		TASK_STREAMING,
		TASK_GENERICEXTRACT_STREAMING,
        EBS_TASK,
	}
}
