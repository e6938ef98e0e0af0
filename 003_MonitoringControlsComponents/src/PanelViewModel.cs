/*
 * Builds the row list that a settings panel binds to, either from a colon-delimited string, from a
 * serialized panel read by PanelSerializer, or from a fixed default layout. ParseData cuts the
 * string into blocks at each "120::" marker, reads each block as alternating key and value tokens,
 * and turns every pair into a typed row (text, lookup, check box or calendar) placed in a group.
 * The constructor runs ParseData on the embedded string tst, so every new instance starts with
 * rows already built. Each way of loading replaces the whole Rows collection and raises
 * PropertyChanged for "Rows" so bound views reload. GetExportData hands the current rows back to
 * PanelSerializer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using SolmeNex.Controls;
using SolmeNex.Serialization;

namespace MonitoringControls.Components
{
    [DataContract]
    internal class PanelViewModel : INotifyPropertyChanged
    {

        /// <summary>
        /// Public backing field for Rows; assigning it directly skips the change notification that
        /// the Rows setter raises.
        /// </summary>
        public ObservableCollection<PanelRowBase> _rows;

        /// <summary>
        /// Rows is the only member marked for data-contract serialization, so the embedded string
        /// and the event are not part of the contract.
        /// </summary>
        [DataMember]
        public ObservableCollection<PanelRowBase> Rows
        {
            get
            {
                return this._rows;
            }
            set
            {
                // Replacing the collection, rather than clearing it, is what every loader does, so
                // a bound view must react to the "Rows" notification instead of collection-changed
                // events on an old instance.
                this._rows = value;
                this.NotifyPropertyChanged("Rows");
            }
        }

        #region test string
        /// <summary>
        /// Colon-delimited input read by the constructor; its layout is the one ParseData expects:
        /// blocks that begin with "120::", each holding key:value pairs and ending in a colon.
        /// </summary>
        private readonly string tst = @"120::PROFILEDWORKFLOW:MyTestWorkflow:120::OUTPUTSYSTEMID:TEST:PROCESSNAME:GPSNAVALL:CLIENT:GPSTEST:FEEDTYPE:NAV:BUSINESSCALENDARNAME:G_CORP_NYSE:FEEDORDER:2:SOURCEVALUE:STARDIRECT:FIELDLAYOUT:ANACCDDTNV9EXEYSYTYUN8:FUNDTYPE:Entity:FUNDIDS:385,390:DATESELECTIONTYPE:Daily:EFFECTIVEDATE:20131121:FROMDATE:20131121:TODATE:20131121:HEADER:FT ANACCDDTNV9EXEYSYTYUN8:QUERYPROFILENAME:tab-whmultinav:APPLYFILEPREFIX:Y:FILEPREFIXDEV:PREFIXDEV_:FILEPREFIXTEST:PREFIXTEST_:FILEPREFIXQA:PREFIXQA_:FILEPREFIXPROD:PREFIXPROD_:OUTPUTFILENAME:GPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):OUTPUTFILENAMEDEV:DEVGPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):OUTPUTFILENAMETEST:TESTGPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):OUTPUTFILENAMEQA:QAGPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):OUTPUTFILENAMEPROD:PRODGPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):APPLYACCOUNTTRANSLATION:N:APPLYHEADER:Y:120::OUTPUTSYSTEMID:TEST:PROCESSNAME:GPSNAVALL:CLIENT:GPSTEST:FEEDTYPE:NAV:BUSINESSCALENDARNAME:G_CORP_NYSE:FEEDORDER:1:SOURCEVALUE:STARDIRECT:FIELDLAYOUT:9EACANCDDTN8NVXEYSYTYU:FUNDTYPE:Entity:FUNDIDS:385,390:DATESELECTIONTYPE:Daily:EFFECTIVEDATE:20131121:FROMDATE:20131121:TODATE:20131121:HEADER:FT 9EACANCDDTN8NVXEYSYTYU:QUERYPROFILENAME:tab-whmultinav:APPLYFILEPREFIX:Y:FILEPREFIXDEV:PREFIXDEV_:FILEPREFIXTEST:PREFIXTEST_:FILEPREFIXQA:PREFIXQA_:FILEPREFIXPROD:PREFIXPROD_:OUTPUTFILENAME:GPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):OUTPUTFILENAMEDEV:DEVGPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):OUTPUTFILENAMETEST:TESTGPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):OUTPUTFILENAMEQA:QAGPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):OUTPUTFILENAMEPROD:PRODGPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):APPLYACCOUNTTRANSLATION:N:APPLYHEADER:Y:120::OUTPUTSYSTEMID:TEST:PROCESSNAME:GPSNAVALL:CLIENT:GPSTEST:FEEDTYPE:NAV:BUSINESSCALENDARNAME:G_CORP_NYSE:FEEDORDER:3:SOURCEVALUE:STARDIRECT:FIELDLAYOUT:ANDTNVAC:FUNDTYPE:Entity:FUNDIDS:385,390:DATESELECTIONTYPE:Daily:EFFECTIVEDATE:20131121:FROMDATE:20131121:TODATE:20131121:HEADER:FT ANDTNVAC:QUERYPROFILENAME:tab-whmultinav:APPLYFILEPREFIX:Y:FILEPREFIXDEV:PREFIXDEV_:FILEPREFIXTEST:PREFIXTEST_:FILEPREFIXQA:PREFIXQA_:FILEPREFIXPROD:PREFIXPROD_:OUTPUTFILENAME:GPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):OUTPUTFILENAMEDEV:DEVGPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):OUTPUTFILENAMETEST:TESTGPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):OUTPUTFILENAMEQA:QAGPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):OUTPUTFILENAMEPROD:PRODGPSNAVALL_PBIA01.BIA.JMB00NDM.TRN(+1):APPLYACCOUNTTRANSLATION:N:APPLYHEADER:Y:";
        #endregion

        /// <summary>
        /// Construction parses tst and then raises the "Rows" notification. No handler can be
        /// attached yet at that point, so only the notification raised inside the setter and
        /// RefreshView's call have no effect here.
        /// </summary>
        public PanelViewModel()
        {
            ParseData(tst);
            RefreshView();
        }

        /// <summary>
        /// Replaces any parsed rows with seven fixed rows: three in "Global Settings" and four in
        /// "Feed Example". None of them has a DefaultValue set.
        /// </summary>
        public void DefaultView()
        {
            Rows = new ObservableCollection<PanelRowBase>();
            Rows.Add(new PanelTextItem
            {
                TagName = "WorkflowName",
                Type = "Text",
                Group = "Global Settings",
                Settings = new PanelSettings
                {
                    IsValueRequired = false
                }
            });
            Rows.Add(new PanelLookupItem
            {
                TagName = "OutputSystemId",
                Type = "Lookup",
                Group = "Global Settings",
                Settings = new PanelSettings
                {
                    IsValueRequired = false
                }
            });
            Rows.Add(new PanelLookupItem
            {
                TagName = "ProcessName",
                Type = "Lookup",
                Group = "Global Settings",
                Settings = new PanelSettings
                {
                    IsValueRequired = true
                }
            });

            Rows.Add(new PanelTextItem
            {
                TagName = "tag4",
                Type = "Text",
                Group = "Feed Example",
                Settings = new PanelSettings
                {
                    IsValueRequired = false
                }
            });
            Rows.Add(new PanelCheckBoxItem
            {
                TagName = "tag5",
                Type = "CheckBox",
                Group = "Feed Example",
                Settings = new PanelSettings
                {
                    IsValueRequired = true
                }
            });
            // Only the list row sets a Status value.
            Rows.Add(new PanelListItem
            {
                TagName = "tag6",
                Type = "List",
                Group = "Feed Example",
                Status = "Some test status",
                Settings = new PanelSettings
                {
                    IsValueRequired = false
                }
            });
            Rows.Add(new PanelDateTimeItem
            {
                TagName = "tag7",
                Type = "Calendar",
                Group = "Feed Example",
                Settings = new PanelSettings
                {
                    IsValueRequired = true
                }
            });
            RefreshView();
        }

        /// <summary>
        /// Turns the delimited string into rows. Blocks with a PROFILEDWORKFLOW key yield a single
        /// workflow row, and every other block becomes a numbered feed group.
        /// </summary>
        public void ParseData(string data)
        {
            // Splitting at "120::" leaves an empty first element when the string starts with the
            // marker; that element is skipped below.
            string[] nodes = data.Split(new[] { "120::" }, StringSplitOptions.None);
            // string.Split always returns at least one element, so this branch always runs and the
            // previous rows are always discarded.
            if (nodes.Count() > 0)
            {
                Rows = new ObservableCollection<PanelRowBase>();
                // Feed counter used in the group name. It advances only for blocks that are not
                // workflow blocks, so a workflow block followed by three feed blocks gives Feed1,
                // Feed2 and Feed3, numbered in the order the blocks appear.
                int i = 1;
                foreach (string node in nodes)
	            {
                    if (string.IsNullOrEmpty(node)) continue;
		            // A block such as "A:1:B:2:" splits into five tokens; the last one is empty
		            // because of the trailing colon.
		            string[] tags = node.Split(':');
                    Dictionary<string, string> kvp = new Dictionary<string, string>();

                    // Stopping at Length - 1 reads tokens in pairs and drops an unpaired last
                    // token. For the five tokens above, k takes 0 and 2, giving A=1 and B=2. A key
                    // that repeats inside one block makes Dictionary.Add throw.
                    for (int k = 0; k < tags.Length - 1; k += 2)
                    {
                        kvp.Add(tags[k], tags[k + 1]);
                    }

                    //Change dictionary to StringComparer.OrdinalIgnoreCase for case insensitive comparison
                    kvp = new Dictionary<string, string>(kvp, StringComparer.OrdinalIgnoreCase);
                    
                    // A block that holds only one token produces no pairs and is skipped without
                    // advancing the feed counter.
                    if(kvp.Count == 0) continue;
                    
                    if (kvp.Keys.Contains("PROFILEDWORKFLOW"))
                    {
                        string workflowName = "";

                        if (kvp.TryGetValue("PROFILEDWORKFLOW", out workflowName)) 
                        {
	                        Rows.Add(new PanelTextItem
                            {
                                TagName = "WorkflowName",
                                Type = "Text",
                                Group = "Global Settings",
                                DefaultValue = workflowName,
                                Settings = new PanelSettings
                                {
                                    IsValueRequired = true,
                                    IsNotHidden = false
                                }
                            });
                        }

                    }
                    else
                    {
                        // The Rows.All check means only the first feed block that carries
                        // OUTPUTSYSTEMID adds the shared lookup row. Later blocks' values for it
                        // are ignored. On an empty Rows the check is true.
                        if (kvp.Keys.Contains("OUTPUTSYSTEMID") && Rows.All(x => !x.TagName.Equals("OutputSystemId")))
                        {
                            string outputsystemid = "";

	                        if (kvp.TryGetValue("OUTPUTSYSTEMID", out outputsystemid)) 
	                        {
	                            Rows.Add(new PanelLookupItem
                                {
                                    TagName = "OutputSystemId",
                                    Type = "Lookup",
                                    Group = "Global Settings",
                                    DefaultValue = outputsystemid,
                                    Settings = new PanelSettings
                                    {
                                        IsValueRequired = true
                                    }
                                });
	                        }
                            
                        }

                        // ProcessName follows the same first-block-wins rule as OutputSystemId.
                        if (kvp.Keys.Contains("PROCESSNAME") && Rows.All(x => !x.TagName.Equals("ProcessName")))
	                    {
                            string processname = "";

	                        if (kvp.TryGetValue("PROCESSNAME", out processname)) 
	                        {
	                            Rows.Add(new PanelLookupItem
                                {
                                    TagName = "ProcessName",
                                    Type = "Lookup",
                                    Group = "Global Settings",
                                    DefaultValue = processname,
                                    Settings = new PanelSettings
                                    {
                                        IsValueRequired = true
                                    }
                                });
	                        }
	                    }

                        foreach (KeyValuePair<string,string> kvpv in kvp)
                        {
                            // Contains is a substring test, so any key that includes either name
                            // is left out of the feed group, not only the exact keys that fed the
                            // shared lookup rows.
                            if (kvpv.Key.Contains("PROCESSNAME") || kvpv.Key.Contains("OUTPUTSYSTEMID"))
                            {
                                continue;
                            }
                            else if (!kvpv.Key.Equals("120"))
                            {
                                // Keys starting with "Apply", in any letter case, become check
                                // boxes that are checked only when the value is exactly "Y". Both
                                // "N" and "y" give false.
                                if (kvpv.Key.StartsWith("Apply", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    Rows.Add(new PanelCheckBoxItem
                                    {
                                        TagName = kvpv.Key,
                                        DefaultValue = kvpv.Value.Equals("Y") ? true : false,
                                        Type = "CheckBox",
                                        Group = "Feed" + i,
                                        Settings = new PanelSettings
                                        {
                                            IsValueRequired = true
                                        }
                                    });
                                }
                                else if (kvpv.Key.EndsWith("DATE"))
                                {
                                    Rows.Add(new PanelDateTimeItem
                                    {
                                        TagName = kvpv.Key,
                                        DefaultValue = kvpv.Value,
                                        Type = "Calendar",
                                        Group = "Feed" + i,
                                        Settings = new PanelSettings
                                        {
                                            IsValueRequired = true
                                        }
                                    });
                                }
                                else
                                {
                                    // Every remaining key becomes an optional text row holding the
                                    // raw value.
                                    Rows.Add(new PanelTextItem
                                    {
                                        TagName = kvpv.Key,
                                        DefaultValue = kvpv.Value,
                                        Type = "Text",
                                        Group = "Feed" + i,
                                        Settings = new PanelSettings
                                        {
                                            IsValueRequired = false
                                        }
                                    });
                                }
                            }
                            
                        }
                       
                        // Runs for each feed block, so the next one lands in the next numbered
                        // group.
                        i += 1;
                    }


	            }
                
            }
            // Raises the notification a second time after the setter already raised it, even when
            // no row was added.
            RefreshView();
        }

        /// <summary>
        /// Replaces the rows with whatever PanelSerializer builds from the string. That result is
        /// assigned as is, and the rows are not parsed or checked here.
        /// </summary>
        public void ParseFile(string data)
        {
            Rows = PanelSerializer.DeserializePanel(data);
            RefreshView();
        }

        /// <summary>
        /// Raises the "Rows" notification without changing anything. It lets views reload after
        /// rows were edited in place.
        /// </summary>
        public void RefreshView()
        {
            NotifyPropertyChanged("Rows");
        }

        /// <summary>
        /// Gets export data.
        /// </summary>
        /// <returns>The serialized panel rows</returns>
        public string GetExportData()
        {

            // Serializes the live Rows collection, so the output reflects any edits made to the
            // rows after loading.
            string jsonstring = PanelSerializer.SerializePanel(Rows);

            return jsonstring;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            // With no handler attached the notification does nothing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }

}
