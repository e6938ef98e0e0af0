/*
 * Hosts the "Run with Overrides" UI around a RunWithOverrides_VM. The view closes its window when
 * the view model raises Close. The static Show builds an editable profile from an editor's launch
 * parameters and wires the run callback. It then opens the dialog at half the owner's width and
 * height. Failures in Show are reported through DialogService rather than thrown: a
 * WarningException is shown as a warning, and any other exception as an error.
 */
using System.Windows.Controls;
using RegressionTool.Components.Helpers;
using System;
using System.ComponentModel;

namespace RegressionTool.Components.Forms.ParametersOverrideForms
{
    /// <summary>
    /// Interaction logic for RunWithOverridesDialog.xaml
    /// </summary>
    public partial class RunWithOverridesDialog : UserControl
    {
        public RunWithOverrides_VM ViewModel { get; }

        /// <summary>
        /// Uses the view model constructor that takes only a profile, which sets the dialog to
        /// read-only.
        /// </summary>
        public RunWithOverridesDialog(RunProfile profile) : this(new RunWithOverrides_VM(profile))
        {
        }

        public RunWithOverridesDialog(RunWithOverrides_VM viewModel)
        {
            this.ViewModel = viewModel;
            this.ViewModel.Close += () => System.Windows.Window.GetWindow(this)?.Close();
            this.DataContext = this.ViewModel;
            InitializeComponent();
        }

        internal static void Show(IRunnableWithOverrides editor, Action<string> runClick)
        {
            try
            {
                if (editor != null)
                {
                    // The null editor branch below throws on purpose, so that case goes to the
                    // generic exception report.
                    var parameters = editor.GetLaunchParameters();
                    RunProfile profile = new RunProfile(parameters);
                    profile.ChangeEmptyValuesToDefault();
                    var viewModel = new RunWithOverrides_VM(editor, profile);
                    // The callback receives the saved profile path when the user runs, whether as
                    // a named or an adhoc run.
                    viewModel.Run = runClick;
                    var view = new RunWithOverridesDialog(viewModel);
                    WindowOptions options = new WindowOptions()
                    {
                        Title = "Run with Overrides Dialog",
                        SizeType = WindowOptions.SizeTypeEnum.OwnerRelative,
                        Width = 0.5,
                        Height = 0.5
                    };

                    DialogService.ShowDialog(view, options);
                }
                else {
                    throw new Exception("Current editor is not support run with overrides functionality.");
                }
            }
            catch (WarningException wex)
            {
                DialogService.ReportWarning("Failed to open 'Run with Overrides' dialog", wex);
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to open 'Run with Overrides' dialog", ex);
            }
        }
    }
}
