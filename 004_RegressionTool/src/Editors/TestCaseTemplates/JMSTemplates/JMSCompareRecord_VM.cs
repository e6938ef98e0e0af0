/*
 * Wraps a JMSCompareRecord for data binding: each property reads and writes the model directly,
 * and the model's change notifications are raised again under the same names, so bound controls
 * refresh whichever side changed the value. AvailableMatchings is read live from the global
 * toolbar details and is announced again when those details report a change. SelectBaseline lets
 * the user pick a local file and replaces the model's BaselineFile with it.
 */
using Newtonsoft.Json.Linq;
using RegressionTool.Commands;
using RegressionTool.Components.Controls.Forms;
using RegressionTool.Components.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace RegressionTool.Editors.TestCaseTemplates.JMSTemplates
{
    public class JMSCompareRecord_VM : NotifyPropertyChangedHelper
    {
        private RelayCommand _SelectBaselineCmd;

        /// <summary>
        /// Created on first access and then cached, so every binding receives the same command
        /// instance.
        /// </summary>
        public RelayCommand SelectBaselineCmd => _SelectBaselineCmd ??
                    (_SelectBaselineCmd = new RelayCommand(obj =>
                    {
                        SelectBaseline();
                    }));
        public IEnumerable<MatchingItem> AvailableMatchings => GlobalConfigs.toolbarInfo.Details.AvailableMatchingDefinitions;

        public JMSCompareRecord Model { get; }

        public JMSCompareType CompareType
        {
            get
            {
                return Model.CompareType;
            }
            set
            {
                Model.CompareType = value;
            }
        }
        public string ExpectedStatus
        {
            get
            {
                return Model.ExpectedStatus;
            }
            set
            {
                Model.ExpectedStatus = value;
            }
        }
        public DataFile BaselineFile
        {
            get
            {
                return Model.BaselineFile;
            }
            set
            {
                Model.BaselineFile = value;
            }
        }
        public string MatchingDefinition
        {
            get
            {
                return Model.MatchingDefinition;
            }
            set
            {
                Model.MatchingDefinition = value;
            }
        }

        public JMSCompareRecord_VM() : this(new JMSCompareRecord())
        {
        }
        public JMSCompareRecord_VM(JMSCompareRecord model)
        {
            this.Model = model;
            // Names are forwarded unchanged, which works because each wrapper property has the
            // same name as its model property.
            this.Model.PropertyChanged += (s, e) =>
            {
                NotifyPropertyChanged(e.PropertyName);
            };
            // Fires when the global matching list changes, so controls bound to AvailableMatchings
            // read it again.
            GlobalConfigs.toolbarInfo.Details.AvailableMatchingDefinitions_Changed += () =>
            {
                NotifyPropertyChanged(nameof(AvailableMatchings));
            };
        }

        public void SelectBaseline()
        {
            #region Configuring Forms Dialog

            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = "Choose File",
                CheckFileExists = true,
                CheckPathExists = true,
                Filter = "All|*.*",
                Multiselect = false,
                SupportMultiDottedExtensions = true
            };

            #endregion

            try
            {

                #region Showing the dialog

                DialogResult dResult = dialog.ShowDialog();

                #endregion

                if (dResult == DialogResult.OK)
                {
                    // The existence check is repeated after the dialog's own CheckFileExists; a
                    // missing file lands in the catch below.
                    if (File.Exists(dialog.FileName))
                    {
                        // Assigning through the property makes the model raise BaselineFile, which
                        // the handler in the constructor passes on to the view.
                        BaselineFile = new DataFile(Utils.GetFileInfoForLocalFile(dialog.FileName));
                    }
                    else
                    {
                        throw new Exception($"Selected file '{dialog.FileName}' is not exist");
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the missing-file case above, is rethrown wrapped with
                // the original as its inner exception, so the caller has to handle it, unlike
                // ComparisonRecord_VM, which reports its own errors.
                throw new Exception($"Failed to read local file. Reason: {Environment.NewLine}{ex.Message}", ex);
            }

        }

    }
}
