using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using XSpreadSheet.Tests;

namespace XPanels.Controls
{
    /// <summary>
    /// The panel picked in the panel menu: its link ("WelriLor-2-0:[Name]:gettype=...:[Transaction]
    /// &amp;s_[group]=[element]&amp;..."), the schema of its type read from the server, and the
    /// rows built from it.
    /// </summary>
    public class PanelWorker
    {
        public string url, name, transactionType, baseElement, data, DescribeError;
        public bool isExpand;
        public NodeElement rootElement;
        public List<List<DataCell>> grid;

        public bool IsValid
        {
            get { return string.IsNullOrEmpty(DescribeError) && !string.IsNullOrEmpty(data); }
        }

        public PanelWorker()
        {
        }

        public PanelWorker(string link)
        {
            url = link;
            string[] parts = link.Split(':');
            if (parts.Length > 1) name = parts[1];
            Match m = Regex.Match(link, @":(\w+)&s_\w+=(\w+)");
            if (m.Success)
            {
                transactionType = m.Groups[1].Value;
                baseElement = m.Groups[2].Value;
            }
        }

        /// <summary>
        /// Reads the schema of the panel's type; a failure is kept in DescribeError.
        /// </summary>
        public void LoadData()
        {
            DescribeError = null;
            try
            {
                FileManager.FileInfo fi = new FileManager { CustomErrorPopupOwner = Utils.SubActiveWindow }.sendFullWebRequest("&schema=WelriLor-2-0&mode=editor&gettype=http://www.elderen.com/2011/WelriLor-2-0:" + name, true, true);
                if (fi.isNegative) DescribeError = fi.message;
                else data = fi.FileData;
                if (string.IsNullOrEmpty(data) && DescribeError == null) DescribeError = "The panel \"" + name + "\" has no data.";
            }
            catch (Exception ex)
            {
                DescribeError = ex.Message;
            }
        }

        public void BuildPanel(bool isProfile)
        {
            XMLPanel panel = new XMLPanel();
            grid = panel.getPanel(data, "", XMLPanel.PanelDataTypes.COMPLEX, false, isProfile, name);
            rootElement = panel.getRootElement();
        }

        /// <summary>
        /// The rows that map to the database.
        /// </summary>
        public List<List<DataCell>> FiltredGridByDBMapping()
        {
            return grid == null ? null : grid.Where(row => !string.IsNullOrEmpty(row[XMLPanel.COL_DB].Text)).ToList();
        }

        public static string MakeNameForPanel(string panel)
        {
            return XMLPanel.makeCaption(panel);
        }
    }
}
