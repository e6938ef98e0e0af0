/*
 * Reads one config include file through FileManager, shows whether the environment is set up as a
 * spoke, and loads the security alias form, the history checkbox and the source mapping rows from
 * it by plain text search for fixed tag strings. The save buttons collect the form values, read
 * the file again, splice the matching text regions (the security alias block in
 * UpdateUseSecurityAliasAsXREFInfo, the history flag and source map element in
 * UpdateSourceMapInfo) and write the whole file back with SaveByList. The escape and unescape
 * helpers let &, < and > round-trip inside quoted expression values. SpokeStatus.Text works as
 * shared state: handlers set "Loading...", failures set "Fail", and the button handlers test for
 * that string afterwards. Other methods send a database query for an identifier and build stream
 * rule and package XML text from a stream name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using MonitoringControls.Components.SetupControls.SpokeControls;

namespace MonitoringControls.Components.SetupControls.SpokeControls
{
    public partial class SetupSpokeControl : UserControl
    {
        /// <summary>
        /// Set from the constructor's ssid argument, which falls back to the same "default" text
        /// when the caller omits it.
        /// </summary>
        String SSID = "default";
        private bool _isFirstCheck = false;
        /// <summary>
        /// Both fields are assigned before InitializeComponent, so they already hold the caller's
        /// values while the XAML elements are built.
        /// </summary>
        public SetupSpokeControl(bool isFirstCheck, string ssid = "default")
        {
            SSID = ssid;
            _isFirstCheck = isFirstCheck;
            InitializeComponent();
        }

        /// <summary>
        /// First function should be run to get SID of Environment
        /// </summary>
        public string GetSpokeSID()
        {
            // A new FileManager is created for each call; nothing is kept between calls.
            String request = GetRequest();
            FileManager fm = new FileManager();
            // Passed by ref so SendDBRequest can fill it with error details; this method does not
            // read it afterwards.
            String errInf = "";
            try
            {
                String requestResult = fm.SendDBRequest(request, ref errInf);

                // The answer is parsed into a list of rows, and each row is a sequence of column
                // pairs. The result is the Value of the first column of the first row. For a
                // one-row answer with the column out_client_id, that column's value is returned.
                var results = WSWelriLor.ParseDBAnswerAsCursor(requestResult);
                if (results != null && results.Count > 0)
                {
                    return results[0].FirstOrDefault().Value;
                }

            }
            catch(Exception exp)
            {
                // Failures are reported and then fall through to the empty-string return, so
                // callers get "" both for "no rows" and for an error.
                Utils.ReportException(exp);
            }
            return "";
        }



        /// <summary>
        /// Builds the request that GetSpokeSID sends. It carries one IMPL per DRIVER value, and
        /// each IMPL aliases its single result column to out_client_id. Whichever driver runs, the
        /// first column that GetSpokeSID reads is that value.
        /// </summary>
        internal String GetRequest()
        {
            return @"<?xml version=""1.0"" encoding=""UTF-8""?><EagleDBMLRequest version=""2""><EVENT><MSG_TYPE>MTQUERY</MSG_TYPE><SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE><IMPL DRIVER=""OCI"" SQLTYPE=""SQL"">SELECT ora_database_name AS out_client_id FROM dual</IMPL><IMPL DRIVER=""OLEDB"" SQLTYPE=""SQL"">select @@SERVERNAME as out_client_id</IMPL><INPUT_PAR></INPUT_PAR><RESULT_PAR></RESULT_PAR></EVENT><REQUEST><MSG_TYPE>MTQUERY</MSG_TYPE><SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE><INPUT_PAR></INPUT_PAR></REQUEST></EagleDBMLRequest>";
        }

        /// <summary>
        /// Builds the outbound rule text by concatenation. The stream name goes into RULESETREF as
        /// rt_&lt;name&gt;.rsf, DeliveryType is used only in a status message, and the folder
        /// becomes a quoted literal prefixed to :FILE_NAME:. For folder "out/" the result is
        /// VALUEEXPR="'out/'+:FILE_NAME:". None of the arguments is escaped, so each must be free
        /// of quotes and markup characters.
        /// </summary>
        private string GenerateXMLRuleForSendToHubStream(string SendToHubStreamName, string DeliveryType, string SpokeFTPFolderForRemoteTSR)
        {
            // The FTP exchange reads its condition and credentials from :var...: variables, which
            // come from the included w_config_custom.inc. That is the same file this control
            // edits, so the values there decide whether and where the send happens.
            string rule =
                "<CSVMESSAGE CREATED=\"WELRILOR\" DATE=\"2015-08-13 19:06:38\" DIRECTION=\"O\" FORMAT=\"CSV\">" +
                "<LOG><MODIFIED BY=\"WELRILOR\" DATE=\"2015-08-13 19:06:38\" /></LOG>" +
                "<SEPARATION TYPE=\"RAW2CSV\" />" +
                "<REFERENCES RULESETREF=\"rt_" + SendToHubStreamName + ".rsf\" />" +
                "<EAGLESTARFILEFORMAT><BATCHIMPORT SEPARATORCHARS=\",\"><COLUMNS>" +
                "<STATUS EXPR=\"'Sending RTR to Hub...'\" CONDITION=\"1\" />" +
                "<!-- INCLUDE w_config_custom.inc -->" +
                "<INCLUDE FILE=\"welrilor-2-0_custom_cm/w_config_custom.inc\" RELATIVEPATHTYPE=\"RULESROOT\" />" +
                "<!-- /INCLUDE w_config_custom.inc -->" +
                "<STATUS EXPR=\"'Sending to Hub by " + DeliveryType + "...'\" CONDITION=\"1\" />" +
                "<MSGEXCHANGE NAME=\"SEND_FTP\" CONDITION=\":varHubDeliveryMethod: = 'FTP'\">" +
                "<CHANNEL CHANNELTYPE=\"FTP\"><PARAMS>" +
                "<PARAM NAME=\"SERVERURL\" VALUEEXPR=\":varHubFTPURL:\" />" +
                "<PARAM NAME=\"USERNAME\" VALUEEXPR=\":varHubFTPLogin:\" />" +
                "<PARAM NAME=\"PASSWORD\" VALUEEXPR=\":varHubFTPPass:\" />" +
                "<PARAM NAME=\"ENCRYPTED\" />" +
                "</PARAMS></CHANNEL>" +
                "<SEND NAME=\"\" TIMEOUT=\"500\" RETRYINTERVAL=\"\"><DATA>:IN_MESSAGE:</DATA><PARAMS>" +
                "<PARAM NAME=\"REMOTEFILENAME\" VALUEEXPR=\"'" + SpokeFTPFolderForRemoteTSR + "'+:FILE_NAME:\" />" +
                "<PARAM NAME=\"LOCALFILENAME\" />" +
                "</PARAMS></SEND></MSGEXCHANGE>" +
                "<STATUS EXPR=\"'Done'\" CONDITION=\"1\" />" +
                "<!-- Destination object --><COL TAG=\"1\" EXPRESSION=\"' '\" />" +
                "</COLUMNS></BATCHIMPORT><HEADERBATCHIMPORT /><FOOTERBATCHIMPORT /></EAGLESTARFILEFORMAT></CSVMESSAGE>";
            return rule;
        }

        /// <summary>
        /// Builds the select rule file whose DEFAULT points at t_&lt;name&gt;.xml. For the name
        /// "Hub1" it gives t_Hub1.xml, the file that rt_Hub1.rsf from the package resolves to.
        /// </summary>
        private string GenerateRSFRuleForSendToSpokeStream(string SendToHubStreamName)
        {
            string rule =
                "<SELECTRULEFILE CREATED=\"WELRILOR\" DATE=\"2015-08-12 18:48:29\" DIRECTION=\"O\" FORMAT=\"CSV\">" +
                "<LOG><MODIFIED BY=\"WELRILOR\" DATE=\"2015-08-12 18:48:29\" /></LOG>" +
                "<SEPARATION TYPE=\"RAW2CSV\" /><MESSAGE />" +
                "<DEFAULT FILE=\"t_" + SendToHubStreamName + ".xml\" />" +
                "<REFERENCES /></SELECTRULEFILE>";
            return rule;
        }

        /// <summary>
        /// Builds the package descriptor that ties the names together. The ruleset is
        /// /tpe/dynamic/msgcenter/&lt;name&gt;/rt_&lt;name&gt;.rsf, and the single rule entry maps
        /// that rsf to t_&lt;name&gt;.xml in the same folder. The name is inserted unescaped into
        /// attributes, element text and paths, so it must be a plain identifier.
        /// </summary>
        private string GeneratePKGForSendToHubStream(string SendToHubStreamName)
        {
            string package =
                "<package name=\"" + SendToHubStreamName + "\" skip-stream-path=\"1\"><description>1</description><include />" +
                "<main_info><stream>" +
                "<fld name=\"Msg Stream Id\"></fld>" +
                "<fld name=\"Msg Stream Title\">" + SendToHubStreamName + "</fld>" +
                "<fld name=\"Delivery Method\">FILE</fld>" +
                "<fld name=\"Delivery Format\">CSV</fld>" +
                "<fld name=\"Stream Direction\">O</fld>" +
                "<fld name=\"Ruleset Dir\">" + SendToHubStreamName + "</fld>" +
                "<fld name=\"Ruleset File\">rt_" + SendToHubStreamName + ".rsf</fld>" +
                "<fld name=\"Stream Parameters\"></fld>" +
                "<fld name=\"Priority\">0</fld>" +
                "<fld name=\"Processing Rate\">0</fld>" +
                "<fld name=\"App Id\">1</fld>" +
                "<fld name=\"Split Type\">0</fld>" +
                "<fld name=\"Split Rule\"></fld>" +
                "<fld name=\"Instance Name\">1</fld>" +
                "<fld name=\"Schedule Rule\"></fld>" +
                "<fld name=\"Validation Rule\"></fld>" +
                "<fld name=\"Stream Status\"></fld>" +
                "<fld name=\"Stream Category 1\"></fld>" +
                "<fld name=\"Stream Category 2\"></fld>" +
                "<fld name=\"Stream Category 3\"></fld>" +
                "<fld name=\"Interface Type\"></fld>" +
                "<fld name=\"Rule Storage\"></fld>" +
                "<fld name=\"Visibleonly\"></fld>" +
                "<fld name=\"Update Date\"></fld>" +
                "<fld name=\"Update Source\">WELRILOR</fld>" +
                "<fld name=\"Schedule Type\">MC</fld>" +
                "<fld name=\"Description\"></fld>" +
                "</stream>" +
                "<ruleset>/tpe/dynamic/msgcenter/" + SendToHubStreamName + "/rt_" + SendToHubStreamName + ".rsf</ruleset>" +
                "</main_info>" +
                "<rules><rule parentitemname=\"" + SendToHubStreamName + "/rt_" + SendToHubStreamName + ".rsf\">/tpe/dynamic/msgcenter/" + SendToHubStreamName + "/t_" + SendToHubStreamName + ".xml</rule></rules>" +
                "<panels /><overlays /><profiles /><lookups /><others /><datafiles /><includefiles /><autoincludefiles /><xsltfiles /><xsdfiles /><preprocessing_tools /></package>";
            return package;
        }

        private void SetupSpoke_Click_1(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Switches the parent TabItem's selection off and back on. Setting IsSelected to true
        /// while it is already true raises no change, so the toggle is needed to rerun selection
        /// logic. If the parent is anything other than a TabItem, nothing happens.
        /// </summary>
        private void UpdateEnvInfo()
        {
            object Parent = this.Parent;
            if (Parent is TabItem)
            {
                ((TabItem)Parent).IsSelected = false;
                ((TabItem)Parent).IsSelected = true;
            }
        }

        /// <summary>
        /// Finds alias, then the first single quote after it, and returns the text up to the next
        /// quote, unescaped. For data containing MY_TAG EXPRESSION="'abc'" and alias MY_TAG, the
        /// result is abc. A missing alias gives "". The value itself cannot contain a single quote.
        /// </summary>
        private string ParseValue(string data, string alias)
        {
            if (data.IndexOf(alias) == -1)
                return "";
            int posStartValue = data.IndexOf("'", data.IndexOf(alias));
            return ReplaceSpecialXMLSymToChars(data.Substring(posStartValue + 1, data.IndexOf("'", posStartValue + 1) - posStartValue - 1));
        }

        /// <summary>
        /// 3.1 Issue 5
        /// and
        /// 3.0.4 Issue 6
        /// Replacing sybols in the XML for correct parsing
        /// </summary>
        private string ReplaceCharsToSpecialXMLSym(string data)
        {
            // "&" is escaped first; otherwise the "&" inside the "&lt;" and "&gt;" produced below
            // would be escaped a second time.
            if (data.IndexOf("&") > -1)
                data = data.Replace("&", "&amp;");
            // < and > are escaped after &, so the & in each new entity is left alone.
            if (data.IndexOf("<") > -1)
                data = data.Replace("<", "&lt;");
            if (data.IndexOf(">") > -1)
                data = data.Replace(">", "&gt;");
            return data;
        }

        /// <summary>
        /// 3.1 Issue 5
        /// and
        /// 3.0.4 Issue 6
        /// Replacing sybols in the XML for correct parsing
        /// </summary>
        private string ReplaceSpecialXMLSymToChars(string data)
        {
            // Reverses ReplaceCharsToSpecialXMLSym, so a value escaped and then unescaped comes
            // back unchanged. For example, "a&b<c" is stored as "a&amp;b&lt;c" and is read back as
            // "a&b<c".
            if (data.IndexOf("&lt;") > -1)
                data = data.Replace("&lt;", "<");
            if (data.IndexOf("&gt;") > -1)
                data = data.Replace("&gt;", ">");
            // "&amp;" is decoded last so that a stored "&amp;lt;" comes back as the literal "&lt;"
            // and not as "<".
            if (data.IndexOf("&amp;") > -1)
                data = data.Replace("&amp;", "&");
            return data;
        }

        /// <summary>
        /// Collects every stretch of text that starts at :varHubDeliveryStreamName: and runs up to,
        /// but not including, the next &lt;/CODE&gt;. The next search starts at that &lt;/CODE&gt;.
        /// Each marker must be followed by a &lt;/CODE&gt;; otherwise LastPos is -1, the length
        /// goes negative and Substring throws.
        /// </summary>
        List<string> GetHubNodes(string FileData)
        {
            List<String> results = new List<string>();

            int pos = 0;
            int LastPos = 0;
            do
            {
                pos = FileData.IndexOf(":varHubDeliveryStreamName:", LastPos);
                if (pos > -1)
                {
                    LastPos = FileData.IndexOf(@"</CODE>", pos);
                    results.Add(FileData.Substring(pos, LastPos - pos));
                }
            }
            while (pos > -1);

            return results;
        }

        /// <summary>
        /// The spoke marker must match exactly, including the quoting and the lack of a space
        /// before "/&gt;". When it is found, the SetupSpoke button is disabled. Nothing here
        /// enables it again when the marker is absent.
        /// </summary>
        private bool IsSpoke(string FileData)
        {
            if (FileData.IndexOf("<COL TAG=\"W_I2I_IS_SPOKE\" EXPRESSION=\"'YES'\"/>") > -1)
            {
                SetupSpoke.IsEnabled = false;
                return true;
            }
            return false;
        }

        private void SpokeTab_Initialized(object sender, EventArgs e)
        {
            // Loads the file once when the element is initialized, so the form shows current
            // values without a click.
            LoadSpokeInfo();
        }

        private void RefreshHubStatus_Click(object sender, RoutedEventArgs e)
        {
            // LoadSpokeInfo runs synchronously on this thread and sets SpokeStatus itself, so the
            // "Loading..." text is replaced before the handler returns. The button is disabled
            // only for the duration of that call.
            RefreshHubStatus.IsEnabled = false;
            SpokeStatus.Text = "Loading...";
            LoadSpokeInfo();
            RefreshHubStatus.IsEnabled = true;
        }

        /// <summary>
        /// Shows the spoke status and fills the security alias and source map forms from the config
        /// include, so saving writes back what the region holds. A missing include leaves them empty.
        /// </summary>
        public void LoadSpokeInfo()
        {
            try
            {
                // Reads only the config include; files[0] is that single requested entry.
                var files = new FileManager().ReadByList(new List<FileManager.FileInfo> { new FileManager.FileInfo { FileName = "/welrilor-2-0_custom_cm/w_config_custom.inc" } }, FileManager.ProcessMode.AUTO, false, true);
                // Null file content is treated as an empty file, so every marker search below
                // misses and the form shows defaults.
                string data = files[0].FileData ?? "";
                SpokeStatus.Text = IsSpoke(data) ? "This env is setup as Spoke" : "This env is not setup as Spoke";
                // The deserializer returns null when the W_USE_SEC_ALIAS_AS_XREF YES marker is
                // missing. A fresh values object then clears the form fields instead of leaving
                // stale text in them.
                var usaxv = DeserializationUseSecurityAliasAsXREFInfo(data) ?? new UseSecurityAliasAsXREFContainer.UseSecurityAliasAsXREFConrolValues();
                useSecurityAliasAsXREFItem.UseSecAliasAsXREF_ChB.IsChecked = usaxv.UseSecAliasAsXREF;
                useSecurityAliasAsXREFItem.secAliasXREFType_add.Text = usaxv.secAliasXREFType;
                useSecurityAliasAsXREFItem.battingOrder_add.Text = usaxv.battingOrder;
                useSecurityAliasAsXREFItem.securityResolutionOption_add.Text = usaxv.securityResolutionOption;
                loadInHistoryTable_ChB.IsChecked = DeserializationHistoryFlag(data);
                // Existing rows are cleared first, so a refresh does not duplicate the mapping
                // rows.
                SourceMappingItemsContainer.Children.Clear();
                // DeserializationSourceMaps returns null rather than an empty list when no mapping
                // is stored, so the ?? keeps the loop safe to run.
                foreach (SourceMapValues sourceMap in DeserializationSourceMaps(data) ?? new List<SourceMapValues>())
                    SourceMappingItemsContainer.Children.Add(new SourceMappingItem(sourceMap));
            }
            catch (Exception exp)
            {
                // "Fail" is the status string that the save handlers also test for.
                SpokeStatus.Text = "Fail";
                ErrorsManager.ReportException(exp);
            }
        }

        /// <summary>
        /// Returns null unless the YES marker exists; the update and delete code use that null to
        /// mean "no block in the file yet". Because the node returned starts at the type element,
        /// the key's index in it is 0. The start is therefore keyLngth, and the length is the
        /// position of the closing '"/&gt; minus keyLngth. The node W_SEC_ALIAS_XREF_TYPE with
        /// EXPRESSION="'ISIN'" gives ISIN.
        /// </summary>
        UseSecurityAliasAsXREFContainer.UseSecurityAliasAsXREFConrolValues DeserializationUseSecurityAliasAsXREFInfo(string data)
        {
            var securityInformationNode = GetUseSecurityAliasAsXREFNodes(data);

            if (!string.IsNullOrEmpty(securityInformationNode))
            {
                UseSecurityAliasAsXREFContainer.UseSecurityAliasAsXREFConrolValues usaxv = new UseSecurityAliasAsXREFContainer.UseSecurityAliasAsXREFConrolValues();

                usaxv.UseSecAliasAsXREF = true;

                int keyLngth = "<COL TAG=\"W_SEC_ALIAS_XREF_TYPE\" EXPRESSION=\"'".Length;
                usaxv.secAliasXREFType = ReplaceSpecialXMLSymToChars(securityInformationNode.Substring(securityInformationNode.IndexOf("<COL TAG=\"W_SEC_ALIAS_XREF_TYPE\" EXPRESSION=\"'") + keyLngth, securityInformationNode.IndexOf("'\"/>") - keyLngth)); // from the start of the value until the end

                // Both code values are searched in the whole file, not just in the node, so the
                // first occurrence of each variable name anywhere in the file wins.
                usaxv.battingOrder = ParseCodeValue(data, "CONFIG_BATTING_ORDER");
                usaxv.securityResolutionOption = ParseCodeValue(data, "CONFIG_SEC_RES_OPTION");

                return usaxv;

            }
            return null;
        }
        /// <summary>
        /// Skips past the variable name to the ",'" that opens the second argument; the +1 leaves
        /// posStartValue on that quote. From CreateVariable('CONFIG_BATTING_ORDER','A,B'); the
        /// result is A,B, because the value ends only at the next single quote. A missing alias
        /// gives "".
        /// </summary>
        private string ParseCodeValue(string data, string alias)
        {
            if (data.IndexOf(alias) == -1)
                return "";
            int posStartValue = data.IndexOf(",'", data.IndexOf(alias)) + 1;
            return ReplaceSpecialXMLSymToChars(data.Substring(posStartValue + 1, data.IndexOf("'", posStartValue + 1) - posStartValue - 1));
        }

        /// <summary>
        /// Returns the whole W_SEC_ALIAS_XREF_TYPE element including its "/&gt;", but only when the
        /// YES marker is present. Otherwise it returns an empty string. The type element is
        /// searched from the start of the file, not from the marker.
        /// </summary>
        string GetUseSecurityAliasAsXREFNodes(string FileData)
        {
            string result = string.Empty;

            int pos = 0;
            int LastPos = 0;

            pos = FileData.IndexOf("<COL TAG=\"W_USE_SEC_ALIAS_AS_XREF\" EXPRESSION=\"'YES'\"/>");
            if (pos > -1)
            {
                pos = FileData.IndexOf("<COL TAG=\"W_SEC_ALIAS_XREF_TYPE\" EXPRESSION=\"'");
                LastPos = FileData.IndexOf("/>", pos) + 2;
                result = FileData.Substring(pos, LastPos - pos);
            }

            return result;
        }

        /// <summary>
        /// Writes the block between start and end comment markers, which
        /// DeleteUseSecurityAliasAsXREFInfo uses as its bounds. The batting order CODE is always
        /// written before the resolution option CODE. UpdateUseSecurityAliasAsXREFInfo relies on
        /// that order when it counts CODE blocks after the marker. When the flag is off, the result
        /// is an empty string.
        /// </summary>
        string SerializationUseSecurityAliasAsXREFInfo(UseSecurityAliasAsXREFContainer.UseSecurityAliasAsXREFConrolValues usaxv)
        {
            string result = string.Empty;

            if (usaxv.UseSecAliasAsXREF)
            {
                result +=
                    "<!-- UseSecAliasAsXREF-->" + Environment.NewLine +
                    "<COL TAG=\"W_USE_SEC_ALIAS_AS_XREF\" EXPRESSION=\"'YES'\"/>" + Environment.NewLine +
                    "<COL TAG=\"W_SEC_ALIAS_XREF_TYPE\" EXPRESSION=\"'" + ReplaceCharsToSpecialXMLSym(usaxv.secAliasXREFType) + "'\"/>" + Environment.NewLine;

                if (!string.IsNullOrEmpty(usaxv.battingOrder))
                {
                    result += SerializationCodeValue("CONFIG_BATTING_ORDER", usaxv.battingOrder, true);
                }
                if (!string.IsNullOrEmpty(usaxv.securityResolutionOption))
                {
                    result += SerializationCodeValue("CONFIG_SEC_RES_OPTION", usaxv.securityResolutionOption, true);
                }

                result += "<!-- end UseSecAliasAsXREF-->";

                return result;
            }

            return string.Empty;
        }

        /// <summary>
        /// The variable parameter is the variable name and alias is its value; only the value is
        /// escaped. ("CONFIG_BATTING_ORDER", "A&lt;B", false) gives &lt;CODE&gt;, a new line,
        /// CreateVariable('CONFIG_BATTING_ORDER','A&amp;lt;B');, a new line and &lt;/CODE&gt;.
        /// ParseCodeValue reads that back as A&lt;B.
        /// </summary>
        string SerializationCodeValue(string variable, string alias, bool addNewLine)
        {
            string result = "<CODE>" + Environment.NewLine +
                              "CreateVariable('" + variable + "','" + ReplaceCharsToSpecialXMLSym(alias) + "');" + Environment.NewLine +
                            "</CODE>";
            if (addNewLine)
                return result + Environment.NewLine;
            else
                return result;
        }

        /// <summary>
        /// Uses the comment markers as bounds when they exist. Without them, the end is found by
        /// counting CODE blocks from the stored values: two blocks when both are set, one when
        /// either is set, otherwise just the type element. Replace then removes every exact copy of
        /// that text. usaxvTmp must not be null; UpdateUseSecurityAliasAsXREFInfo calls this only
        /// after its null check.
        /// </summary>
        string DeleteUseSecurityAliasAsXREFInfo(string FileData, UseSecurityAliasAsXREFContainer.UseSecurityAliasAsXREFConrolValues usaxvTmp)
        {
            string result = string.Empty;

            int posStart = 0;
            int posEnd = 0;

            if (FileData.IndexOf("<!-- UseSecAliasAsXREF-->") > -1)
                posStart = FileData.IndexOf("<!-- UseSecAliasAsXREF-->");
            else
                posStart = FileData.IndexOf("<COL TAG=\"W_USE_SEC_ALIAS_AS_XREF\" EXPRESSION=\"'YES'\"/>");

            if (posStart > -1)
            {
                if (FileData.IndexOf("<!-- end UseSecAliasAsXREF-->") > -1)
                    posEnd = FileData.IndexOf("<!-- end UseSecAliasAsXREF-->", posStart) + "<!-- end UseSecAliasAsXREF-->".Length;
                else if (!string.IsNullOrEmpty(usaxvTmp.securityResolutionOption) && !string.IsNullOrEmpty(usaxvTmp.battingOrder))
                {
                    posEnd = FileData.IndexOf("</CODE>", posStart) + "</CODE>".Length;
                    posEnd = FileData.IndexOf("</CODE>", posEnd) + "</CODE>".Length;
                }else if (!string.IsNullOrEmpty(usaxvTmp.securityResolutionOption) || !string.IsNullOrEmpty(usaxvTmp.battingOrder))
                {
                    posEnd = FileData.IndexOf("</CODE>", posStart) + "</CODE>".Length;
                }
                else
                {
                    posEnd = FileData.IndexOf("<COL TAG=\"W_SEC_ALIAS_XREF_TYPE\"");
                    posEnd = FileData.IndexOf("/>", posEnd) + 2;
                }
                result = FileData.Substring(posStart, posEnd - posStart);
            }
            if (!string.IsNullOrEmpty(result))
                FileData = FileData.Replace(result, "");

            return FileData;
        }

        string UpdateUseSecurityAliasAsXREFInfo(string FileData, UseSecurityAliasAsXREFContainer.UseSecurityAliasAsXREFConrolValues usaxv, UseSecurityAliasAsXREFContainer.UseSecurityAliasAsXREFConrolValues usaxvTmp)
        {
            // A null usaxvTmp means the file has no YES marker. Appending the serialized block
            // then adds a full block, or nothing at all when the new flag is off.
            if (usaxvTmp == null)
            {
                FileData += SerializationUseSecurityAliasAsXREFInfo(usaxv);
                return FileData;
            }
            else if (!usaxv.UseSecAliasAsXREF)
            {
                return DeleteUseSecurityAliasAsXREFInfo(FileData, usaxvTmp);
            }
            else
            {
                string result = string.Empty;

                int posStart = 0;
                int posEnd = 0;

                // Replacing the key together with the old value changes only the type element's
                // value. An old value of IS becomes ISIN while the closing '"/> stays in place.
                FileData = FileData.Replace("<COL TAG=\"W_SEC_ALIAS_XREF_TYPE\" EXPRESSION=\"'" + ReplaceCharsToSpecialXMLSym(usaxvTmp.secAliasXREFType), "<COL TAG=\"W_SEC_ALIAS_XREF_TYPE\" EXPRESSION=\"'" + ReplaceCharsToSpecialXMLSym(usaxv.secAliasXREFType));

                // The batting order is handled before the resolution option. That way the file
                // already reflects the new batting order when the option code below counts CODE
                // blocks.
                if (!string.IsNullOrEmpty(usaxvTmp.battingOrder))
                {
                    if (!string.IsNullOrEmpty(usaxv.battingOrder))
                    {
                        FileData = FileData.Replace("CreateVariable('CONFIG_BATTING_ORDER','" + ReplaceCharsToSpecialXMLSym(usaxvTmp.battingOrder), "CreateVariable('CONFIG_BATTING_ORDER','" + ReplaceCharsToSpecialXMLSym(usaxv.battingOrder));
                    }
                    else
                    {
                        // The batting order CODE is the first CODE after the marker, because
                        // serialization writes it first, so it is the one removed here.
                        posStart = FileData.IndexOf("<COL TAG=\"W_USE_SEC_ALIAS_AS_XREF\" EXPRESSION=\"'YES'\"/>");
                        posStart = FileData.IndexOf("<CODE>", posStart);
                        posEnd = FileData.IndexOf("</CODE>", posStart) + "</CODE>".Length;
                        FileData = FileData.Remove(posStart, posEnd - posStart);
                    }
                }
                else if (!string.IsNullOrEmpty(usaxv.battingOrder))
                {
                    // A new batting order goes directly after the type element, ahead of any
                    // existing option CODE, which keeps the serialized order.
                    posStart = FileData.IndexOf("<COL TAG=\"W_SEC_ALIAS_XREF_TYPE\"");
                    posStart = FileData.IndexOf("/>", posStart) + 2;
                    FileData = FileData.Insert(posStart, Environment.NewLine + SerializationCodeValue("CONFIG_BATTING_ORDER", usaxv.battingOrder, false));
                }

                if (!string.IsNullOrEmpty(usaxvTmp.securityResolutionOption))
                {
                    if (!string.IsNullOrEmpty(usaxv.securityResolutionOption))
                        FileData = FileData.Replace("CreateVariable('CONFIG_SEC_RES_OPTION','" + ReplaceCharsToSpecialXMLSym(usaxvTmp.securityResolutionOption), "CreateVariable('CONFIG_SEC_RES_OPTION','" + ReplaceCharsToSpecialXMLSym(usaxv.securityResolutionOption));
                    else
                    {
                        // usaxv.battingOrder is the new state, already applied above. Without a
                        // batting order, the option is the first CODE after the marker; with one,
                        // it is the second.
                        posStart = FileData.IndexOf("<COL TAG=\"W_USE_SEC_ALIAS_AS_XREF\" EXPRESSION=\"'YES'\"/>");
                        if (string.IsNullOrEmpty(usaxv.battingOrder))
                        {
                            posStart = FileData.IndexOf("<CODE>", posStart);
                            posEnd = FileData.IndexOf("</CODE>", posStart) + "</CODE>".Length;
                            FileData = FileData.Remove(posStart, posEnd - posStart);
                        }
                        else
                        {
                            posStart = FileData.IndexOf("</CODE>", posStart);
                            posStart = FileData.IndexOf("<CODE>", posStart);
                            posEnd = FileData.IndexOf("</CODE>", posStart) + "</CODE>".Length;
                            FileData = FileData.Remove(posStart, posEnd - posStart);
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(usaxv.securityResolutionOption))
                {
                    // A new option goes after the type element when there is no batting order.
                    // Otherwise it goes after the end of the first CODE, so it follows the batting
                    // order.
                    if (string.IsNullOrEmpty(usaxv.battingOrder))
                    {
                        posStart = FileData.IndexOf("<COL TAG=\"W_SEC_ALIAS_XREF_TYPE\"");
                        posStart = FileData.IndexOf("/>", posStart) + 2;
                        FileData = FileData.Insert(posStart, Environment.NewLine + SerializationCodeValue("CONFIG_SEC_RES_OPTION", usaxv.securityResolutionOption, false));
                    }
                    else
                    {
                        posStart = FileData.IndexOf("<COL TAG=\"W_USE_SEC_ALIAS_AS_XREF\" EXPRESSION=\"'YES'\"/>");
                        posStart = FileData.IndexOf("</CODE>", posStart) + "</CODE>".Length;
                        FileData = FileData.Insert(posStart, Environment.NewLine + SerializationCodeValue("CONFIG_SEC_RES_OPTION", usaxv.securityResolutionOption, false));
                    }
                }

                return FileData;
            }
        }
        /// <summary>
        /// 3.1 Issue 5
        /// and
        /// 3.0.4 Issue 6
        /// Editing Security Resolution settings
        /// </summary>
        private bool EditUseSecurityAliasAsXREFInfo(UseSecurityAliasAsXREFContainer.UseSecurityAliasAsXREFConrolValues usaxv)
        {
            bool result = true;

            FileManager inst = new FileManager();

            List<FileManager.FileInfo> fileInfos = new List<FileManager.FileInfo>() {
                new FileManager.FileInfo() {FileName = "/welrilor-2-0_custom_cm/w_config_custom.inc"}                
            };
            
            try
            {
                // The file is read again at save time, so the edit applies to its current content,
                // not to what LoadSpokeInfo saw.
                fileInfos = inst.ReadByList(fileInfos, FileManager.ProcessMode.AUTO,false,false,false,false);
                var customIncFile = fileInfos[0];

                // Only an entry with the requested name is edited. If the name differs, nothing is
                // written and the method still returns true.
                if (customIncFile.FileName == "/welrilor-2-0_custom_cm/w_config_custom.inc")
                {
                    // The values currently in the file are the baseline that
                    // UpdateUseSecurityAliasAsXREFInfo compares against to decide whether to
                    // insert, replace or remove each part.
                    var usaxvTmp = DeserializationUseSecurityAliasAsXREFInfo(customIncFile.FileData);
                    List<FileManager.FileInfo> fileInfosToBeWritten = new List<FileManager.FileInfo>();
                    fileInfosToBeWritten.Add(new FileManager.FileInfo() { FileName = "/welrilor-2-0_custom_cm/w_config_custom.inc", FileData = UpdateUseSecurityAliasAsXREFInfo(customIncFile.FileData, usaxv, usaxvTmp)});
                    inst.SaveByList(fileInfosToBeWritten, FileManager.ProcessMode.AUTO);
                    SpokeStatus.Text = "This env is setup as Spoke";
                }
            }
            catch (Exception exp)
            {
                SpokeStatus.Text = "Fail";
                ErrorsManager.ReportException(exp);
                result = false;
            }
            return result;
        }

        private void SaveUseSecurityAliasAsXREF_btnClick(object sender, RoutedEventArgs e)
        {
            // The return value of the save is not used; success or failure is seen only through
            // SpokeStatus.
            SpokeStatus.Text = "Loading...";
            ProcessSaveUseSecurityAliasAsXREF();
            // This status text replaces whatever the save set, except "Fail".
            if (SpokeStatus.Text != "Fail")
                SpokeStatus.Text = "This env is setup as Spoke";
        }

        /// <summary>
        /// 3.1 Issue 5
        /// and
        /// 3.0.4 Issue 6
        /// </summary>
        public void ProcessSaveUseSecurityAliasAsXREF()
        {
            var settings = new UseSecurityAliasAsXREFContainer.UseSecurityAliasAsXREFConrolValues();

            // IsChecked is a bool?, and .Value throws if the checkbox holds null instead of true
            // or false.
            settings.UseSecAliasAsXREF = useSecurityAliasAsXREFItem.UseSecAliasAsXREF_ChB.IsChecked.Value;
            settings.secAliasXREFType = useSecurityAliasAsXREFItem.secAliasXREFType_add.Text;
            settings.battingOrder = useSecurityAliasAsXREFItem.battingOrder_add.Text;
            settings.securityResolutionOption = useSecurityAliasAsXREFItem.securityResolutionOption_add.Text;

            // The boolean result is ignored; EditUseSecurityAliasAsXREFInfo reports failure by
            // setting SpokeStatus to "Fail".
            EditUseSecurityAliasAsXREFInfo(settings);
        }

        private void SaveHubSettings_Click(object sender, RoutedEventArgs e)
        {

        }


        private void SaveSourceMap_btn_Click(object sender, RoutedEventArgs e)
        {
            // Same status handling as the security alias save: anything other than "Fail" ends as
            // the spoke text.
            SpokeStatus.Text = "Loading...";
            ProcessSaveSaveSourceMap();
            if (SpokeStatus.Text != "Fail")
                SpokeStatus.Text = "This env is setup as Spoke";
        }

        public void ProcessSaveSaveSourceMap()
        {
            // Walks SourceMapContainer for the StackPanel named SourceMappingItemsContainer. That
            // is the same panel LoadSpokeInfo and AddSource_btn_Click fill. Every child of that
            // panel is cast to SourceMappingItem, so any other child type would throw
            // InvalidCastException.
            List<SourceMapValues> ListsourceMaps = new List<SourceMapValues>();

            foreach (var item in SourceMapContainer.Children)
            {
                if (item is StackPanel)
                {
                    if (((StackPanel)item).Name == "SourceMappingItemsContainer")
                    {
                        foreach (var item1 in ((StackPanel)item).Children)
                        {
                            SourceMapValues sourceMap = new SourceMapValues();
                            sourceMap.extractSourseName = ((SourceMappingItem)item1).ExtractSourseName_tb.Text;
                            sourceMap.loadInHistory = ((SourceMappingItem)item1).loadInHistoryTable_ChB.IsChecked.Value;
                            sourceMap.loadSourceName = ((SourceMappingItem)item1).LoadSourceName_tb.Text;
                            ListsourceMaps.Add(sourceMap);
                        }
                    }
                }
            }
            // An empty panel gives an empty list, and UpdateSourceMapInfo treats that as a request
            // to remove the stored mapping element.
            EditSourceMapInfo(ListsourceMaps);
        }

        private bool EditSourceMapInfo(List<SourceMapValues> sourceMaps)
        {
            bool result = true;

            FileManager inst = new FileManager();

            List<FileManager.FileInfo> fileInfos = new List<FileManager.FileInfo>() {
                new FileManager.FileInfo() {FileName = "/welrilor-2-0_custom_cm/w_config_custom.inc"}
            };

            try
            {
                // Reads the current file so that the history flag and mapping edits are applied to
                // its latest content.
                fileInfos = inst.ReadByList(fileInfos, FileManager.ProcessMode.AUTO, false, false, false, false);

                FileManager.FileInfo customIncFile = fileInfos[0];
                // As in the security alias save, a name mismatch skips the write and leaves the
                // result true.
                if (customIncFile.FileName == "/welrilor-2-0_custom_cm/w_config_custom.inc")
                {
                    List<FileManager.FileInfo> fileInfotForWrite = new List<FileManager.FileInfo>() {
                         new FileManager.FileInfo(){
                             FileName = "/welrilor-2-0_custom_cm/w_config_custom.inc",
                             FileData = UpdateSourceMapInfo(customIncFile.FileData,sourceMaps)
                         }
                    };
                    inst.SaveByList(fileInfotForWrite, FileManager.ProcessMode.AUTO);

                    SpokeStatus.Text = "This env is setup as Spoke";
                }
            }
            catch (Exception exp)
            {
                SpokeStatus.Text = "Fail";
                ErrorsManager.ReportException(exp);
                result = false;
            }
            return result;
        }

        bool DeserializationHistoryFlag(string data)
        {
            // This is an exact text match, the same string that UpdateSourceMapInfo adds and
            // removes.
            if (data.IndexOf("<COL TAG=\"I2I_LOAD_IN_HISTORY\" EXPRESSION=\"'Y'\"/>") > -1)
                return true;
            return false;
        }

        /// <summary>
        /// Cuts out the SOURCE_MAPPING_INFO element up to its first "/&gt;".
        /// ReplaceCharsToSpecialXMLSym writes &gt; in a value as &amp;gt;, so a value cannot end
        /// the element early. The element is then split on "\n", one segment per item. The first
        /// segment still carries the tag prefix, and each later one begins with its "\n"; the
        /// regexes ignore both. Returns null, not an empty list, when nothing was found.
        /// </summary>
        List<SourceMapValues> DeserializationSourceMaps(string data)
        {
            List<SourceMapValues> sourceMaps = new List<SourceMapValues>();

            int pos = 0;
            int LastPos = 0;
            string sampMappingPart = string.Empty;

            pos = data.IndexOf("<COL TAG=\"SOURCE_MAPPING_INFO\" EXPRESSION=\"");
            if (pos > -1)
            {
                LastPos = data.IndexOf("/>", pos);
                sampMappingPart = data.Substring(pos, LastPos - pos + 2);

                for (int curPos = 0; curPos >= 0; curPos = pos)
                {
                    // With two items, the first pass takes text up to the "\n" and the second
                    // takes the rest. There the search gives -1, so curPos becomes -1 and the loop
                    // stops.
                    pos = sampMappingPart.IndexOf("\n", curPos + 1);
                    if (pos > -1)
                        sourceMaps.Add(DeserializationSourceMapInfo(ReplaceSpecialXMLSymToChars(sampMappingPart.Substring(curPos, pos - curPos))));
                    else
                        sourceMaps.Add(DeserializationSourceMapInfo(ReplaceSpecialXMLSymToChars(sampMappingPart.Substring(curPos))));
                }
            }

            if (sourceMaps.Count > 0)
                return sourceMaps;
            return null;
        }

        SourceMapValues DeserializationSourceMapInfo(string data)
        {
            SourceMapValues result = new SourceMapValues();

            List<string> array = new List<string>();

            // \W matches the '|' separator, and [^|]* stops at the next one.
            // "|FROMSOURCENAME|A|TOSOURCENAME|B|FORHISTORYONLY|Y|" therefore yields
            // "FROMSOURCENAME|A" and so on.
            List<string> patterns = new List<string> { "(FROMSOURCENAME\\W[^\\|]*)", "(TOSOURCENAME\\W[^\\|]*)", "(FORHISTORYONLY\\W[^\\|]*)" };

            // Each pattern adds every match it finds in the segment. The indexing below relies on
            // one item per segment, which is how SerializationSourceMapInfo writes them.
            foreach (string pattern in patterns)
            {
                Regex rgx = new Regex(pattern);
                for (Match match = rgx.Match(data); match.Success; match = match.NextMatch())
                {
                    array.Add(match.Groups[1].Value);
                }
            }

            // The indexes assume each field matched exactly once. An empty name still matches,
            // giving an empty value.
            result.extractSourseName = array[0].Split('|')[1];
            result.loadSourceName = array[1].Split('|')[1];
            // Only "Y" counts as true; any other text, such as "N", gives false.
            result.loadInHistory = (array[2].Split('|')[1] == "Y") ? true : false;

            return result;
        }

        /// <summary>
        /// Items are separated by "\n" with none after the last one, which is the separator
        /// DeserializationSourceMaps splits on. A leading NewLine puts the element on its own line
        /// when it is appended. One item A to B with history on gives
        /// EXPRESSION="'|FROMSOURCENAME|A|TOSOURCENAME|B|FORHISTORYONLY|Y|'". The "|" character is
        /// not escaped, so names must not contain it.
        /// </summary>
        string SerializationSourceMapInfo(List<SourceMapValues> sourceMaps)
        {
            string result = Environment.NewLine + "<COL TAG=\"SOURCE_MAPPING_INFO\" EXPRESSION=\"'";
            for (int i = 0; i < sourceMaps.Count; i++)
            {
                result += "|FROMSOURCENAME|" + ReplaceCharsToSpecialXMLSym(sourceMaps[i].extractSourseName);
                result += "|TOSOURCENAME|" + ReplaceCharsToSpecialXMLSym(sourceMaps[i].loadSourceName);
                // Each item ends with "|" so that the FORHISTORYONLY value is bounded for the
                // [^|]* pattern.
                result += "|FORHISTORYONLY|" + ((sourceMaps[i].loadInHistory) ? "Y|" : "N|");

                if (i < sourceMaps.Count - 1)
                    result += "\n";
            }

            result += "'\"/>";

            return result;
        }

        /// <summary>
        /// Reads loadInHistoryTable_ChB directly, so it must run on the UI thread. A history flag
        /// that is missing but checked is appended at the end of the file. One that is present but
        /// unchecked is removed. In any other case the flag is left as it is.
        /// </summary>
        string UpdateSourceMapInfo(string FileData, List<SourceMapValues> sourceMaps)
        {
            string result = string.Empty;

            int pos = FileData.IndexOf("<COL TAG=\"I2I_LOAD_IN_HISTORY\" EXPRESSION=\"'Y'\"/>");
            int LastPos = 0;
            string sampMappingPart = string.Empty;

            if (pos == -1 && loadInHistoryTable_ChB.IsChecked.Value)
            {
                // <COL TAG="I2I_LOAD_IN_HISTORY" EXPRESSION="'Y'"/>
                FileData += ("<COL TAG=\"I2I_LOAD_IN_HISTORY\" EXPRESSION=\"'Y'\"/>");
            }
            else if(pos > -1 && !loadInHistoryTable_ChB.IsChecked.Value)
            {
                LastPos = FileData.IndexOf("/>", pos);
                FileData = FileData.Remove(pos, LastPos - pos + 2);
            }
            // With no mappings, an existing element is removed and nothing is added. With
            // mappings, any old element is removed and a new one is appended at the end of the
            // file, so the element moves to the end on every save.
            pos = FileData.IndexOf("<COL TAG=\"SOURCE_MAPPING_INFO\" EXPRESSION=\"");
            if (sourceMaps == null || sourceMaps.Count == 0)
            {
               if (pos > -1)
               {

                    LastPos = FileData.IndexOf("/>", pos);
                    FileData = FileData.Remove(pos, LastPos - pos + 2);
                    return FileData;
                }
            }
            else
            {
                if (pos == -1)
                {
                    FileData += SerializationSourceMapInfo(sourceMaps);
                    return FileData;
                }
                LastPos = FileData.IndexOf("/>", pos);
                FileData = FileData.Remove(pos, LastPos - pos + 2);
                FileData += SerializationSourceMapInfo(sourceMaps);
            }
            return FileData;
        }

        private void AddSource_btn_Click(object sender, RoutedEventArgs e)
        {
            // The new row goes into the panel that ProcessSaveSaveSourceMap reads. It reaches the
            // file only on the next Save Source Map click.
            SourceMappingItemsContainer.Children.Add(new SourceMappingItem(null));
        }
    }
}
