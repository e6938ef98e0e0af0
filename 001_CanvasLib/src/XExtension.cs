/*
 * Holds one extension's settings and a grid of rows, and turns them into a JSON request text.
 * Content's first three rows are headers. Each later row describes a field, with the name in cell
 * 0, a type word in cell 4 and a description in cell 5. GetJSONRequest picks a schema from
 * MessageName and RecordName, then rejects field names that repeat a required field or another
 * row, showing a warning dialog for each hit. It then writes SchemaName, TableName, an optional
 * KeyColumn block and a Fields array: first the required fields for that message and record, then
 * the user's rows. Name comparisons ignore case, surrounding spaces, underscores and hyphens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

using System.Windows.Documents;
using System.Windows.Controls;
using TaskDialogInterop;
namespace CanvasLib
{
    /// <summary>
    /// Class for store extensionb horror map info when we save and load extensions
    /// </summary>
    public class XExtension
    {
        /// <summary>
        /// When Content is null, the given grid is adopted as is. Otherwise only the Text of the
        /// first seven cells of each existing row is overwritten, so the DataCell objects already
        /// held stay in place. The incoming grid must have at least as many rows as Content, and
        /// each row must have at least seven cells.
        /// </summary>
        public void SetContent(List<List<XSpreadSheet.Tests.DataCell>> _extGrid)
        {
            if (Content == null)
            {
                Content = _extGrid;
            }
            else
            {
                // The loop runs over Content's rows, so extra rows in _extGrid are ignored and
                // never added.
                for (int ri = 0; ri < Content.Count; ri++)
                {
                    List<XSpreadSheet.Tests.DataCell> curRow = Content[ri];
                    List<XSpreadSheet.Tests.DataCell> newRow = _extGrid[ri];
                    curRow[0].Text = newRow[0].Text;
                    curRow[1].Text = newRow[1].Text;
                    curRow[2].Text = newRow[2].Text;
                    curRow[3].Text = newRow[3].Text;
                    curRow[4].Text = newRow[4].Text;
                    curRow[5].Text = newRow[5].Text;
                    curRow[6].Text = newRow[6].Text;
                }
            }
        }
        /// <summary>
        /// Normalises a name for comparison. For example, " Trade_ID" and "TRADE-ID" both become
        /// "tradeid", so they count as the same field.
        /// </summary>
        private string ReplaceSpecialChars(string text)
        {
            return text.ToLower().Trim().Replace("_", "").Replace("-", "");
        }
        /// <summary>
        /// Returns true and shows a warning dialog when name matches a required field for the
        /// current MessageName and RecordName, or the name cell of any field row. rowIndex counts
        /// from the first row after the three headers and marks the row being checked, so it does
        /// not match itself. For example, rowIndex 0 skips Content[3]. Content needs at least three
        /// rows, or GetRange throws.
        /// </summary>
        public bool AlreadyExistsInExtension(string name, int rowIndex = -1)
        {
            List<string> requiredList = GetRequiredFields();
            foreach (var required in requiredList)
            {
                if (ReplaceSpecialChars(required) == ReplaceSpecialChars(name))
                {
                    TaskDialogInterop.TaskDialog.ShowMessage(SolmeNex.Core.Utils.ActiveWindow, "Could not add the field \"" + name + "\" beacuse this field is required for this extension and already contains in the extension.",
                                                 "Add a new field", TaskDialogCommonButtons.Close, VistaTaskDialogIcon.Warning);
                    return true;
                }
            }
            // GetRange returns a new list, so the RemoveAt below does not touch Content itself.
            List<List<XSpreadSheet.Tests.DataCell>> gridWithOutHeaders = Content.GetRange(3, Content.Count - 3);
            if (rowIndex > -1)
            {
                gridWithOutHeaders.RemoveAt(rowIndex);
            }
            foreach (List<XSpreadSheet.Tests.DataCell> row in gridWithOutHeaders)
            {
                if (ReplaceSpecialChars(row[0].Text) == ReplaceSpecialChars(name))
                {
                    TaskDialogInterop.TaskDialog.ShowMessage(SolmeNex.Core.Utils.ActiveWindow, "Could not add the field \"" + name + "\" beacuse this field already added in the extension.",
                                                 "Add a new field", TaskDialogCommonButtons.Close, VistaTaskDialogIcon.Warning);
                    return true;
                }               
            }
            return false;
        }
        /// <summary>
        /// Returns an empty string when every field row is unique, and otherwise an "[ERROR]"
        /// message. Each row is checked against the required names and against every other row. A
        /// name repeated twice is therefore reported once for each copy, and a dialog appears for
        /// each hit.
        /// </summary>
        private string ValidateExtensionFields()
        {
            string err = "";
            List<List<XSpreadSheet.Tests.DataCell>> gridWithOutHeaders = Content.GetRange(3, Content.Count - 3);
            if (gridWithOutHeaders.Count > 0)
            { 
                for(int ri = 0; ri < gridWithOutHeaders.Count; ri++)
                { 
                    string name = gridWithOutHeaders[ri][0].Text;
                    // ri is the row's position in the headerless list, which is the index
                    // AlreadyExistsInExtension expects for excluding the row.
                    if (AlreadyExistsInExtension(name, ri))
                    {
                        err += name + ", ";
                    }
                }
                // Drops the final ", " separator. For example, "A, B, " becomes "[ERROR] Duplicate
                // extension columns: A, B".
                if (!string.IsNullOrEmpty(err) )
                    err = "[ERROR] Duplicate extension columns: " + err.Substring(0, err.Length - 2);              
            }
            else 
            {
                // A grid holding only the three header rows counts as having no fields.
                err = "[ERROR]: Extension \"" + Name + "\" has no fields.";
            }
            return err;
        }
        /// <summary>
        /// Returns the JSON text, an "[ERROR]" message from validation, or an empty string when
        /// Content is empty or TableName is blank. Both error messages begin with "[ERROR]", which
        /// is how a caller can tell them from JSON. Names and descriptions are inserted as they
        /// are, between quotes.
        /// </summary>
        public string GetJSONRequest()
        {
            StringBuilder req = new StringBuilder();
            if (Content != null && Content.Count > 0 && !String.IsNullOrEmpty(TableName))
            {
                string SchemaName = GetSchamaName();
                // GetSchamaName returns a non-empty literal on every path, so this check only
                // matters if that method changes.
                if (!String.IsNullOrEmpty(SchemaName) )
                {
                    string valid = ValidateExtensionFields();
                    if (!string.IsNullOrEmpty(valid))
                        return valid;
                    string str = "";
                    StringBuilder KeyColumn = new StringBuilder();
                    req.AppendLine("{");
                    req.AppendFormat("\"SchemaName\":\"{0}\",{1}", SchemaName, Environment.NewLine);                   
                    req.AppendFormat("\"TableName\":\"{0}\",{1}", TableName, Environment.NewLine);
                    // Fills KeyColumn as a side effect and returns the required Field objects.
                    // KeyColumn is empty for message and record pairs that have no key, and then
                    // the request carries no "KeyColumn" member.
                    str = GetRequiredFields(ref KeyColumn);
                    // CreateKeyColumn ends with "},", so the "Fields" member that follows still
                    // forms valid JSON.
                    req.Append( KeyColumn);
                    req.AppendFormat("\"Fields\":[{0}", Environment.NewLine);
                    req.Append(str);                 
                    // Required fields end with "}," and the user fields follow straight after. A
                    // trailing comma left after the last field is dropped before the closing
                    // bracket.
                    req.Append(GetAPIFields());
                    if (req.Length > 0 && req[req.Length - 1] == ',')
                        req.Length--;
                    req.AppendFormat("]{0}", Environment.NewLine);      
                    req.AppendLine("}");

                }
            }
            return req.ToString();
        }
        /// <summary>
        /// Builds Field objects for rows from index 3 onward, stopping at the first row named "[New
        /// item]", so that row and every row after it are not sent. Each Field uses the name cell,
        /// the converted type from cell 4, and cell 5 as the description, or the name when cell 5
        /// is empty.
        /// </summary>
        private StringBuilder GetAPIFields()
        {
            StringBuilder strRes = new StringBuilder();
            for (int i = 3; i < Content.Count; i++)
            {
                List<XSpreadSheet.Tests.DataCell> xrow = Content[i];
                if (xrow[0].Text == "[New item]")
                {
                    // At the stop row, the last character, the "," after the final "}", is cut
                    // off. When the loop runs to the end without meeting "[New item]", the
                    // trailing comma stays, and GetJSONRequest removes it.
                    if (strRes.Length > 0)
                    {
                        string bkup = strRes.ToString().Substring(0, strRes.Length - 1);
                        strRes.Clear();
                        strRes.Append(bkup);
                    }
                    break;
                }
                string columnName = xrow[0].Text;
                string columnDescription = xrow[5].Text;
                string columnType = ConvertTypeToAPIType(xrow[4].Text);
                // For example, a row ("PRICE", …, "decimal", "") yields ColumnName "PRICE",
                // Description "PRICE" and FieldType "0".
                strRes.Append(CreateField(columnName, columnType, String.IsNullOrEmpty(columnDescription) ? columnName :  columnDescription));
            }                  
            return strRes;
        }
        /// <summary>
        /// Maps the grid's type word to the FieldType code used in the request. "string" and
        /// anything unrecognised give "-1", "decimal" gives "0" and "date" gives "3". The match is
        /// case-sensitive, so "Date" falls back to "-1".
        /// </summary>
        private string ConvertTypeToAPIType(string type)
        {
            switch (type)
            {
                case "string":
                    return "-1";
                case "decimal":
                    return "0";
                case "date":
                    return "3";
                default:
                    return "-1";

            }
        }
        
        /// <summary>
        /// Writes a "KeyColumn" object with the key's column, schema and table. The trailing ","
        /// expects another member to follow.
        /// </summary>
        private StringBuilder CreateKeyColumn(string name, string schema, string table)
        {
            StringBuilder strRes = new StringBuilder();
            strRes.AppendLine("\"KeyColumn\": {");
            strRes.AppendFormat("\"ColumnName\":\"{0}\",{1}", name, Environment.NewLine);
            strRes.AppendFormat("\"SchemaName\":\"{0}\",{1}", schema, Environment.NewLine);
            strRes.AppendFormat("\"TableName\":\"{0}\"{1}", table, Environment.NewLine);
            strRes.Append("},");
            return strRes;
        }
        /// <summary>
        /// Writes one Field object with name, description and type. Each ends in "},", so
        /// consecutive fields join into a comma-separated list whose final comma must be removed
        /// before "]".
        /// </summary>
        private StringBuilder CreateField(string name, string type, string description = "")
        {
            StringBuilder strRes = new StringBuilder();
            strRes.AppendLine("{");
            strRes.AppendFormat("\"ColumnName\":\"{0}\",{1}", name, Environment.NewLine);
            strRes.AppendFormat("\"Description\":\"{0}\",{1}", description, Environment.NewLine);
            strRes.AppendFormat("\"FieldType\":\"{0}\"{1}", type, Environment.NewLine);
            strRes.Append("},");
            return strRes;
        }
        /// <summary>
        /// Lists the field names the user may not add for the current message and record type.
        /// AlreadyExistsInExtension compares against these names. For message types not named here,
        /// or records not matched, the list is empty. MessageName and RecordName must not be null,
        /// since both are trimmed.
        /// </summary>
        public List<string> GetRequiredFields()
        {
            List<string> strRes = new List<string>();
            // Both names are trimmed and lower-cased, so "WarehouseNav " matches "warehousenav".
            string recordName = RecordName.Trim().ToLower();
            switch (MessageName.Trim().ToLower())
            {
                case "warehousetransaction":
                    if (recordName == "warehousebrokertradequote")
                    {
                        strRes.Add("TRADE_ID");
                    }
                    else if (recordName == "warehouseperformance")
                    {
                        strRes.Add("ENTITY_ID");
                        strRes.Add("EFFECTIVE_DATE");
                        strRes.Add("SRC_INTFC_INST");
                        strRes.Add("PERF_FREQ_CODE");
                        strRes.Add("DICTIONARY_NAME");
                    }
                    else if (recordName == "warehousecashflowprojection" || recordName == "warehousenav" || recordName == "warehouseglbalances" || recordName == "warehousecashactivity")
                    {
                        strRes.Add("ENTITY_ID");
                        strRes.Add("EFFECTIVE_DATE");
                        strRes.Add("SRC_INTFC_INST");
                    }
                    else if (recordName == "warehouseposition")
                    {
                        strRes.Add("POSITION_ID");
                    }
                    else if (recordName == "warehouseopenlot")
                    {
                        strRes.Add("ENTITY_ID");
                        strRes.Add("EFFECTIVE_DATE");
                        strRes.Add("SRC_INTFC_INST");
                        strRes.Add("MASTER_TICKET_NUMBER");
                    }
                    else if (recordName == "warehousetrade" || recordName == "warehousecloselot")
                    {
                        strRes.Add("ENTITY_ID");
                        strRes.Add("EFFECTIVE_DATE");
                        strRes.Add("SRC_INTFC_INST");
                    }
                    break;
                case "entitytransaction":
                    strRes.Add("ENTITY_ID");
                    strRes.Add("UPDATE_DATE");
                    strRes.Add("UPDATE_SOURCE");
                    break;
                case "referencetransaction":
                    strRes.Add("UPDATE_DATE");
                    strRes.Add("UPDATE_SOURCE");
                    strRes.Add("EFFECTIVE_DATE");
                    strRes.Add("SRC_INTFC_INST");
                    if (recordName == "issuerorganization")
                    {
                        strRes.Add("ISSUER_ID");
                    }
                    else if (recordName == "issuerrelationship")
                    {
                        strRes.Add("FROM_ISSUER_ALIAS");
                        strRes.Add("TO_ISSUER_ALIAS");
                    }
                    else if (recordName == "client")
                    {
                        strRes.Add("CLIENT_ID");
                    }
                    else if (recordName == "schedule")
                    {
                        strRes.Add("SCHEDULE_SUB_TYPE");
                    }
                    else if (recordName == "genericsmf")
                    {
                        strRes.Add("SECURITY_ALIAS");
                    }
                    break;
                default:
                    break;
            }
            return strRes;
        }
        /// <summary>
        /// Builds the required Field objects that precede the user's fields, and fills KeyColumn
        /// for the same message and record. UPDATE_DATE and UPDATE_SOURCE come first for
        /// warehousetransaction and referencetransaction. For entitytransaction, ENTITY_ID comes
        /// before them. Unknown message types produce no fields and leave KeyColumn untouched.
        /// </summary>
        private string GetRequiredFields(ref StringBuilder KeyColumn)
        {
            StringBuilder strRes = new StringBuilder();
            string recordName = RecordName.Trim().ToLower();
            switch (MessageName.Trim().ToLower())
            {
                case "warehousetransaction":
                    // The two Clear calls only run for these two message types. The
                    // entitytransaction branch appends to whatever the caller passed in, and the
                    // caller passes a new builder.
                    KeyColumn.Clear();
                    strRes.Append(CreateField("UPDATE_DATE", "3", "UPDATE_DATE"));
                    strRes.Append(CreateField("UPDATE_SOURCE", "-1", "UPDATE_SOURCE"));
                    if (recordName == "warehousebrokertradequote")
                    {
                        KeyColumn.Append(CreateKeyColumn("TRADE_ID", "TRADES", "TRADE_QUOTES"));
                        strRes.Append(CreateField("TRADE_ID", "0", "TRADE_ID"));
                    }
                    else if (recordName == "warehouseperformance")
                    {
                        KeyColumn.Append(CreateKeyColumn("ENTITY_ID", "RULES", "ENTITY"));
                        strRes.Append(CreateField("ENTITY_ID", "-1", "ENTITY_ID"));
                        strRes.Append(CreateField("EFFECTIVE_DATE", "3", "EFFECTIVE_DATE"));
                        strRes.Append(CreateField("SRC_INTFC_INST", "0", "SRC_INTFC_INST"));
                        strRes.Append(CreateField("PERF_FREQ_CODE", "-1", "PERF_FREQ_CODE"));
                        strRes.Append(CreateField("DICTIONARY_NAME", "-1", "DICTIONARY_NAME"));
                    }
                    else if (recordName == "warehousecashflowprojection" || recordName == "warehousenav" || recordName == "warehouseglbalances" || recordName == "warehousecashactivity")
                    {
                        KeyColumn.Append(CreateKeyColumn("ENTITY_ID", "RULES", "ENTITY"));
                        strRes.Append(CreateField("ENTITY_ID", "-1", "ENTITY_ID"));
                        strRes.Append(CreateField("EFFECTIVE_DATE", "3", "EFFECTIVE_DATE"));
                        strRes.Append(CreateField("SRC_INTFC_INST", "0", "SRC_INTFC_INST"));
                    }
                    else if (recordName == "warehouseposition")
                    {
                        KeyColumn.Append(CreateKeyColumn("POSITION_ID", "HOLDING", "POSITION"));
                        strRes.Append(CreateField("POSITION_ID", "0", "POSITION_ID"));
                    }
                    else if (recordName == "warehouseopenlot")
                    {
                        KeyColumn.Append(CreateKeyColumn("ENTITY_ID", "RULES", "ENTITY"));
                        strRes.Append(CreateField("ENTITY_ID", "-1", "ENTITY_ID"));
                        strRes.Append(CreateField("EFFECTIVE_DATE", "3", "EFFECTIVE_DATE"));
                        strRes.Append(CreateField("SRC_INTFC_INST", "0", "SRC_INTFC_INST"));
                        strRes.Append(CreateField("MASTER_TICKET_NUMBER", "-1", "MASTER_TICKET_NUMBER"));
                    }
                    else if (recordName == "warehousetrade" || recordName == "warehousecloselot")
                    {
                        KeyColumn.Append(CreateKeyColumn("ENTITY_ID", "RULES", "ENTITY"));
                        strRes.Append(CreateField("ENTITY_ID", "-1", "ENTITY_ID"));
                        strRes.Append(CreateField("EFFECTIVE_DATE", "3", "EFFECTIVE_DATE"));
                        strRes.Append(CreateField("SRC_INTFC_INST", "0", "SRC_INTFC_INST"));
                    }
                    break;
                case "entitytransaction":
                    KeyColumn.Append(CreateKeyColumn("ENTITY_ID", "RULES", "ENTITY"));
                    strRes.Append(CreateField("ENTITY_ID", "-1", "ENTITY_ID"));
                    strRes.Append(CreateField("UPDATE_DATE", "3", "UPDATE_DATE"));
                    strRes.Append(CreateField("UPDATE_SOURCE", "-1", "UPDATE_SOURCE"));
                    break;
                case "referencetransaction":
                    strRes.Append(CreateField("UPDATE_DATE", "3", "UPDATE_DATE"));
                    strRes.Append(CreateField("UPDATE_SOURCE", "-1", "UPDATE_SOURCE"));
                    // Cleared after the UPDATE fields, so any key left in the builder is dropped
                    // before the record-specific key is appended.
                    KeyColumn.Clear();
                    // recordName is lower-cased, so these literals are lower-case as well.
                    if (recordName == "genericissueanalytic" || recordName == "rating" || recordName == "timeseries")
                    {
                        KeyColumn.Append(CreateKeyColumn("SECURITY_ALIAS", "SECURITY", "SECURITY_MASTER"));
                        strRes.Append(CreateField("SECURITY_ALIAS", "0", "SECURITY_ALIAS"));
                        strRes.Append(CreateField("EFFECTIVE_DATE", "3", "EFFECTIVE_DATE"));
                        strRes.Append(CreateField("SRC_INTFC_INST", "0", "SRC_INTFC_INST"));
                    }
                    else if (recordName == "issuerorganization")
                    {
                        KeyColumn.Append(CreateKeyColumn("ISSUER_ID", "SECURITY", "ISSUER_ORGANIZATION"));
                        strRes.Append(CreateField("ISSUER_ID", "-1", "ISSUER_ID"));

                    }
                    else if (recordName == "issuerrelationship")
                    {
                        strRes.Append(CreateField("FROM_ISSUER_ALIAS", "0", "FROM_ISSUER_ALIAS"));
                        strRes.Append(CreateField("TO_ISSUER_ALIAS", "0", "TO_ISSUER_ALIAS"));
                    }
                    else if (recordName == "client")
                    {
                        KeyColumn.Append(CreateKeyColumn("CLIENT_ID", "RULES", "CLIENT"));
                        strRes.Append(CreateField("CLIENT_ID", "-1", "CLIENT_ID"));
                    }
                    else if (recordName == "schedule")
                    {
                        KeyColumn.Append(CreateKeyColumn("SECURITY_ALIAS", "SECURITY", "SECURITY_MASTER"));
                        strRes.Append(CreateField("EFFECTIVE_DATE", "3", "EFFECTIVE_DATE"));
                        strRes.Append(CreateField("SRC_INTFC_INST", "0", "SRC_INTFC_INST"));
                        strRes.Append(CreateField("SCHEDULE_SUB_TYPE", "-1", "SCHEDULE_SUB_TYPE"));
                    }
                    // This is a separate if rather than part of the else-if chain. Since
                    // recordName can equal only one literal, the outcome is the same.
                    if (recordName == "genericsmf")
                    {
                        KeyColumn.Append(CreateKeyColumn("SECURITY_ALIAS", "SECURITY", "SECURITY_MASTER"));
                        strRes.Append(CreateField("SECURITY_ALIAS", "0", "SECURITY_ALIAS"));
                    }
                    break;
                default:
                    break;
            }
            return strRes.ToString();
        }
        /// <summary>
        /// Chooses the schema name from MessageName, then RecordName, both trimmed and lower-cased.
        /// Every path returns a non-empty literal. Unknown message types and unmatched
        /// warehousetransaction records give "ESTAR", unmatched entitytransaction records give
        /// "RULES", and unmatched referencetransaction records give "PACE_MASTER".
        /// </summary>
        public string GetSchamaName()
        {
            if (MessageName.Trim().ToLower() == "warehousetransaction")
            {
                switch (RecordName.Trim().ToLower())
                {
                    case "warehouseposition":
                    case "warehouseopenlot":
                    case "warehousenav":
                        return "HOLDING";
                    case "warehousetrade":
                    case "warehousecloselot":
                    case "warehousebrokertradequote":
                    case "warehousependingtrade":
                        return "TRADES";
                    case "warehousecashactivity":
                    case "warehousecashflowprojection":
                        return "CASH";
                    case "warehouseperformance":
                        return "PERFORM";
                    case "warehouseglbalances":
                        return "LEDGER";
                    case "warehousenavmulti":
                        return "ESTAR";
                    default:
                        return "ESTAR";
                }
            }
            else if (MessageName.Trim().ToLower() == "entitytransaction")
            {
                switch (RecordName.Trim().ToLower())
                {                  
                    case "genericentity":
                    case "entitycomposite":
                    case "entitytocomposite":
                    case "entityshareclass":
                    case "entitymanager":
                    case "entitymanagerrelationship":
                    case "entitytolist":
                    case "entitylist":
                    case "entitycompositelist":
                    case "entitybankrelationship":
                    case "entityaccountingperiods":
                    case "entityaccountingbasis":
                    case "benchmarkassignment":
                        return "RULES";
                    default:
                        return "RULES";
                }
            }
            else if (MessageName.Trim().ToLower() == "referencetransaction")
            {
                switch (RecordName.Trim().ToLower())
                {
                    case "codecategory":
                    case "codetranslation":
                    case "codevalue":
                    case "entityentitlementlist":
                    case "errordefinition":
                    case "securitynotes":
                    case "source":
                    case "sourcefeed":
                    case "pacecalendar":
                    case "calendar":
                    case "calendarholiday":
                    case "forwardpoints":
                        return "PACE_MASTER";

                    case "gipscomposite":
                    case "gipsdisclosures":
                    case "client":
                    case "reportdictionary":
                    case "clientcommunication":
                        return "RULES";
                    case "issueprice":
                    case "issuevariablerate":
                    case "issuefxrate":
                    case "issuefxpcrate":
                    case "issuepcprice":
                    case "issuerrole":
                    case "issuerentityrelationship":
                    case "issuerrating":
                    case "yieldcurve":
                    case "voluntarycaelection":
                    case "genericissueanalytics":
                    case "smfidentifiers":
                    case "issuerorganization":
                    case "issuerrelationship":
                    case "securityoverrides":
                    case "rating":
                    case "smfidentifierconfig":
                    case "factor":
                    case "schedule":
                    case "timeseries":
                    case "vendorcashflow":
                    case "genericsmf":
                    case "multilegsmf":
                        return "SECURITY";
                    case "ledgernotes":
                        return "ESTAR";
                    case "naicdesignation":
                        return "ISTAR";
                    case "genericca":
                        return "TRADES";
                    default:
                        return "PACE_MASTER";
                }
            }
            else if (MessageName.Trim().ToLower() == "accountingtransaction")
            {
                return "ESTAR";
            }
            else return "ESTAR";
        }
        public int rowPos = 0;
        public int deepRow = 0;
        /// <summary>
        /// Only used here in the "no fields" error message.
        /// </summary>
        public string Name = "";
        /// <summary>
        /// Written as the request's TableName. A blank value makes GetJSONRequest return an empty
        /// string.
        /// </summary>
        public string TableName = "";
        /// <summary>
        /// Together with MessageName, selects the schema, the required fields and the key column.
        /// Neither field may be null, because both are trimmed before use.
        /// </summary>
        public string RecordName = "";
        public string MessageName = "";
        public string Description = "";
        public string ModelName = "";
        public bool isUsedAutomap = false;
        public Dictionary<string, string> CreatedTables = new Dictionary<string, string>();
        /// <summary>
        /// Starts as an empty list rather than null, so SetContent's null branch only runs after
        /// Content has been set to null. Rows 0 to 2 are headers, and every later row needs at
        /// least six cells for GetAPIFields.
        /// </summary>
        public List<List<XSpreadSheet.Tests.DataCell>> Content = new List<List<XSpreadSheet.Tests.DataCell>>();
    }
}
