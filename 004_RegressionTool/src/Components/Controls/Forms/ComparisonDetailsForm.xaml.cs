/*
 * Hosts an editable list of comparison details in a WPF user control. The constructor downloads a
 * folder listing once and keeps the .json names without their extension. It gives that one list,
 * headed by an empty entry, to every incoming and newly added detail. The add and remove handlers
 * change the bound observable collection. Apply raises SaveForm before closing the window, so
 * handlers can still read GetComparisonDetails.
 */
using SolmeNex.DataExchange;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RegressionTool.Components.Controls.Forms
{
	/// <summary>
	/// Interaction logic for ComparisonDetailsForm.xaml
	/// </summary>
	public partial class ComparisonDetailsForm : UserControl
	{
		public event EventHandler SaveForm;

		private ObservableCollection<ComparisonDetail> comparisonDetails = new ObservableCollection<ComparisonDetail>();

		/// <summary>
		/// Starts with an empty string, so a blank choice always comes before the downloaded names.
		/// </summary>
		private List<string> matchingDefinitionFiles = new List<string>() { String.Empty };

		public ComparisonDetailsForm(List<ComparisonDetail> sourceComparisonDetails)
		{
			InitializeComponent();

			String[] matchingDefinitionFilesMetadata = DownloadFolderListing("EXPR#GetDirRoot() + 'dynamic/msgcenter/auto_tester/'", "matchingdefs", false);

			foreach (String matchingDefinitionFileMetadata in matchingDefinitionFilesMetadata)
			{
				if (!matchingDefinitionFileMetadata.EndsWith(".json"))
					continue;

				// Cuts at the first ".json", so "orders.json" becomes "orders"; entries with other
				// endings were skipped above.
				matchingDefinitionFiles.Add(matchingDefinitionFileMetadata.Substring(0, matchingDefinitionFileMetadata.IndexOf(".json")));
			}

			if (sourceComparisonDetails != null)
			{
				foreach (ComparisonDetail sourceComparisonDetail in sourceComparisonDetails)
				{
					sourceComparisonDetail.MatchingDefinitionFiles = matchingDefinitionFiles;
					comparisonDetails.Add(sourceComparisonDetail);
				}
			}

			ComparisonDetailsList.ItemsSource = comparisonDetails;
		}

		private String[] DownloadFolderListing(String remoteFolderPath, String remoteFolderName, Boolean suppressErrors)
		{
			FileManager fileManager = new FileManager();

			String remoteFolderListing = fileManager.GetListFiles(remoteFolderName, suppressErrors, remoteFolderPath);

			// An empty or null listing gives an empty array rather than one empty entry; otherwise
			// each newline-separated line becomes one element.
			if (String.IsNullOrEmpty(remoteFolderListing))
				return new String[] { };

			return remoteFolderListing.Split('\n');
		}

		public List<ComparisonDetail> GetComparisonDetails()
		{
			// Returns a new list that holds the same detail objects the rows edit.
			return comparisonDetails.ToList();
		}

		private void AddComparisonDetail(object sender, RoutedEventArgs e)
		{
			comparisonDetails.Add(new ComparisonDetail(matchingDefinitionFiles));
		}

		private void RemoveComparisonDetail(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// The clicked image's DataContext is that row's detail; anything else is ignored.
			Object item = ((Image)sender).DataContext;

			ComparisonDetail comparisonDetailToRemove = item as ComparisonDetail;

			if (comparisonDetailToRemove != null && comparisonDetails != null)
			{
				comparisonDetails.Remove(comparisonDetailToRemove);
			}
		}

		private void Apply_Button_Click(object sender, RoutedEventArgs e)
		{
			SaveForm(sender, e);

			Window.GetWindow(this).Close();
		}

		private void Close_Button_Click(object sender, RoutedEventArgs e)
		{
			Window.GetWindow(this).Close();
		}

		private void EditXPathsToCompare_Click(Object sender, RoutedEventArgs e)
		{
			Button button = sender as Button;

			// The callback replaces the button's Tag with a new sorted set, so duplicate
			// selections collapse and the order is sorted.
			AvailableValuesForm.ShowDialog(
				"XPaths to Compare",
				button.Tag as IEnumerable<String>,
				selectedXPaths => button.Tag = new SortedSet<String>(selectedXPaths)
			);
		}
	}
}
