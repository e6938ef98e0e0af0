/*
 * Declares what a solution manager offers to shapes, worksheets and windows. This covers syncing
 * router cases, opening the editors and wizards a shape needs, converting paths, and moving
 * worksheets to and from a library. It also covers listing cached or extension files. Shapes
 * mostly arrive as plain object, so the interface fixes no shape type and each implementation
 * decides what it accepts.
 */
using SolmeNex.DataExchange;
using static SolmeNex.DataExchange.FileManager;
using SolmeNex.Serialization;
using SolmeNex.Windows.WorkflowsPropertiesUniform.CustomActivityGrid;
using System.Collections.Generic;
using System.Windows;

namespace SolmeNex.Interfaces
{
	public interface ISolutionManager
	{
	    Dictionary<string, string> GetParentTaskSettings(IWorkSheet ws);
		void SynchroRouters(object shape_router);
		object AddCaseToRouter(string source);
		/// <summary>
		/// Takes a UID as well as the source, unlike AddCaseToRouter, which returns an object.
		/// </summary>
		void RemoveCaseFromRouter(string source, string UID);
		void OnShapeDblClick(object sender, System.EventArgs e);
	    WorkSheetSettings GetWorkSheetTypeSettings(WorkSheetType wsType);

        Window GetCurrentWindow();
		ISolutionDef CurrentSolutionDef { get; }
		ArtifactManager MapDefinitions { get; set; }
		List<string> GetExistingTaskStreams();
		Dictionary<string, CustomSerializationInfo> DataQueryCache { get; }
		Dictionary<string, CustomSerializationInfo> XSLTDataQueryCache { get; }
		string Path2Absolute(string p);
		string Path2Relative(string p);
		void ShowCodeEditorWin(object shape, string caption, List<string> ws_vars);
		void ShowTaskFormatsWizard(object shape, string title, bool disableSourcePick = false);
		void ShowSingleFormatWizard(object shape, string title);
		void ShowNewExtensionWizard(object shape, Dictionary<string, string> extParam = null);
		void ShowTranslatorWizard(object sh, string title, string settings, bool isChangeFormatDisabled = false);
		void ShowConnectorWizard(object sh);
		void ShowExchangeProperties(object sh);
		void ShowExportWizard(object sh);
		void ShowWSProperties(object sh);
		void ShowRTRPreview(object sh);
        void ShowCustomizeTaskWindow(object sh);
        void ShowBrowseFileDialog(object sh);

		void AddOverlayForXSLT(object sh, string nameOvrl);
		void ShowLookupParametersForm(object sh);
		void AddWSToLib(object sh);
        void RenameObject(object sh, string newTitle, bool contentOnly = false);
		/// <summary>
		/// Yields two ActivityGridItemWrkf results from one call: the workflow tree as the return
		/// value and the artifacts through the out parameter.
		/// </summary>
		ActivityGridItemWrkf BuildWrkfTree(out ActivityGridItemWrkf artifacts);
		Dictionary<string, object> AddWSFromLib(object lib);
		List<List<string>> GetInterfaceOfInclude(string includeSource);


        string tryFindWorkSheetPathByName(string sourceLink, WorkSheetType wType, bool returnNull = false);
		void UpdateWsPropertiesByShape(IShape shape);
		bool InstanceClearSolutionStoryData();
		string GetOverlayName(string fileName, out string wrfName);
		/// <summary>
		/// The three file listings default silentMode to false; the extension listing also hands
		/// back string-keyed warnings through its out parameter.
		/// </summary>
		List<FileInfo> InstanceGetCachedContent(bool silentMode = false);
		List<FileInfo> InstanceGetCachedAdditions(bool silentMode = false);
		List<FileInfo> InstanceGetExtensionFiles(out Dictionary<string, string> _warnings, bool silentMode = false);
	}
}
