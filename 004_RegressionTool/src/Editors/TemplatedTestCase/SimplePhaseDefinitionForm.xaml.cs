using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RegressionTool.Editors.TemplatedTestCase
{
  public partial class SimplePhaseDefinitionForm
  {
    /// <summary>
    /// The default ExistingPhaseStep in the metadata is one object; each form gives itself its own
    /// empty ExistingPhaseStep when constructed.
    /// </summary>
    public static readonly DependencyProperty ExistingWorkflowDefinitionProperty =
        DependencyProperty.Register(nameof(ExistingWorkflowDefinition),
                                    typeof(ExistingPhaseStep),
                                    typeof(UserControl),
                                    // by default, set it to an empty ExistingPhaseStep (rather than null)
                                    new FrameworkPropertyMetadata(new ExistingPhaseStep())
                                    );

    public ExistingPhaseStep ExistingWorkflowDefinition
    {
      get => (ExistingPhaseStep)GetValue(ExistingWorkflowDefinitionProperty);
      set => SetValue(ExistingWorkflowDefinitionProperty, value);
    }

    public SimplePhaseDefinitionForm()
    {
      SetCurrentValue(ExistingWorkflowDefinitionProperty, new ExistingPhaseStep());
      InitializeComponent();
    }
    private void RefreshWorkflows_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // The property can still be set to null explicitly, in which case no refresh happens.
      ExistingWorkflowDefinition?.RefreshWorkflowsList();
    }
  }
}
