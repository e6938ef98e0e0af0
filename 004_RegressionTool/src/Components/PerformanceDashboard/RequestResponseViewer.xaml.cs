/*
 * Shows request text beside optional response text in a WPF control with settable header labels,
 * hiding the response side when none is given.
 */
using System.Windows.Controls;


namespace RegressionTool.Components.PerformanceDashboard
{
   public partial class RequestResponseViewer : UserControl
   {
      //=================================================================================
      public RequestResponseViewer(string request, string response, string leftFieldHeaderText = "Request Payload",
         string rightFieldHeaderText = "Response")
      {
         this.InitializeComponent();

         LeftFieldHeader.Text = leftFieldHeaderText;
         RightFieldHeader.Text = rightFieldHeaderText;

         // Only null hides the response side; an empty string keeps the panel visible but blank.
         if (response == null)
         {
            ResponsePanel.Visibility = System.Windows.Visibility.Collapsed;
            GridSplitter.IsEnabled = false;
            // Auto lets the column shrink to its collapsed content, so the request side takes the
            // freed width.
            ResponseColumn.Width = System.Windows.GridLength.Auto;
         }

         // Null or empty text leaves whatever the field already shows unchanged.
         if (!string.IsNullOrEmpty(request))
         {
            RequestField.Text = request;
         }

         if (!string.IsNullOrEmpty(response))
         {
            ResponseField.Text = response;
         }

         this.MainGrid.DataContext = this;

      }
   }
}
