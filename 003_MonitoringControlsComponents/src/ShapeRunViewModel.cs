/*
 * Holds the state behind a WPF run-wizard view: a list of tables whose first entry, "Parameters",
 * carries one default row per parameter key, followed by one table per feed. ParseData reads flat
 * text made of colon-separated key/value pairs, grouped by "120::" markers, and builds one feed
 * table per group from the row template in MakeRowCollection. GetExportData writes the tables back
 * in the same shape. Each feed row looks up its default row by key in TableList[0], so DefaultView
 * must have filled that table before any feed is built. Property setters raise PropertyChanged so
 * bindings refresh.
 */
using MonitoringControls.Components;
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;

namespace MonitoringControls.Components
{
    /// <summary>
    /// Besides TableList, it keeps three strings shared by every feed: the workflow name, the
    /// output system id and the process name.
    /// </summary>
    internal class ShapeRunViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field left public; assigning it directly skips the change notification that the
        /// TableList setter raises.
        /// </summary>
        public ObservableCollection<RunWizardItemBase> _tableList;
        /// <summary>
        /// Index 0 is expected to be the DefaultRunWizardItem built by DefaultView, because
        /// MakeRowCollection reads defaults from TableList[0]; ParseData appends feed tables after
        /// it.
        /// </summary>
        public ObservableCollection<RunWizardItemBase> TableList
        {
            get { return _tableList; }
            set { _tableList = value; NotifyPropertyChanged("TableList"); }
        }

        /// <summary>
        /// Filled from the PROFILEDWORKFLOW pair in ParseData and written first by GetExportData.
        /// </summary>
        public string _workflowName;        
        public string WorkflowName
        {
            get { return _workflowName; }
            set
            {
                _workflowName = value;
                NotifyPropertyChanged("WorkflowName");
            }
        }

        /// <summary>
        /// One value for the whole view model: ParseData keeps the last OUTPUTSYSTEMID read across
        /// all feeds, and GetExportData writes this same value into every feed.
        /// </summary>
        public string _outputSystemId;
        public string OutputSystemID
        {
            get { return _outputSystemId; }
            set { _outputSystemId = value; NotifyPropertyChanged("OutputSystemID"); }
        }

        /// <summary>
        /// Shared like OutputSystemID: the last PROCESSNAME parsed wins, and the same value is
        /// exported for every feed.
        /// </summary>
        public string _processName;
        public string ProcessName
        {
            get { return _processName; }
            set { _processName = value; NotifyPropertyChanged("ProcessName"); }
        }

        /// <summary>
        /// Filling the defaults here lets MakeRowCollection and ParseData index TableList[0] on a
        /// fresh instance.
        /// </summary>
        public ShapeRunViewModel()
        {
            DefaultView();
        }

        /// <summary>
        /// Resets TableList to a new collection holding only the "Parameters" table, which drops
        /// any feeds that ParseData added earlier. The new list is assigned through the property,
        /// so bindings are notified.
        /// </summary>
        public void DefaultView()
        {
            // The keys and their order here must match the keys MakeRowCollection looks up; a key
            // missing from this list leaves that feed row's DefItem null.
            ObservableCollection<RowItemBase> temp = new ObservableCollection<RowItemBase>();
            RowItemBase row = new DefaultRowItem
            {
                Key = "Client"
            };
            temp.Add(row);
            row = new DefaultRowItem
            {
                Key = "FeedType"
            };
            temp.Add(row);
            row = new DefaultRowItem
            {
                Key = "BusinessCalendarName"
            };
            temp.Add(row);
            row = new DefaultRowItem
            {
                Key = "FeedOrder"
            };
            temp.Add(row);
            row = new DefaultRowItem
            {
                Key = "SourceValue"
            };
            temp.Add(row);
            row = new DefaultRowItem
            {
                Key = "FieldLayout"
            };
            temp.Add(row);
            row = new DefaultRowItem
            {
                Key = "FundType"
            };
            temp.Add(row);
            row = new DefaultRowItem
            {
                Key = "FundIds"
            };
            temp.Add(row);
            // The date-selection row and the three date rows below are the only defaults set
            // enabled and visible; the others keep whatever DefaultRowItem defaults to.
            row = new DefaultRowItem
            {
                Key = "DateSelectionType",
                IsEnabled = true,
                Visibility = Visibility.Visible
            };
            temp.Add(row);
            // Date keys get DefaultDateRowItem, which MakeRowCollection casts to when it links its
            // DateRowItem rows.
            row = new DefaultDateRowItem
            {
                Key = "EffectiveDate",
                IsEnabled = true,
                Visibility = Visibility.Visible
            };
            temp.Add(row);
            row = new DefaultDateRowItem
            {
                Key = "FromDate",
                IsEnabled = true,
                Visibility = Visibility.Visible
            };
            temp.Add(row);
            row = new DefaultDateRowItem
            {
                Key = "ToDate",
                IsEnabled = true,
                Visibility = Visibility.Visible
            };
            temp.Add(row);
            row = new DefaultRowItem
            {
                Key = "Header"
            };
            temp.Add(row);
            row = new DefaultRowItem
            {
                Key = "QueryProfileName"
            };
            temp.Add(row);
            row = new DefaultRowItem
            {
                Key = "WhereClause"
            };
            temp.Add(row);
            // Flag keys use DefaultCheckBoxItem; MakeRowCollection casts these to DefaultRowItem,
            // so the link holds only if that cast succeeds.
            row = new DefaultCheckBoxItem
            {
                Key = "ApplyFilePrefix"
            };
            temp.Add(row);
            row = new DefaultRowItem
            {
                Key = "FilePrefixDev"
            };
            temp.Add(row);
            row = new DefaultRowItem
            {
                Key = "FilePrefixTest"
            };
            temp.Add(row);
            row = new DefaultRowItem
            {
                Key = "FilePrefixQa"
            };
            temp.Add(row);
            row = new DefaultRowItem
            {
                Key = "FilePrefixProd"
            };
            temp.Add(row);
            row = new DefaultRowItem
            {
                Key = "OutputFileName"
            };
            temp.Add(row);
            row = new DefaultRowItem
            {
                Key = "OutputFileNameDev"
            };
            temp.Add(row);
            row = new DefaultRowItem
            {
                Key = "OutputFileNameTest"
            };
            temp.Add(row);
            row = new DefaultRowItem
            {
                Key = "OutputFileNameQa"
            };
            temp.Add(row);
            row = new DefaultRowItem
            {
                Key = "OutputFileNameProd"
            };
            temp.Add(row);
            row = new DefaultRowItem
            {
                Key = "AccountTranslationSource"
            };
            temp.Add(row);
            row = new DefaultRowItem
            {
                Key = "AccountTranslationType"
            };
            temp.Add(row);
            row = new DefaultCheckBoxItem
            {
                Key = "ApplyAccountTranslation"
            };
            temp.Add(row);
            row = new DefaultCheckBoxItem
            {
                Key = "ApplyHeader"
            };
            temp.Add(row);
            row = new DefaultRowItem
            {
                Key = "LedgerProfileTotalFund"
            };
            temp.Add(row);
            row = new DefaultRowItem
            {
                Key = "LedgerProfileClass"
            };
            temp.Add(row);
            row = new DefaultRowItem
            {
                Key = "LedgerProfileSector"
            };
            temp.Add(row);
            // A single "Parameters" entry holds all default rows as its Value.
            TableList = new ObservableCollection<RunWizardItemBase>();
            TableList.Add(new DefaultRunWizardItem
            {
                Key = "Parameters",
                Value = temp
            });
        }

        /// <summary>
        /// Builds a fresh, unlinked set of 32 rows for one feed, in the same key order as
        /// DefaultView. Each row's DefItem is the first default row in TableList[0] whose key
        /// matches ignoring case, or null when no row matches or the cast fails. Row types decide
        /// parsing and export: CheckBoxRowItem is read and written as Y/N, DateRowItem as yyyyMMdd,
        /// and the rest as raw text.
        /// </summary>
        public ObservableCollection<RowItemBase> MakeRowCollection()
        {
            ObservableCollection<RowItemBase> temp = new ObservableCollection<RowItemBase>();
            // Lookup is linear over the default rows for every key, so building one feed costs
            // about 32 × 32 key comparisons.
            RowItemBase row = new RowItemBase
            {
                Key = "Client",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("Client", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            row = new RowItemBase
            {
                Key = "FeedType",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("FeedType", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            row = new RowItemBase
            {
                Key = "BusinessCalendarName",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("BusinessCalendarName", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            row = new RowItemBase
            {
                Key = "FeedOrder",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("FeedOrder", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            row = new RowItemBase
            {
                Key = "SourceValue",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("SourceValue", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            row = new RowItemBase
            {
                Key = "FieldLayout",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("FieldLayout", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            row = new RowItemBase
            {
                Key = "FundType",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("FundType", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            row = new RowItemBase
            {
                Key = "FundIds",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("FundIds", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            // Only the date-selection row and the three date rows set Visibility here; the other
            // rows keep their type's default.
            row = new RowItemBase
            {
                Key = "DateSelectionType",
                Visibility = Visibility.Visible,
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("DateSelectionType", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            // Date rows are DateRowItem so that ParseData turns yyyyMMdd into yyyy/MM/dd and
            // GetExportData turns it back.
            row = new DateRowItem
            {
                Key = "EffectiveDate",
                Visibility = Visibility.Visible,
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("EffectiveDate", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultDateRowItem
            };
            temp.Add(row);
            row = new DateRowItem
            {
                Key = "FromDate",
                Visibility = Visibility.Visible,
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("FromDate", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultDateRowItem
            };
            temp.Add(row);
            row = new DateRowItem
            {
                Key = "ToDate",
                Visibility = Visibility.Visible,
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("ToDate", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultDateRowItem
            };
            temp.Add(row);
            row = new RowItemBase
            {
                Key = "Header",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("Header", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            row = new RowItemBase
            {
                Key = "QueryProfileName",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("QueryProfileName", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            row = new RowItemBase
            {
                Key = "WhereClause",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("WhereClause", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            // Flag rows are CheckBoxRowItem so that their value travels as BoolValue and is
            // exported as Y or N.
            row = new CheckBoxRowItem
            {
                Key = "ApplyFilePrefix",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("ApplyFilePrefix", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            row = new RowItemBase
            {
                Key = "FilePrefixDev",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("FilePrefixDev", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            row = new RowItemBase
            {
                Key = "FilePrefixTest",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("FilePrefixTest", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            row = new RowItemBase
            {
                Key = "FilePrefixQa",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("FilePrefixQa", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            row = new RowItemBase
            {
                Key = "FilePrefixProd",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("FilePrefixProd", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            row = new RowItemBase
            {
                Key = "OutputFileName",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("OutputFileName", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            row = new RowItemBase
            {
                Key = "OutputFileNameDev",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("OutputFileNameDev", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            row = new RowItemBase
            {
                Key = "OutputFileNameTest",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("OutputFileNameTest", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            row = new RowItemBase
            {
                Key = "OutputFileNameQa",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("OutputFileNameQa", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            row = new RowItemBase
            {
                Key = "OutputFileNameProd",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("OutputFileNameProd", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            row = new RowItemBase
            {
                Key = "AccountTranslationSource",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("AccountTranslationSource", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            row = new RowItemBase
            {
                Key = "AccountTranslationType",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("AccountTranslationType", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            row = new CheckBoxRowItem
            {
                Key = "ApplyAccountTranslation",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("ApplyAccountTranslation", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            row = new CheckBoxRowItem
            {
                Key = "ApplyHeader",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("ApplyHeader", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            row = new RowItemBase
            {
                Key = "LedgerProfileTotalFund",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("LedgerProfileTotalFund", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            row = new RowItemBase
            {
                Key = "LedgerProfileClass",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("LedgerProfileClass", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            row = new RowItemBase
            {
                Key = "LedgerProfileSector",
                DefItem = TableList[0].Value.Where(x => x.Key.Equals("LedgerProfileSector", StringComparison.OrdinalIgnoreCase)).FirstOrDefault() as DefaultRowItem
            };
            temp.Add(row);
            return temp;
        }

        /// <summary>
        /// Adds feed tables to TableList without clearing earlier feeds, so calling it twice
        /// duplicates them unless DefaultView runs in between. Example:
        /// "120::PROFILEDWORKFLOW:WF1:120::A_1_FEEDTYPE:A:A_1_FEEDORDER:1:" sets WorkflowName to
        /// "WF1" and appends one table keyed "Feed 1" with FeedType "A" and FeedOrder "1".
        /// </summary>
        public void ParseData(string data)
        {            
            // Splitting on the marker yields an empty first piece when the text starts with
            // "120::"; the loop skips empty pieces.
            string[] feedStrArr = data.Split(new string[] { "120::" }, StringSplitOptions.None);

            // Parsing is abandoned when no default table or no default rows exist, since every
            // feed row would have nothing to link to.
            var defRunWizard = TableList.Where(x => x is DefaultRunWizardItem).FirstOrDefault();
            if (defRunWizard == null || defRunWizard.Value.Count == 0) return;

            if (feedStrArr.Count() > 0)
            {
                foreach (string txt in feedStrArr)
                {
                    // Within a group, tokens alternate key then value: even indices are keys, and
                    // the odd index after each key is its value. A trailing colon leaves an empty
                    // last token.
                    string[] tempArr = txt.Split(':');
                    if (tempArr.Count() == 0 || string.IsNullOrEmpty(txt))
                    {
                        continue;
                    }

                    // The workflow group is recognised by substring, so any group whose text
                    // contains PROFILEDWORKFLOW is read only for the workflow name and never
                    // becomes a feed.
                    if (txt.Contains("PROFILEDWORKFLOW"))
                    {
                        // In the example, "PROFILEDWORKFLOW:WF1:" splits to three tokens; i=0
                        // matches and takes "WF1", and i=2 is the empty tail.
                        for (int i = 0; i < tempArr.Length; i += 2)
                        {
                            if (tempArr[i].Equals("PROFILEDWORKFLOW", StringComparison.OrdinalIgnoreCase))
                            {
                                WorkflowName = tempArr[i + 1];
                            }
                        }
                    }
                    else
                    {
                        // Every feed group gets its own row set, so edits to one feed's rows leave
                        // the others unchanged.
                        ObservableCollection<RowItemBase> temp = MakeRowCollection();
                        string feedType = "";
                        string feedOrder = "";
                        // feedType and feedOrder stay empty when their keys are absent; the table
                        // is then keyed "Feed " with empty feed fields.
                        for (int i = 0; i < tempArr.Length; i += 2)
                        {
                            // Empty keys, such as the trailing token, and keys equal to "120" are
                            // skipped without being matched or read.
                            if (!string.IsNullOrEmpty(tempArr[i]) && !tempArr[i].Equals("120"))
                            {
                                RowItemBase eObj;
                                // A key ending in APPLYHEADER also ends with "Header", and the
                                // Header row comes first in the list, so a plain suffix match
                                // would fill Header instead. This branch sends it to the row whose
                                // key ends with APPLYHEADER.
                                if (tempArr[i].EndsWith("APPLYHEADER", StringComparison.OrdinalIgnoreCase))
                                    eObj = temp.Where(x => x.Key.EndsWith("APPLYHEADER", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                                else
                                    eObj = temp.Where(x => tempArr[i].EndsWith(x.Key, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                                // Keys are matched by suffix, so the "feedType_feedOrder_" prefix
                                // written by GetExportData is ignored. Keys that match no row,
                                // such as OUTPUTSYSTEMID and PROCESSNAME, leave eObj null and are
                                // only handled below.
                                if (eObj != null)
                                {
                                    // Only a value of "Y", in any case, sets a flag; any other
                                    // text clears it.
                                    if (eObj is CheckBoxRowItem)
                                        eObj.BoolValue = tempArr[i + 1].Equals("Y", StringComparison.OrdinalIgnoreCase) ? true : false;
                                    else if (eObj is DateRowItem)
                                    {                                        
                                        DateTime dt = default(DateTime);
                                        try
                                        {
                                            // Expects exactly eight digits in yyyyMMdd order,
                                            // which are stored as yyyy/MM/dd. A null format
                                            // provider means the current culture is used.
                                            dt = DateTime.ParseExact(tempArr[i + 1], "yyyyMMdd", null);
                                            eObj.Value = dt.ToString("yyyy/MM/dd");
                                        }
                                        catch
                                        {
                                            // An unparseable date is kept as the text that was
                                            // read.
                                            eObj.Value = tempArr[i + 1];
                                        }
                                    }
                                    else eObj.Value = tempArr[i + 1];
                                }

                                // These checks run for every key, whether or not a row matched, so
                                // one pair can both fill a row and set a shared field. For
                                // example, "A_1_FEEDTYPE" fills the FeedType row and also sets
                                // feedType.
                                if (tempArr[i].EndsWith("OUTPUTSYSTEMID", StringComparison.OrdinalIgnoreCase))
                                {                                  
                                        OutputSystemID = tempArr[i + 1];                                   
                                }
                                if (tempArr[i].EndsWith("PROCESSNAME", StringComparison.OrdinalIgnoreCase))
                                {
                                    ProcessName = tempArr[i + 1];
                                }
                                // feedType and feedOrder are kept apart from the rows because they
                                // name the table and are copied onto the RunWizardItem.
                                if (tempArr[i].EndsWith("FEEDTYPE", StringComparison.OrdinalIgnoreCase))
                                {
                                    feedType = tempArr[i + 1];
                                }
                                if (tempArr[i].EndsWith("FEEDORDER", StringComparison.OrdinalIgnoreCase))
                                {
                                    feedOrder = tempArr[i + 1];
                                }

                            }
                        }
                        // Appending to the ObservableCollection raises its CollectionChanged, so a
                        // bound list shows the new feed.
                        if (temp.Count > 0)
                        {
                            TableList.Add(new RunWizardItem
                            {
                                Key = "Feed " + feedOrder,
                                Value = temp,
                                FeedType = feedType,
                                FeedOrder = feedOrder
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged for TableList without replacing it, so bindings re-read the
        /// collection after changes made in place.
        /// </summary>
        public void RefreshView()
        {            
            NotifyPropertyChanged("TableList");           
        }

        /// <summary>
        /// Output mirrors the format ParseData reads: the workflow group first, then one "120::"
        /// group per feed table. Example with WorkflowName "WF1", one feed of type "A" and order
        /// "1", OutputSystemID "S" and ProcessName "P":
        /// "120::PROFILEDWORKFLOW:WF1:120::A_1_OUTPUTSYSTEMID:S:A_1_PROCESSNAME:P:A_1_CLIENT:…:".
        /// Every pair ends with a colon.
        /// </summary>
        public string GetExportData()
        {
            string tempStr = "120::PROFILEDWORKFLOW:" + WorkflowName + ":";            

            foreach (RunWizardItemBase feedItem in TableList)
            {
                string feedType = "";
                string feedOrder = "";

                // The "Parameters" defaults are never exported; only feed tables are.
                if (feedItem is DefaultRunWizardItem) continue;

                // Each feed starts its own group, matching the split that ParseData uses.
                tempStr = tempStr + "120::";

                // A table that is neither the default nor a RunWizardItem is still exported, but
                // with empty type and order, which gives keys like "__CLIENT".
                if (feedItem is RunWizardItem)
                {
                    feedOrder = (feedItem as RunWizardItem).FeedOrder;
                    feedType = (feedItem as RunWizardItem).FeedType;
                }

                // The shared OutputSystemID and ProcessName are written into each feed, so on
                // re-import the same values are read back from every group.
                tempStr = tempStr + feedType + "_" + feedOrder + "_OUTPUTSYSTEMID" + ":" + OutputSystemID + ":";
                tempStr = tempStr + feedType + "_" + feedOrder + "_PROCESSNAME" + ":" + ProcessName + ":";

                // Rows are written in collection order with upper-cased keys; ParseData matches
                // keys ignoring case, so the round trip still finds each row.
                foreach (RowItemBase item in feedItem.Value)
                {
                    // A flag is written as Y when true and N otherwise, which ParseData reads back
                    // through its "Y" test.
                    if (item is CheckBoxRowItem)
                        tempStr = tempStr + feedType + "_" + feedOrder + "_" + item.Key.ToUpper() + ":" + (item.BoolValue ? "Y" : "N") + ":";
                    else if (item is DateRowItem)
                    {
                        try
                        {
                            // DateTime.Parse uses the current culture, turning a stored yyyy/MM/dd
                            // value back into yyyyMMdd.
                            string dateStr = DateTime.Parse(item.Value).ToString("yyyyMMdd");
                            tempStr = tempStr + feedType + "_" + feedOrder + "_" + item.Key.ToUpper() + ":" + dateStr + ":";
                        }
                        catch
                        {
                            // A value that does not parse as a date, including an empty one, is
                            // written as it stands, as the parse side does.
                            tempStr = tempStr + feedType + "_" + feedOrder + "_" + item.Key.ToUpper() + ":" + item.Value + ":";
                        }
                    }
                    else
                    {
                        // A null Value concatenates as empty text, giving "KEY::" in the output.
                        tempStr = tempStr + feedType + "_" + feedOrder + "_" + item.Key.ToUpper() + ":" + item.Value + ":";
                    }
                }
            }
            return tempStr;
        }

        /// <summary>
        /// Raised by every property setter above and by RefreshView.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Sends the given property name to any subscribers, and does nothing when none are
        /// attached.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }    
}
