/*
 * Lets the user pick a stored procedure as owner, package and name through three cascading combo
 * boxes, then reports the choice to listeners and closes the hosting window. MakeFillRequest with
 * FillDBuser loads the full owner → package → procedure catalogue once into the shared
 * Utils.AvailableSPobBox cache and fills the owner list. Choosing an owner refills the packages,
 * and choosing a package refills the procedures, both from that cache without a new query.
 * FinishFillRequest fills the lists and hides the progress panel that MakeFillRequest shows. OK
 * raises SPWasSelected with the assembled path, Cancel raises SPWasNotSelected, and both then
 * close the parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using SolmeNex.Core;
using SolmeNex.DataExchange;

using Eagle.Core;

namespace SolmeNex.Windows
{
    /// <summary>
    /// Interaction logic for BrowseDBStoredProcedureWindow.xaml
    /// </summary>
    public partial class BrowseDBStoredProcedureWindow : UserControl
    {

        /// <summary>
        /// The setter shows or collapses the auto-fill checkbox at once. ProcessResults reads the
        /// checkbox state whether or not it is visible.
        /// </summary>
        public bool IsAutoFillVisible
        {
            get { return _IsAutoFillVisible; }
            set
            {
                cAutoFillExpressions.Visibility =
                    value ? Visibility.Visible : Visibility.Collapsed;
                _IsAutoFillVisible = value;
            }
        } bool _IsAutoFillVisible = true;

        /// <summary>
        /// Sorted owner names from the last FillDBuser fill, kept unfiltered so the show-all
        /// checkbox can switch between the full and filtered lists. It is null until the first
        /// fill.
        /// </summary>
        List<String> ownersList = null;
        /// <summary>
        /// Owners listed by default when the version string does not name SQL Server; any other
        /// owner appears only when show-all is checked.
        /// </summary>
        private string[] oraOwners = 
        { 
            "ESTAR", 
            "PACE_MASTERDBO", 
            "CTRLCTR", 
            "RULESDBO", 
            "TRADESDBO", 
            "PRICING",
            "MSGCENTER_DBO",
            "CASHDBO",
            "SECURITYDBO",
            "HOLDINGDBO",
        };

        /// <summary>
        /// Owners listed by default on SQL Server. These are the same names that the SQL Server
        /// catalogue query iterates over, so on SQL Server the filter keeps every owner returned.
        /// </summary>
        private string[] sqlOwners =
		{
			"ESTAR",
			"PACE_MASTER",
			"CTRLCTR",
			"MSGCENTER",
			"SCRUB",
			"RULES",
			"SECURITY",
			"TRADES",
			"CASH",
			"HOLDING",
			"LEDGER",
			"EAGLEMGR",
			"ARCH_CTRLCTR",
			"DATAEXCH",
			"DATAMART",
			"PERFORM",
        };

        /// <summary>
        /// Raised on OK. FullPath is empty whenever IsValid is false, so listeners should check
        /// IsValid first.
        /// </summary>
        public event SPSelectedEventHandler SPWasSelected;

        public delegate void SPSelectedEventHandler(object sender, RoutedEventArgsForSelectSP e);

        public event SPNotSelectedEventHandler SPWasNotSelected;

        public delegate void SPNotSelectedEventHandler(object sender, RoutedEventArgs e);

        public class RoutedEventArgsForSelectSP : EventArgs
        {
            public string DBUserName { get; set; }
            public string PackageName { get; set; }
            public string SPName { get; set; }
            public bool IsAutoFill { get; set; }
            public bool IsValid { get; set; }
            public string FullPath { get; set; }

            /// <summary>
            /// Null or the "- NO PACKAGE -" marker becomes an empty package. FullPath is built only
            /// when valid. With no package it is owner.dbo.procedure on SQL Server and
            /// owner.procedure elsewhere; otherwise it is owner.package.procedure. For example,
            /// ESTAR with the marker and P1 gives "ESTAR.dbo.P1" on SQL Server. SetData parses
            /// these same shapes back.
            /// </summary>
            public RoutedEventArgsForSelectSP(string _DBUserName, string _PackageName, string _SPName, bool _IsAutoFill, bool _IsValid)
            {
				DBUserName = _DBUserName;
                if ( _PackageName == null
                    || _PackageName.IndexOf("- NO PACKAGE -") > -1 )
                    PackageName = "";
                else
                    PackageName = _PackageName;
                SPName = _SPName;
                IsAutoFill = _IsAutoFill;
                IsValid = _IsValid;
                if (_IsValid)
                {
                    if (PackageName == "")
                    {
                        FullPath = ZenraRel.DbVersion.ToUpper().Contains("MICROSOFT SQL SERVER") ? _DBUserName + ".dbo." + _SPName :
							_DBUserName + "." + _SPName;
                    }
                    else
                    {
                        FullPath = _DBUserName + "." + _PackageName + "." + _SPName;
                    }

                }
                else
                    FullPath = "";
            }
        }

        public BrowseDBStoredProcedureWindow()
        {
            InitializeComponent();

            cPackageName.IsEnabled = true;
            cSPName.IsEnabled = true;
            // Show-all is disabled on SQL Server because the query there returns only owners that
            // are already in the default list.
            if ( ZenraRel.DbVersion.ToUpper().Contains("MICROSOFT SQL SERVER") )
                cShowAllSchemas.IsEnabled = false;
        }

        #region  Make Requests
        /// <summary>
        /// Forms WelriLor request 
        /// </summary>
        /// <param name="fillReqType"></param>
        /// <returns></returns>
        private string GetFillRequestData(FillRequestTypes fillReqType)
        {
			// Outside SQL Server, a single query over DBA_PROCEDURES returns packaged procedures
			// plus standalone procedures and functions, and leaves out the SYSTEM and SYS owners.
			// Standalone rows are tagged with the "- NO PACKAGE -" marker so every row has the
			// same three columns.
			if ( !ZenraRel.DbVersion.ToUpper().Contains("MICROSOFT SQL SERVER") )
			{
				return WSWelriLor.GenerateSqlRequestText(@"SELECT 
  p1.OWNER out_pkg_owner,
  p1.OBJECT_NAME out_pkg_name,
  p1.PROCEDURE_NAME out_proc_name
FROM
  DBA_PROCEDURES p1
WHERE
  p1.PROCEDURE_NAME IS NOT NULL
  AND p1.OBJECT_TYPE = 'PACKAGE'
  AND p1.OWNER NOT IN ('SYSTEM', 'SYS')
UNION ALL
SELECT
  p2.OWNER out_pkg_owner,
  '- NO PACKAGE -' out_pkg_name,
  p2.OBJECT_NAME out_proc_name
FROM
  DBA_PROCEDURES p2
WHERE
  p2.OBJECT_TYPE IN ('PROCEDURE','FUNCTION')
  AND p2.OWNER NOT IN ('SYSTEM', 'SYS')");
			}
			else
			{
				List<string> sqlOwners = new List<string>();
				sqlOwners = new List<string> 
				{ 
					"ESTAR", 
					"PACE_MASTER", 
					"CTRLCTR", 
					"MSGCENTER", 
					"SCRUB", 
					"RULES", 
					"SECURITY", 
					"TRADES", 
					"CASH", 
					"HOLDING", 
					"LEDGER", 
					"EAGLEMGR", 
					"ARCH_CTRLCTR", 
					"DATAEXCH", 
					"DATAMART", 
					"PERFORM" , 
				};
				// Generates one SELECT per database name against that database's sysobjects. Each
				// row reports the database name as owner and the no-package marker as package,
				// with CR and LF stripped from the procedure name. The 16 names give 16 SELECTs.
				System.Text.StringBuilder sb = new System.Text.StringBuilder();

				for(int i = 0; i < sqlOwners.Count; i++)
				{
					sb.AppendFormat
					(@"SELECT 
	'{0}' out_pkg_owner, '- NO PACKAGE -' out_pkg_name, cast(replace(replace(o.name collate database_default,char(13),''),char(10),'') as varchar(250)) out_proc_name
FROM 
	{0}.dbo.sysobjects o, master.dbo.spt_values v 
WHERE 
	o.xtype = substring(v.name,1,2) collate database_default
	AND v.type = 'O9T' 
	AND o.xtype='P'{1}", sqlOwners[i], Environment.NewLine);
					// UNION ALL goes between blocks and never after the last one, so the 16 blocks
					// are joined by 15 UNION ALL lines into one query.
					if (i != sqlOwners.Count - 1)
						sb.AppendLine("UNION ALL");
				}
				return WSWelriLor.GenerateSqlRequestText(null, sb.ToString()
				);
			}
        }
        /// <summary>
        /// Fill the selectors from a saved stored procedure path.
        /// </summary>
        /// <param name="savedSPvalue"></param>
        private void SetData(string savedSPvalue)
        {
            if (!string.IsNullOrEmpty(savedSPvalue))
            {
                string dbUserName = "";
                string packageName = "";
                string procName = "";

                savedSPvalue = savedSPvalue.Replace("'", "");

                // Single quotes were removed first. "A.B" gives owner A, the no-package marker and
                // procedure B. "A.B.C" gives owner A, package B and procedure C, except that on
                // SQL Server a middle "dbo" maps to the marker. Any other number of parts leaves
                // the selectors untouched.
                string[] arr = savedSPvalue.Split('.');
                if ((arr != null) && ((arr.Length == 2) || (arr.Length == 3)))
                {
                    if (arr.Length == 2)
                    {
                        dbUserName = arr[0];
                        packageName = "- NO PACKAGE -";
                        procName = arr[1];
                    }
                    if (arr.Length == 3)
                    {
                        dbUserName = arr[0];
                        packageName = (arr[1] == "dbo" && ZenraRel.DbVersion.ToUpper().Contains("MICROSOFT SQL SERVER")) ? "- NO PACKAGE -" : arr[1];
                        procName = arr[2];
                    }

                    // Exceptions raised while setting the combo box text are ignored.
                    try
                    {
                        cDBUserName.Text = dbUserName;
                        cPackageName.Text = packageName;
                        cSPName.Text = procName;
                    }
                    catch { }
                }
            }
        }

        public void MakeFillRequest(
            string savedSPvalue = "", FillRequestTypes fillReqType = FillRequestTypes.FillDBuser)
        {
            // The progress panel stays visible until FinishFillRequest hides it.
            LockUnlockAllControls(true);
            string errorMsg = "";
            if (fillReqType == FillRequestTypes.FillDBuser)
            {
                // The catalogue is queried only when the shared cache is null or empty; otherwise
                // the cached dictionary fills the owner list directly.
                if (Utils.AvailableSPobBox == null || Utils.AvailableSPobBox.Count == 0)
                {
                    var fm = new FileManager() { HideDBErrors = false };
                    string cursorData = fm.SendDBRequest(GetFillRequestData(fillReqType), ref errorMsg);
                    var cursor = WSWelriLor.ParseDbRequestToCursor(cursorData);
                    Dictionary<string, Dictionary<string, List<string>>> retVal = null;
                    if (string.IsNullOrEmpty(errorMsg))
                    {
                        retVal = new Dictionary<string, Dictionary<string, List<string>>>();
                        foreach (var row in cursor)
                        {
                            var rowData = row.Value;
                            for (var i = 0; i < rowData.Count; i++)
                            {
                                // Every cell is trimmed first so that padded values group under
                                // the same keys.
                                rowData[rowData.ElementAt(i).Key] = rowData.ElementAt(i).Value.Trim();
                            }
                            // Rows missing any of the three columns are skipped. Rows are grouped
                            // as owner → package → procedures, keeping duplicates. For example,
                            // (ESTAR, PKG_A, P1), (ESTAR, PKG_A, P2) and (ESTAR, marker, P3)
                            // become ESTAR → {PKG_A: [P1, P2], marker: [P3]}.
                            if (rowData.ContainsKey("out_pkg_owner") && rowData.ContainsKey("out_pkg_name") && rowData.ContainsKey("out_proc_name"))
                            {
                                if (!retVal.ContainsKey(rowData["out_pkg_owner"]))
                                    retVal.Add(rowData["out_pkg_owner"], new Dictionary<string, List<string>>());
                                if (!retVal[rowData["out_pkg_owner"]].ContainsKey(rowData["out_pkg_name"]))
                                    retVal[rowData["out_pkg_owner"]].Add(rowData["out_pkg_name"], new List<string>());
                                retVal[rowData["out_pkg_owner"]][rowData["out_pkg_name"]].Add(rowData["out_proc_name"]);
                            }
                        }
                        // The cache is replaced only when there is no error. On error, retVal
                        // stays null and FinishFillRequest reports the message.
                        Utils.AvailableSPobBox = retVal;
                    }
                    FinishFillRequest(retVal, errorMsg, fillReqType);
                }
                else
                    FinishFillRequest(Utils.AvailableSPobBox, "", fillReqType);
                // The saved path is applied after the owner list is filled, whether the data came
                // from the cache or from the query.
                SetData(savedSPvalue);
            }
            else
            {
                // Package and procedure fills read only from the cache and do nothing when it is
                // null.
                if (Utils.AvailableSPobBox != null)
                    FinishFillRequest(Utils.AvailableSPobBox, "", fillReqType);
            }
        }
        /// <summary>
        /// Generate result data for autocompletion of textbox value
        /// </summary>
        /// <param name="availableSPData"></param>
        /// <param name="errorMsg"></param>
        /// <param name="fillReqType"></param>
        private void FinishFillRequest(Dictionary<string, Dictionary<string, List<string>>> availableSPData, string errorMsg, FillRequestTypes fillReqType)
        {

            if (String.IsNullOrEmpty(errorMsg))
            {
                if (availableSPData != null)
                {
                    if (fillReqType == FillRequestTypes.FillDBuser)
                    {
                        // The full sorted key list is kept in ownersList, while the combo box
                        // shows only the owners in the fixed list for the current database.
                        List<string> keys = availableSPData.Keys.ToList<string>();
                        keys.Sort();
                        ownersList = keys;
                        cDBUserName.ItemsSource = ZenraRel.DbVersion.ToUpper().Contains("MICROSOFT SQL SERVER") ? 
                            ownersList.Where(o => sqlOwners.Contains(o)) : ownersList.Where(o => oraOwners.Contains(o));
                    }
                    else if (fillReqType == FillRequestTypes.FillPakageName)
                    {
                        if (
                             cDBUserName.SelectedItem != null
                          && (!string.IsNullOrEmpty(cDBUserName.SelectedItem.ToString()))
                        )
                        {
                            List<string> keys = availableSPData[cDBUserName.SelectedItem.ToString()].Keys.ToList<string>();
                            keys.Sort();
                            cPackageName.ItemsSource = keys;
                            // With exactly one package, the index is set to -1 and then 0. This
                            // makes SelectionChanged fire even if index 0 was already selected, so
                            // the procedure list fills without a click.
                            if (keys.Count == 1)
                            {
                                cPackageName.SelectedIndex = -1;
                                cPackageName.SelectedIndex = 0;
                            }
                        }
                    }
                    else if (fillReqType == FillRequestTypes.FillSP)
                    {
                        if (
                             cDBUserName.SelectedItem != null
                          && (!string.IsNullOrEmpty(cDBUserName.SelectedItem.ToString()))
                          && cPackageName.SelectedItem != null
                          && (!string.IsNullOrEmpty(cPackageName.SelectedItem.ToString()))
                        )
                        {
                            List<string> list = availableSPData[cDBUserName.SelectedItem.ToString()][cPackageName.SelectedItem.ToString()];
                            // The sort runs in place on the cached list, so the cache itself stays
                            // sorted afterwards.
                            list.Sort();
                            cSPName.ItemsSource = list;
                        }

                    }
                }
            }
            else
            {
                // Any error message is reported as an exception through ErrorsManager. The
                // progress panel is still hidden below.
                ErrorsManager.ReportException(new Exception(errorMsg));
            }
			LockUnlockAllControls(false);
        }

        public void LockUnlockAllControls(bool isLock)
		{
			if (isLock)
				pBarPanelWrapper.Visibility = Visibility.Visible; // blank window, progressbar
			else
				pBarPanelWrapper.Visibility = Visibility.Collapsed; // working properties
		}
        #endregion

        /// <summary>
        /// Check class Property IsValid
        /// </summary>
        /// <param name="DBUserName">DBUserName</param>
        /// <param name="PackageName">PackageName</param>
        /// <param name="SPName">SPName</param>
        /// <returns></returns>
        private bool IsFullPathValid(string DBUserName, string PackageName, string SPName)
        {
            if (string.IsNullOrEmpty(DBUserName) || string.IsNullOrEmpty(PackageName) || string.IsNullOrEmpty(SPName))
            {
                return false;
            }
            else
                return true;
        }


        private void ProcessResults(bool isCancel)
        {
            if (isCancel)
            {
                if (SPWasNotSelected != null)
                    SPWasNotSelected(this, new RoutedEventArgs());
            }
            else
            {
                // A part counts only if it was chosen from its list. Typed text with no selection
                // gives null and makes the result invalid.
                string DBUserName = cDBUserName.SelectedIndex != -1 ? cDBUserName.Text : null;
                string PackageName = cPackageName.SelectedIndex != -1 ? cPackageName.Text : null;
                string SPName = cSPName.SelectedIndex != -1 ? cSPName.Text : null;
                // An indeterminate checkbox counts as off.
                bool IsAutoFill = cAutoFillExpressions.IsChecked.HasValue && cAutoFillExpressions.IsChecked.Value;

                // The no-package marker is not empty, so a procedure outside any package still
                // counts as valid.
                bool isValid = IsFullPathValid(DBUserName, PackageName, SPName);

                if (SPWasSelected != null)
                {
                    RoutedEventArgsForSelectSP e = new RoutedEventArgsForSelectSP(DBUserName, PackageName, SPName, IsAutoFill, isValid);
                    SPWasSelected(this, e);
                }

            }
        }

        public void CloseMe()
        {
            try
            {
                // The parent's public Close method is found by reflection, so any host that has
                // one, such as a Window, gets closed. A null parent or a failing call is swallowed
                // by the catch.
                Type t = this.Parent.GetType();
                if (t != null)
                {
                    MethodInfo mi = t.GetMethod("Close");
                    if (mi != null)
                        mi.Invoke(this.Parent, null);
                }
            }
            catch
            {
            }
        }



        #region  Events from GUI

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            ProcessResults(false);
            // Listeners run before the host is closed.
            CloseMe();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ProcessResults(true);
            CloseMe();
        }
        #endregion

        private void cDBUserName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each owner change refills the packages from the cache, and the package handler then
            // refills the procedures.
            MakeFillRequest("", FillRequestTypes.FillPakageName);
        }

        private void cPackageName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MakeFillRequest("", FillRequestTypes.FillSP);
        }

        private void cSPName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Undefined matches no branch in FinishFillRequest, so a request of that type only hides
        /// the progress panel when the cache exists.
        /// </summary>
        public enum FillRequestTypes
        {
            Undefined,
            FillDBuser,
            FillPakageName,
            FillSP
        }

		private void cShowAllSchemas_Checked(object sender, RoutedEventArgs e)
		{
			// Does nothing before the first owner fill. The list follows the current IsChecked
			// value: checked shows every owner, and otherwise the same filter as FinishFillRequest
			// applies.
			if (ownersList == null)
				return;
			cDBUserName.ItemsSource = ((CheckBox)sender).IsChecked == true ? 
				ownersList : 
				(ZenraRel.DbVersion.ToUpper().Contains("MICROSOFT SQL SERVER") ? 
				ownersList.Where(o => sqlOwners.Contains(o)) : ownersList.Where(o => oraOwners.Contains(o)));
		}
    }
}
