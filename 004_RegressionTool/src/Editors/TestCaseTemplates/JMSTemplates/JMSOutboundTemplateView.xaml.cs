/*
 * Builds the JMS outbound tab. It stores the template for the members inherited from
 * TemplateEditorView, loads the XAML, binds a view model over the same template and fills the
 * named controls.
 */
using System;
using System.Linq;

namespace RegressionTool.Editors.TestCaseTemplates.JMSTemplates
{
    /// <summary>The tab of a JMS outbound test case, bound to the template's view model.</summary>
    public partial class JMSOutboundTemplateView : TemplateEditorView
    {
        public JMSOutboundTemplateView() : this(new JMSOutboundTemplate()) { }

        public JMSOutboundTemplateView(JMSOutboundTemplate template)
        {
            // Set first, because every member inherited from TemplateEditorView reads Template.
            Template = template;
            InitializeComponent();
            var viewModel = new JMSOutboundTemplate_VM(template);
            DataContext = viewModel;
            // ServiceTypeBox and AcquireTable exist only after InitializeComponent has run.
            ServiceTypeBox.ItemsSource = Enum.GetValues(typeof(JMSServiceType)).Cast<JMSServiceType>();
            AcquireTable.Records = viewModel.ConfigRecords;
        }
    }
}
