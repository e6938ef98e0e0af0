/*
 * Code-behind for a grid of steps in the TestCasePhase taken from the DataContext; most handlers
 * find the row's PhaseStep from the sender's DataContext and forward it to the phase. Rows are
 * reordered by dragging a row header onto another row, workflow parameters are copied and pasted
 * through the clipboard as JSON, and streaming mode is switched on or off as a step's data source
 * text changes.
 */
using SolmeNex;
using SolmeNex.DataExchange;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RegressionTool.Editors.PerformanceTestCase;
using RegressionTool.Components.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Xml.Serialization;
using TaskDialogInterop;

namespace RegressionTool.Editors.TemplatedTestCase
{
	/// <summary>
	/// Interaction logic for StepDefinitionsTable.xaml
	/// </summary>
	public partial class StepDefinitionsTable : UserControl
	{
		/// <summary>
		/// This is null when the DataContext is not a TestCasePhase, so handlers using ?. then do
		/// nothing.
		/// </summary>
		public TestCasePhase TestCasePhase => DataContext as TestCasePhase;

		public StepDefinitionsTable ()
		{
			InitializeComponent ();
		}

		private void AddStep ( object sender, RoutedEventArgs e )
		{
			TestCasePhase?.AddStep ();
		}

		private void AddStepAfter (object sender, RoutedEventArgs e)
		{
			TestCasePhase?.AddStepAfter ((sender as FrameworkElement).DataContext as PhaseStep);
		}

		private void AddStepBefore (object sender, RoutedEventArgs e)
		{
			TestCasePhase?.AddStepBefore ((sender as FrameworkElement).DataContext as PhaseStep);
		}

		private void DeleteStep (object sender, RoutedEventArgs e)
		{
			TestCasePhase?.DeleteStep ((sender as MenuItem).DataContext as PhaseStep);
		}

		/// <summary>
		/// Mouse-button overload of DeleteStep, for elements clicked directly rather than through a
		/// context menu.
		/// </summary>
		private void DeleteStep ( object sender, MouseButtonEventArgs e )
		{
			TestCasePhase?.DeleteStep ((sender as FrameworkElement).DataContext as PhaseStep);
		}

		/// <summary>
		/// The target step comes from the element dropped on, and the moved step comes from the
		/// drag data started in TestCaseItem_PreviewMouseLeftButtonDown.
		/// </summary>
		private void PhaseStep_Drop (object sender, DragEventArgs e)
		{
			PhaseStep data = null;
			if (sender is FrameworkElement)
			{
				data = (sender as FrameworkElement).DataContext as PhaseStep;
			}
			if (data == null)
			{
				return;
			}

			PhaseStep dropedData = e.Data.GetData (typeof (PhaseStep)) as PhaseStep;
			if (dropedData != null)
			{
				ReorderSteps (data, dropedData);
			}
		}

		/// <summary>
		/// Moving down, with steps [A,B,C,D], dropping A (0) on C (2) inserts at 3 to give
		/// [A,B,C,A,D], then removes index 0, leaving [B,C,A,D]: the step lands after the target.
		/// Moving up, dropping D (3) on B (1) inserts at 1 to give [A,D,B,C,D], then removes index
		/// 4, since the insert shifted the old copy: [A,D,B,C].
		/// </summary>
		private void ReorderSteps (PhaseStep target, PhaseStep droppedData)
		{
			int indexDroppedItem = TestCasePhase.Steps.IndexOf (droppedData);
			int indexTargetItem = TestCasePhase.Steps.IndexOf (target);
			if (indexDroppedItem < indexTargetItem)
			{
				TestCasePhase.Steps.Insert (indexTargetItem + 1, droppedData);
				TestCasePhase.Steps.RemoveAt (indexDroppedItem);
			}
			else
			{
				int removeIndex = indexDroppedItem + 1;
				if (TestCasePhase.Steps.Count + 1 > removeIndex)
				{
					TestCasePhase.Steps.Insert (indexTargetItem, droppedData);
					TestCasePhase.Steps.RemoveAt (removeIndex);
				}
			}

			// The phase is told after the move so it can react to the new order.
			TestCasePhase.StepsCollectionChanged ();
		}

		private void OnDragOver (object sender, DragEventArgs e)
		{
			// Accepting every effect lets rows take the drop that PhaseStep_Drop handles.
			e.Effects = DragDropEffects.All;
			e.Handled = true;
		}

		private void TestCaseItem_PreviewMouseLeftButtonDown (object sender, MouseButtonEventArgs e)
		{
			DataGridRowHeader header = sender as DataGridRowHeader;
			// DoDragDrop blocks until the drag ends, so the row is selected only afterwards.
			DragDrop.DoDragDrop (header, header.DataContext, DragDropEffects.Move);
			(header.TemplatedParent as DataGridRow).IsSelected = true;
		}

		private void BtnRefreshWorkflowsList_MouseLeftButtonDown ( object sender, MouseButtonEventArgs e )
		{
			Image img = sender as Image;
			if (img is null)
			{
				return;
			}

			// Clicks on a disabled image are ignored.
			if (img.IsEnabled)
			{
				TestCasePhase?.RefreshWorkflowsAndStreams ();
			}
		}

		private void CopyParameters_Click ( object sender, RoutedEventArgs e )
		{
			MenuItem menu = sender as MenuItem;
			if (menu is null)
			{
				return;
			}

			PhaseStep dataContext = menu.DataContext as PhaseStep;
			if (dataContext?.WorkflowParameters != null)
			{
				// The format is a JSON array of name/value objects, e.g.
				// [{"name":"p","value":"1"}], which PasteParameters_Click reads back.
				JArray array = new JArray (dataContext.WorkflowParameters.Select (x => new JObject { { "name", x.Key }, { "value", x.Value } }));
				Clipboard.SetText (array.ToString ());
			}
		}

		private void PasteParameters_Click ( object sender, RoutedEventArgs e )
		{
			MenuItem menu = sender as MenuItem;
			if (menu is null)
			{
				return;
			}

			PhaseStep dataContext = menu.DataContext as PhaseStep;
			// Extract steps never take pasted parameters.
			if (dataContext.ActionType == GenerateActionType.Extract)
			{
				return;
			}

			string displayParameters = string.Empty;

			Exception threadEx = null;
			// Clipboard access needs an STA thread, so the text is read on a new STA thread that
			// is joined at once.
			Thread staThread = new Thread (() =>
			{
				try
				{
					displayParameters = Clipboard.GetText ();
				}
				catch (Exception ex)
				{
					threadEx = ex;
				}
			});
			staThread.SetApartmentState (ApartmentState.STA);
			staThread.Start ();
			staThread.Join ();

			// Any parse error, such as clipboard text that is not a JSON array, is swallowed and
			// leaves the parameters unchanged.
			try
			{
				// Deserialize the JSON objects into a Dictionary of key/value pairs
				JArray parsedArray = JArray.Parse (displayParameters);
				Dictionary<string, string> newWorkFlowParams = new Dictionary<string, string>();
				// Entries with a missing or empty name or value are skipped, and a repeated name
				// keeps its last value.
				foreach (JToken word in parsedArray)
				{
					var paramValue = (string)word["value"];
					var paramKey = (string)word["name"];
					if (!string.IsNullOrEmpty (paramValue) && !string.IsNullOrEmpty (paramKey))
						newWorkFlowParams[paramKey] = paramValue;
				}

				// The whole dictionary is replaced, not merged, so parameters missing from the
				// clipboard are dropped.
				dataContext.WorkflowParameters = newWorkFlowParams;
			}
			catch (Exception)
			{
			}
		}

		private void AutoCompleteTextBox_SearchedTextChanged (object sender, TextChangedEventArgs e)
		{
			PhaseStep dataContext = null;
			if (sender is FrameworkElement)
			{
				dataContext = (sender as FrameworkElement).DataContext as PhaseStep;
			}

			if (dataContext is null)
			{
				return;
			}

			// Streaming is allowed only for MessageStream steps whose DataSource names one of the
			// AvailableSteps; in every other case it is disabled and switched off.
			if (dataContext.ActionType == GenerateActionType.MessageStream
				&& !string.IsNullOrEmpty (dataContext.DataSource)
				&& dataContext.AvailableSteps.Contains (dataContext.DataSource))
			{
				dataContext.IsStreamingMode_Enabled = true;
			}
			else
			{
				dataContext.IsStreamingMode_Enabled = false;
				dataContext.StreamingMode = false;
			}
		}
	}
}
