/*
 * Code-behind for a dialog that edits workflow activity settings in two grids and writes them
 * back. Setting ArtifactsRootItem rebuilds the artifact tree from the root's children, and setting
 * DefaultWorkflowParams pushes values into the parameters grid. Saving walks the workflow items of
 * both the activity grid and the artifact tree recursively, flushing each one's temporary edits
 * into its properties. It can also gather alert parameters into one text file sent through
 * FileManager, stores the default parameters on the shared profile, and then closes the hosting
 * window. Reset restores default TSR and ACK names, performs the same write and refreshes the grid
 * without closing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;


namespace SolmeNex.Windows.WorkflowsPropertiesUniform.CustomActivityGrid
{  
    public partial class WrapperActivityGrid : UserControl
    {
        /// <summary>
        /// Each assignment, including null, replaces the artifact tree's ItemsSource, so the tree
        /// reflects the last root assigned.
        /// </summary>
        public ActivityGridItemWrkf ArtifactsRootItem
        {
            get { return _artifactsRootItem; }
            set { _artifactsRootItem = value; FillTreeByRoot(value); }
        }
        private ActivityGridItemWrkf _artifactsRootItem;

        public Dictionary<string, string> DefaultWorkflowParams
        {
            get { return _defaultWorkflowParams; }
            set { _defaultWorkflowParams = value; setDefaultWrkflParams(value); }
        }
        private Dictionary<string, string> _defaultWorkflowParams;

        private StringBuilder alertsSB;

        /// <summary>
        /// DataContext is the control itself, so bindings in its markup resolve against its own
        /// properties. Without a solution in the profile the second tab is preselected, and
        /// read-only mode disables the edit buttons at construction.
        /// </summary>
        public WrapperActivityGrid()
        {

            InitializeComponent();

            DataContext = this;

            var profile = SolmeNex.Profile.ProfileDataModel.Instance;
            if (!profile.withSolution)
                tc_maintabcontrol.SelectedIndex = 1;

            if (SolmeNex.Core.ZenraRel.isReadOnlyModeEnabled)
            {
                UpdateControlForReadOnlyMode();
            }   
        }

        /// <summary>
        /// Rechecks the flag, so it is harmless to call at any time. It only disables the buttons
        /// and never re-enables them.
        /// </summary>
        public void UpdateControlForReadOnlyMode()
        {
            if (SolmeNex.Core.ZenraRel.isReadOnlyModeEnabled)
            {
                // disable buttons
                btnReset.IsEnabled = false;
                btnSave.IsEnabled = false;
           }
        }

        public ActivityGrid ActivityGrid
        {
            get { return this.activityGrid; }
        }


        /// <summary>
        /// A null root yields an empty collection, which clears the tree instead of keeping the
        /// previous items. Each child becomes one ActivityItemModel, in order.
        /// </summary>
        private void FillTreeByRoot(ActivityGridItemWrkf _root)
        {
            ObservableCollection<ActivityItemModel> items = new ObservableCollection<ActivityItemModel>();
            if (_root != null)
            {
                List<ActivityGridItem> gridItems = _root.ChildItems;
                gridItems.Select((ActivityGridItem _type) => new ActivityItemModel(_type)).ToList().ForEach(items.Add);
            }
            ArtifactGrid.ItemsSource = items;

        }


        private void setDefaultWrkflParams(Dictionary<string, string> wrkflParams)
        {
            parametersGrid.setParams(wrkflParams);
        }

       
        /// <summary>
        /// alertsSB is recreated on every call, so alert lines never carry over from an earlier
        /// save. At this top level, children that are not ActivityGridItemWrkf are skipped.
        /// </summary>
        public void WriteChangesFromTreeToShapeProperties()
        {
            alertsSB = new StringBuilder();

            if (activityGrid.RootItem != null)
            {
                foreach (ActivityGridItem it in activityGrid.RootItem.ChildItems)
                {
                    if (it is ActivityGridItemWrkf)
                    {
                        dumpTempStoreToWsProperties_recursive(it as ActivityGridItemWrkf);                        
                    }
                }
            }

            if (ArtifactsRootItem != null)
            {
                foreach (ActivityGridItem it in ArtifactsRootItem.ChildItems)
                {
                    if (it is ActivityGridItemWrkf)
                    {
                        dumpTempStoreToWsProperties_recursive(it as ActivityGridItemWrkf);
                    }
                }
            }

            // The alert file is written only when all three hold: the feature is enabled, at least
            // one item added text, and the activity grid has a root. That root's WSName names the
            // file, with an .alrt extension. Any failure in FileManager is swallowed, so the rest
            // of the save still runs.
            if (SolmeNex.Core.IWSConfig.ServiceNowAlertsEnabled)
            {
                string s = alertsSB.ToString();
                if (!String.IsNullOrEmpty(s))
                {
                    SolmeNex.DataExchange.FileManager fm = new SolmeNex.DataExchange.FileManager();
                    try
                    {
                        if (activityGrid.RootItem != null)
                        {
                            SolmeNex.DataExchange.FileManager.FileInfo fi = new SolmeNex.DataExchange.FileManager.FileInfo
                            {
                                FileData = s,
                                FileName = "/welrilor-2-0_cm_profiles/" + activityGrid.RootItem.WSName + ".alrt"
                            };

                            List<SolmeNex.DataExchange.FileManager.FileInfo> rees = fm.SaveByList(new List<SolmeNex.DataExchange.FileManager.FileInfo> { fi });
                        }
                    }
                    catch { }
                }
            }
        

            //get default workflow params
            Dictionary<string, string> dd = parametersGrid.getParams(false);
            // The dictionary read from the grid replaces workflowDefaultParams on the shared
            // profile instance wholesale. This happens even when neither tree has items.
            SolmeNex.Profile.ProfileDataModel.Instance.workflowDefaultParams = dd;
        }

        /// <summary>
        /// Flushes an item before its children, depth first, so alert lines come out in
        /// parent-then-child order. Every child is cast directly to ActivityGridItemWrkf, so below
        /// the top level all children are expected to be that type.
        /// </summary>
        private void dumpTempStoreToWsProperties_recursive(ActivityGridItemWrkf item)
        {
            item.dumpTempStoresToProperties();

            if (SolmeNex.Core.IWSConfig.ServiceNowAlertsEnabled)
            {
                dumpProfileProperties(item);
            }

            if (item.ChildItems != null)
            {
                foreach (ActivityGridItem it in item.ChildItems)
                {
                    ActivityGridItemWrkf it2 = ((ActivityGridItemWrkf)it);
                    if (it2 != null)
                        dumpTempStoreToWsProperties_recursive(it2);
                    
                }
            }
        }


        /// <summary>
        /// Only items whose ShapeWsProperties hold the alert parameters key add anything. For
        /// example, WSName W1, Name P, SourceName T and stored text X append the line
        /// workflow|W1|processname|P|taskid|T|X, followed by a line break.
        /// </summary>
        private void dumpProfileProperties(ActivityGridItemWrkf item)
        {
            if (item.ShapeWsProperties != null && item.ShapeWsProperties.ContainsKey(SolmeNex.Interfaces.WorkflowPropsEnum.SERVICENOW_ALERTS_PARS))
            {
                string s = item.ShapeWsProperties[SolmeNex.Interfaces.WorkflowPropsEnum.SERVICENOW_ALERTS_PARS];

                string key = null;
                key = item.WSName;


                alertsSB.AppendFormat("workflow|{0}|processname|{1}|{2}{3}", key, item.Name, "taskid|" + item.SourceName + "|", "");
                alertsSB.AppendLine(s);

            }
        }


        /// <summary>
        /// Only the activity grid's items get default names; artifact items keep theirs. The write
        /// that follows still flushes both trees before the grid redraws.
        /// </summary>
        public void ResetAckAndTsrNames()
        {

            if (activityGrid.RootItem != null)
            {
                foreach (ActivityGridItem it in activityGrid.RootItem.ChildItems)
                {
                    if (it is ActivityGridItemWrkf)
                    {
                        (it as ActivityGridItemWrkf).ResetToDefaultTSRAndACKnames_recursive();
                    }
                }
            }

            WriteChangesFromTreeToShapeProperties();
            activityGrid.RefreshView();
        }


        /// <summary>
        /// Invokes a public method named Close on the parent's runtime type with no arguments, so
        /// the parent need not be a Window. A null Parent, a missing or overloaded Close, or an
        /// exception thrown by Close all end in the empty catch, and the control then stays open.
        /// </summary>
        public void CloseMe()
        {
            try
            {
                // Containing Parent's type.

                Type exParentType = this.Parent.GetType();

                if (exParentType != null)
                {
                    // Get the Close Method.
                    System.Reflection.MethodInfo mi = exParentType.GetMethod("Close");

                    if (mi != null)
                    {
                        // Colse window.
                        mi.Invoke(this.Parent, null);
                    }
                }
            }
            catch { }

        }


        /// <summary>
        /// The write runs before closing, so the edits reach the item properties before the window
        /// goes away.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            WriteChangesFromTreeToShapeProperties();
            CloseMe();
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            ResetAckAndTsrNames();            
        }

        /// <summary>
        /// Closes without calling WriteChangesFromTreeToShapeProperties, so temporary edits are
        /// never flushed into properties.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseMe();
        }



    }
}
