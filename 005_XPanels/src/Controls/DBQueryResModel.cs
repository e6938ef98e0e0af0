using System.Linq;
using System.Security;
using System.Windows;
using System.Xml.Linq;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using SolmeNex.Windows.WorkflowsPropertiesUniform.CustomActivityGrid;

namespace XPanels.Controls
{
    /// <summary>
    /// A database (bold) or table node of the DB explorer; a database lists its tables when it is
    /// first expanded.
    /// </summary>
    public class DBQueryResModel : TreeViewItemViewModel
    {
        readonly DBQueryRes res;

        public DBQueryResModel(DBQueryRes res, TreeViewItemViewModel parent, bool lazyLoadChildren) : base(parent, lazyLoadChildren || res.IsTables)
        {
            this.res = res;
            FWeight = res.FWeight;
        }

        public override string Name
        {
            get { return res.Name; }
            set { res.Name = value; base.Name = value; }
        }

        /// <summary>
        /// The database name is an identifier (bracketed for SQL Server); the Oracle owner goes in
        /// as the parameter OWNER.
        /// </summary>
        public override void LoadChildren()
        {
            Children.Clear();
            if (!res.IsTables) return;
            string error = "";
            string sql = "SELECT TABLE_NAME AS TABLES FROM [" + res.Name.Replace("]", "]]") + "].INFORMATION_SCHEMA.TABLES ORDER BY TABLE_NAME";
            string sqlOracle = "SELECT TABLE_NAME AS TABLES FROM ALL_TABLES WHERE OWNER = :OWNER ORDER BY TABLE_NAME";
            string response = new FileManager { CustomErrorPopupOwner = Utils.SubActiveWindow }.SendDBRequest(
                @"<?xml version=""1.0"" encoding=""UTF-8""?><EagleDBMLRequest version=""2""><EVENT><MSG_TYPE>MTQUERY</MSG_TYPE><SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE><IMPL DRIVER=""OLEDB"" SQLTYPE=""SQL"">" + SecurityElement.Escape(sql) + @"</IMPL><IMPL DRIVER=""OCI"" SQLTYPE=""SQL"">" + sqlOracle +
                @"</IMPL><INPUT_PAR><P n=""OWNER"">" + SecurityElement.Escape(res.Name) + "</P></INPUT_PAR><RESULT_PAR></RESULT_PAR></EVENT><REQUEST><MSG_TYPE>MTQUERY</MSG_TYPE><SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE><INPUT_PAR></INPUT_PAR></REQUEST><RESULTFORMAT>XML</RESULTFORMAT></EagleDBMLRequest>", ref error);
            // FileManager hides DB errors, so they are shown here as refresh_Click does.
            if (!string.IsNullOrEmpty(error)) MessageBox.Show(error);
            if (!string.IsNullOrEmpty(error) || string.IsNullOrEmpty(response)) return;
            foreach (XElement table in XDocument.Parse(response).Descendants("TABLES"))
                Children.Add(new DBQueryResModel(new DBQueryRes { Name = table.Value, FWeight = FontWeights.Normal }, this, false));
            IsDataLoaded = true;
        }
    }
}
