/*
 * Builds a database explorer tree and lets its entries be dragged out by qualified table name. A
 * refresh lists databases (or Oracle owners) through one request that carries both a SQL Server
 * and an Oracle query, and fills a static collection shared by every instance. Pressing the mouse
 * on a non-bold text in the tree starts a drag carrying the top-level item and a "database.text"
 * name. The filter button expands matching databases and applies a two-level filter to the tree.
 * GetTableFields turns a qualified table name into column descriptions by substituting
 * placeholders in the field queries and parsing each seven-part result row.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using System.Xml;
using SolmeNex.Windows;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using SolmeNex.Core;
using XPanels.Controls;

using SolmeNex.DataExchange;
using SolmeNex.Windows.WorkflowsPropertiesUniform.CustomActivityGrid;
using static SolmeNex.Windows.WorkflowsPropertiesUniform.CustomActivityGrid.TreeViewItemViewModel;



namespace XPanels.Controls
{
    public partial class DBListTables : UserControl
    {
        public static ObservableCollection<string> panelTree = new ObservableCollection<string>(new List<string>());

        /// <summary>
        /// Static, so every instance of this control binds to the same tree; refresh_Click clears
        /// and refills this one instance and filterBtn_Click sets its Filter.
        /// </summary>
        public static FiltrableObservableCollection<DBQueryResModel> DBTree = new FiltrableObservableCollection<DBQueryResModel>(new List<DBQueryResModel>());

        /// <summary>
        /// Holds one child per database returned by the last refresh; it is cleared before each
        /// refill so repeated refreshes do not pile up entries.
        /// </summary>
        public static DBQueryRes rootName = new DBQueryRes
         {
            Name = "Data Base",            
            IsTables = true,
            children = new List<DBQueryRes>()
         };

        public static DBQueryRes BaseName = new DBQueryRes
        {
            Name = "",
            IsTables = true,
            IsExpanded = true,
            FWeight = FontWeights.Bold,
            children = new List<DBQueryRes>()
        };


        /// <summary>
        /// Oracle variant: each owner comes back as a BASES element, the name refresh_Click reads
        /// from the response.
        /// </summary>
        protected static String req_ListBaseOracle = "SELECT distinct owner as BASES FROM DBA_TABLES ORDER BY owner";

        /// <summary>
        /// _TBLNAME_ and _TBLOWNER_ are replaced in GetTableFields; each row is seven colon-joined
        /// parts: name, type, length, precision, nullable, constraint type (R or P, or empty when
        /// the column has none) and constraint status.
        /// </summary>
        protected static String req_ListFieldsOracle = @"SELECT t.column_name || ':' || t.data_type || ':' || t.data_length || ':' || t.data_precision || ':' || t.nullable || ':' || c.constraint_type || ':' || c.status as FLD_RESULT
                                                        FROM (
                                                        SELECT  a1.column_name,
                                                                a1.data_type,
                                                                a1.data_length,
                                                                a1.data_precision,
                                                                a1.nullable,
                                                                a.position,
                                                                a.owner,
                                                                a.CONSTRAINT_NAME
                                                        FROM ALL_TAB_COLUMNS A1  
                                                        LEFT OUTER JOIN  (SELECT cc.owner, cc.table_name, cc.column_name, MIN(cc.position) position, MIN(cc.CONSTRAINT_NAME) KEEP (DENSE_RANK FIRST ORDER BY cx.CONSTRAINT_TYPE) CONSTRAINT_NAME FROM ALL_CONS_COLUMNS cc JOIN ALL_CONSTRAINTS cx ON (cc.CONSTRAINT_NAME = cx.CONSTRAINT_NAME and cc.owner = cx.owner) WHERE cx.CONSTRAINT_TYPE IN ('R','P') GROUP BY cc.owner, cc.table_name, cc.column_name) A
                                                        ON (a1.column_name= a.column_name and a1.table_name = a.table_name and a1.owner= a.owner )
                                                        WHERE 
                                                        A1.TABLE_NAME = '_TBLNAME_' 
                                                        AND A1.OWNER='_TBLOWNER_'
                                                        ) t
                                                        LEFT OUTER JOIN  ALL_CONSTRAINTS C  
                                                        ON (t.CONSTRAINT_NAME = C.CONSTRAINT_NAME and t.owner= c.owner )
                                                        WHERE 
                                                        (C.CONSTRAINT_TYPE = 'R' or C.CONSTRAINT_TYPE = 'P' or C.CONSTRAINT_TYPE is null) 
                                                        ORDER BY t.column_name";
        /// <summary>
        /// SQL Server variant, also aliased BASES so one parsing loop serves both drivers.
        /// </summary>
        protected static String req_ListBase =  "select name as BASES from sys.databases order by name";

        /// <summary>
        /// _TBLOWNER_ becomes the bracketed database name prefixing INFORMATION_SCHEMA; QUOTENAME
        /// wraps the first five parts in brackets, which GetTableFields strips, and key_status is
        /// repeated so the row has seven parts like the Oracle one.
        /// </summary>
        protected static String req_ListFields =  @"SELECT QUOTENAME(t.COLUMN_NAME) + ':' + QUOTENAME(t.DATA_TYPE) + ':' + QUOTENAME(ISNULL(t.CHARACTER_MAXIMUM_LENGTH,'')) + ':' + QUOTENAME(ISNULL(t.NUMERIC_PRECISION,'')) + ':' + QUOTENAME(t.is_nullable) + ':' + t.key_status + ':' + t.key_status as FLD_RESULT
                                                    FROM (SELECT DISTINCT c.COLUMN_NAME, c.DATA_TYPE , c.CHARACTER_MAXIMUM_LENGTH , c.NUMERIC_PRECISION , c.is_nullable, CASE WHEN k.COLUMN_NAME IS NULL THEN '' ELSE 'ENABLED' END AS key_status
                                                    FROM _TBLOWNER_.INFORMATION_SCHEMA.COLUMNS c 
                                                    LEFT OUTER join _TBLOWNER_.INFORMATION_SCHEMA.KEY_COLUMN_USAGE k
                                                        ON c.TABLE_CATALOG = k.CONSTRAINT_CATALOG AND c.TABLE_NAME = k.TABLE_NAME AND c.COLUMN_NAME = k.COLUMN_NAME
                                                    WHERE c.TABLE_NAME = '_TBLNAME_') t";

        public DBListTables()
        {
            // The tree must exist before its ItemsSource can be set.
            this.InitializeComponent();         
            this.DBSQLExplorer.ItemsSource = DBTree;
        }

        private void DBSQLExplorer_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Resolves the top-level item under the cursor; null means the press was not on a
            // usable text, so no drag starts.
            var transferData = GetDataFromListBox(this.DBSQLExplorer, e.GetPosition(this.DBSQLExplorer));
            if (transferData == null)
                return;
             
            DataObject data = new DataObject(transferData);
            // Enregister les données
            data.SetData("DragSource", this);
            data.SetData("DragData", transferData);
            // Example: pressing "dbo.Customers" under database "Sales" gives
            // "Sales.dbo.Customers", the qualified form GetTableFields splits on dots.
            data.SetData("nameTBL", (transferData as DBQueryResModel).Name + "." + NameTable(this.DBSQLExplorer, e.GetPosition(this.DBSQLExplorer)));

            // Déclencher l'opération de drag & drop
            DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
        }

        /// <summary>
        /// Returns the text under the point only when it is a TextBlock not drawn in bold;
        /// refresh_Click gives database nodes a bold weight.
        /// </summary>
        private static string NameTable(TreeView source, Point point)
        {
            if (source.InputHitTest(point) is UIElement element 
                && element is TextBlock
                && (element as TextBlock).FontWeight != FontWeights.Bold)
                return (element as TextBlock).Text;

            return null;
        }

        /// <summary>
        /// Same hit test as NameTable, then maps the text back to a data item of the tree.
        /// </summary>
        private static object GetDataFromListBox(TreeView source, Point point)
        {
            if (source.InputHitTest(point) is UIElement element
                && element is TextBlock 
                && (element as TextBlock).FontWeight != FontWeights.Bold)
            {
                object noElement = DependencyProperty.UnsetValue;
                // Walks visual parents until the tree's own generator recognises a container; that
                // generator knows only top-level containers, so the result is the top-level node
                // enclosing the hit text.
                while (noElement == DependencyProperty.UnsetValue)
                {
                    // Récuperer l'élément du TreeView
                    noElement = source.ItemContainerGenerator.ItemFromContainer(element);

                    if (noElement == DependencyProperty.UnsetValue)
                    {
                        // L'objet courant est incapable d’identifier l’élément
                        // Essayez le parent visuel, en espérant qu’il sera le conteneur de l’élément
                        element = VisualTreeHelper.GetParent(element) as UIElement;                      
                    }

                    // Reaching the tree itself means the text lies in no item.
                    if (element == source)
                    {
                        return null;
                    }
                }

                if (noElement != DependencyProperty.UnsetValue)
                {
                    return noElement;
                }
            }
            return null;
        }

        private void DBSQLExplorer_Expanded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Replaces the tree content with the list of databases; any exception is caught and
        /// ignored.
        /// </summary>
        private void refresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FileManager fm = new FileManager();
                fm.CustomErrorPopupOwner = Utils.SubActiveWindow;
                var DBQueryResErr = "";
				// One request carries the SQL Server query under the OLEDB driver and the Oracle
				// query under the OCI driver; errors come back through the ref string.
				var xml_resp = fm.SendDBRequest(
				@"<?xml version=""1.0"" encoding=""UTF-8""?><EagleDBMLRequest version=""2""><EVENT><MSG_TYPE>MTQUERY</MSG_TYPE><SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE><IMPL DRIVER=""OLEDB"" SQLTYPE=""SQL"">"+ req_ListBase + @"</IMPL><IMPL DRIVER=""OCI"" SQLTYPE=""SQL"">"+ req_ListBaseOracle + "</IMPL><INPUT_PAR>"+
                                                "</INPUT_PAR><RESULT_PAR></RESULT_PAR></EVENT><REQUEST><MSG_TYPE>MTQUERY</MSG_TYPE><SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE><INPUT_PAR></INPUT_PAR></REQUEST><RESULTFORMAT>XML</RESULTFORMAT></EagleDBMLRequest>", ref DBQueryResErr);

                // A reported error is shown and the current tree is left untouched.
                if (!String.IsNullOrEmpty(DBQueryResErr))
                {
					MessageBox.Show(DBQueryResErr);
                    return;
                }

                if (String.IsNullOrEmpty(xml_resp))
                    return;

                // Cleared only after a non-empty response, so a failed call keeps the previous
                // list.
                rootName.children.Clear();
                var parseXml = XDocument.Parse(xml_resp);
                foreach (XElement elem in parseXml.Descendants("BASES"))
                {
                    // Database nodes start collapsed, bold and without children.
                    DBQueryRes node = new DBQueryRes
                    {
                        Name = elem.Value,
                        IsTables = true, 
                        IsExpanded = false,
                        FWeight = FontWeights.Bold,
                        children = new List<DBQueryRes>()
                    };
                    node.children.Clear();
                    rootName.children.Add(node);
                }
  
                // Each database becomes a top-level view model with a null parent.
                ObservableCollection<DBQueryResModel> coll = new ObservableCollection<DBQueryResModel>(
                                                                               rootName.children.Select(_type => new DBQueryResModel(_type, null, false)).ToList()
                    );

                // Refilling the same collection, rather than assigning a new one, keeps the
                // binding of every control instance.
                DBTree.Clear();
                foreach (DBQueryResModel tmp in coll)
                    DBTree.Add(tmp);
            
            }
            catch
            {
            }
        }

		/// <summary>
		/// One column description parsed from a FLD_RESULT row.
		/// </summary>
		public class DBTableField
        {
            public String column_name = "";
            public String data_type = "";
            public String data_length = "";
            public String data_precision = "";
            public String nullable = "";
            public bool key = false;
            public bool key_enabled = false;
        }

        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL string: O'Brien becomes O''Brien; null
        /// passes through.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Brackets a name as a SQL Server identifier, doubling closing brackets: a]b becomes
        /// [a]]b].
        /// </summary>
        private static string SqlIdentifier(string value)
        {
            return value == null ? value : "[" + value.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Expects "owner.table" or "database.schema.table"; with "Sales.dbo.Customers" the Oracle
        /// query gets owner Sales and table dbo, the SQL Server query database [Sales] and table
        /// Customers. A name without a dot throws, which the catch turns into an empty list.
        /// </summary>
        public static List<DBTableField> GetTableFields(String tbl_name)
        {
			List<DBTableField> fields_propeties = new List<DBTableField>();
            try
            {
                string[] cleardivider = tbl_name.Split('.');
                var ReqSQLDBOracle = req_ListFieldsOracle.Replace("_TBLNAME_", SqlLiteral(cleardivider[1])).Replace("_TBLOWNER_", SqlLiteral(cleardivider[0]));
                var ReqSQLDB = req_ListFields.Replace("_TBLNAME_", SqlLiteral(cleardivider.Count() > 2 ? cleardivider[2] : cleardivider[1])).Replace("_TBLOWNER_", SqlIdentifier(cleardivider[0]));
                FileManager fm = new FileManager();
                fm.CustomErrorPopupOwner = Utils.SubActiveWindow;
                string panXML = "";

                var xml_resp = fm.SendDBRequest(
				@"<?xml version=""1.0"" encoding=""UTF-8""?><EagleDBMLRequest version=""2""><EVENT><MSG_TYPE>MTQUERY</MSG_TYPE><SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE><IMPL DRIVER=""OLEDB"" SQLTYPE=""SQL"">" + ReqSQLDB + @"</IMPL><IMPL DRIVER=""OCI"" SQLTYPE=""SQL"">" + ReqSQLDBOracle + "</IMPL><INPUT_PAR>"+
																				"</INPUT_PAR><RESULT_PAR></RESULT_PAR></EVENT><REQUEST><MSG_TYPE>MTQUERY</MSG_TYPE><SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE><INPUT_PAR></INPUT_PAR></REQUEST><RESULTFORMAT>XML</RESULTFORMAT></EagleDBMLRequest>", ref panXML);

				// A non-empty error text is shown and an empty list returned.
				if (!String.IsNullOrEmpty(panXML))
                {
                    MessageBox.Show(panXML);
                    return fields_propeties;
                }
              
                 if (String.IsNullOrEmpty(xml_resp))
                    return fields_propeties;
                var parseXml = XDocument.Parse(xml_resp);
                foreach (XElement elem in parseXml.Descendants("FLD_RESULT"))
                {
					string field_block = elem.Value;
					string[] string_splitter = field_block.Split(':');
					// Rows that do not split into exactly seven parts are skipped, so a value
					// containing a colon drops its row. Example Oracle row
					// "ID:NUMBER:22::N:P:ENABLED" gives precision "", key true and key_enabled
					// true.
					if(string_splitter.Count()==7)
					fields_propeties.Add(new DBTableField{
							column_name = string_splitter[0].Replace("[","").Replace("]",""),
							data_type = string_splitter[1].Replace("[","").Replace("]",""),
							data_length = string_splitter[2].Replace("[","").Replace("]",""),
							data_precision = string_splitter[3].Replace("[","").Replace("]",""),
							nullable = string_splitter[4].Replace("[","").Replace("]",""),
							key = !String.IsNullOrEmpty(string_splitter[5]),
							key_enabled = string_splitter[6] == "ENABLED"
						}
					);
                }
             }
            catch
            {
            }
            return fields_propeties;
        }


		/// <summary>
		/// Text before the first dot names a database; matching top-level nodes not yet loaded get
		/// their children loaded and are expanded so the child filter has tables to test.
		/// </summary>
		private void filterBtn_Click(object sender, RoutedEventArgs e)
        {
            if (FilterBox.Text.Contains('.'))
            {
                String tmp = FilterBox.Text.Split('.').First();
                if (tmp.Length > 0)
                {
                    foreach (DBQueryResModel node in DBTree)
                        if (node.Name.ToLower().EndsWith(tmp.ToLower()) && !node.IsExpanded && !node.IsChildrenLoaded)
                        {
                            node.LoadChildren();
                            node.IsExpanded = true;
                        }
                }
            }
            // Setting Filter runs QuickSearchFilter_ParentLvl on every top-level node.
            DBTree.Filter = QuickSearchFilter_ParentLvl;
        }

        /// <summary>
        /// Also installs the child filter on each node it visits. Keeps a database when the box is
        /// empty, when its name contains the text case-insensitively, or, with a dotted text, when
        /// its name ends with the part before the dot; nodes without children fail otherwise.
        /// </summary>
        private bool QuickSearchFilter_ParentLvl(object item)
        {
            TreeViewItemViewModel node = item as TreeViewItemViewModel;
            if (node == null)
                return false;

            node.Children.Filter = QuickSearchFilter_ChildrenLvl;

            if (string.IsNullOrEmpty(FilterBox.Text))
                return true;
            else if (node.Name != null && node.Name.ToLower().IndexOf(FilterBox.Text.ToLower()) != -1)
                return true;
            else if (node.Children == null || node.Children.Count == 0)
                return false;
            else
            {
                if (FilterBox.Text.Contains('.'))
                {
                    String tmp = FilterBox.Text.Split('.').First();
                    if (tmp.Length > 0)
                        return node.Name.ToLower().EndsWith(tmp.ToLower());
                }
                return true;
            }
        }

        /// <summary>
        /// Nodes with an empty name always pass. Expanded nodes filter their own children in turn
        /// and pass only if some remain.
        /// </summary>
        private bool QuickSearchFilter_ChildrenLvl(object item)
        {
            TreeViewItemViewModel node = item as TreeViewItemViewModel;
            if (node == null)
                return false;

            if (node.Name == "")
                return true;

            if (node.IsExpanded)
            {
                node.Children.Filter = QuickSearchFilter_ChildrenLvl;
                if (node.Children == null || node.Children.Count == 0)
                    return false;
                else
                    return true;
            }
            else
            {
                if (string.IsNullOrEmpty(FilterBox.Text))
                    return true;
                else
                {
                    String db_Version = ZenraRel.DbVersion;
                    // Builds the name as typed by the user: "Sales.dbo.Customers" on SQL Server,
                    // "Sales.Customers" when the database version mentions Oracle; the text
                    // "sales.dbo.cust" then matches Customers.
                    String tblBD = (node.Parent == null ? "" : node.Parent.Name + "." +  (db_Version.ToUpper().Contains("ORACLE") ? "" : "dbo.")) + node.Name;
                    if (node.Name == null || tblBD.ToLower().IndexOf(FilterBox.Text.ToLower()) == -1)
                        return false;
                    else
                        return true;
                }
            }
        }
    }
}
