/*
 * Builds named groups of extract filter descriptors. Each group is a dictionary that maps a lookup
 * key to an ExtractFilter holding a display name, the parameter name, an input kind and, for Combo
 * inputs, a Values list of allowed choices. Each group is a static getter on the nested
 * ExtractFilters struct and builds a new dictionary on every call, so callers share no state and
 * call order does not matter. ValueSelectionType supplies the input kinds these descriptors use.
 */
using SolmeNex;
using System;
using System.Collections.Generic;

namespace SolmeNex.DataExchange {
    public static partial class ExtractManager {

        private partial struct ExtractFilters {

            /// <summary>
            /// Pairs a Combo for the selection type, whose Values include EntityID, EntityList,
            /// ProcessCenter and EntityComposite, with a free-text field for the selection value.
            /// They are separate entries, so nothing here checks that the value fits the chosen
            /// type.
            /// </summary>
            public static Dictionary<string, ExtractManager.ExtractFilter> Entity {
                get {
                    // The collection initializer calls Add for each entry, so a repeated key would
                    // throw ArgumentException when the getter runs rather than fail at compile
                    // time.
                    Dictionary<string, ExtractManager.ExtractFilter> _retValue = new Dictionary<string, ExtractManager.ExtractFilter>() {
                        { "entityselectiontype", new ExtractManager.ExtractFilter(){ Name = "Entity Selection Type", Parameter = "entityselectiontype", Type = ExtractManager.ValueSelectionType.Combo, Values = new List<string>() { "", "EntityID", "EntityList", "ProcessCenter", "EntityComposite" } } },
                        { "entityselectionvalue", new ExtractManager.ExtractFilter(){ Name = "Entity Selection Value", Parameter = "entityselectionvalue", Type = ExtractManager.ValueSelectionType.Text } }
                    };

                    // Every get creates a new dictionary and new filter objects, so a caller can
                    // add, remove or edit entries without changing what the next caller receives,
                    // at the cost of an allocation on each access.
                    return _retValue;
                }
            }
            /// <summary>
            /// The onlyheld Combo limits input to its Values list, which includes Y and N. The
            /// three source filters are plain Text, so any list format they accept is decided by
            /// whatever reads those parameters.
            /// </summary>
            public static Dictionary<string, ExtractManager.ExtractFilter> Held {
                get {
                    Dictionary<string, ExtractManager.ExtractFilter> _retValue = new Dictionary<string, ExtractManager.ExtractFilter>() {
                        { "onlyheld", new ExtractManager.ExtractFilter(){ Name = "Only Held", Parameter = "onlyheld", Type = ExtractManager.ValueSelectionType.Combo, Values = new List<string>() { "", "Y","N" } } },
                        { "heldpositionsources", new ExtractManager.ExtractFilter(){ Name = "Held Position Sources", Parameter = "heldpositionsources", Type = ExtractManager.ValueSelectionType.Text } },
                        { "heldcashsources", new ExtractManager.ExtractFilter(){ Name = "Held Cash Sources", Parameter = "heldcashsources", Type = ExtractManager.ValueSelectionType.Text } },
                        { "heldcorporatesources", new ExtractManager.ExtractFilter(){ Name = "Held Corporate Sources", Parameter = "heldcorporatesources", Type = ExtractManager.ValueSelectionType.Text } }
                    };

                    return _retValue;
                }
            }
            /// <summary>
            /// Nine Text filters, each stored under a key equal to its Parameter, so in this group
            /// the lookup key and the parameter name sent onward are the same string.
            /// </summary>
            public static Dictionary<string, ExtractManager.ExtractFilter> SMF {
                get {
                    Dictionary<string, ExtractManager.ExtractFilter> _retValue = new Dictionary<string, ExtractManager.ExtractFilter>() {
                        { "securityalias", new ExtractManager.ExtractFilter(){ Name = "Security Alias", Parameter = "securityalias", Type = ExtractManager.ValueSelectionType.Text } },
                        { "primaryassetid", new ExtractManager.ExtractFilter(){ Name = "Primary Asset ID", Parameter = "primaryassetid", Type = ExtractManager.ValueSelectionType.Text } },
                        { "processingsecuritytype", new ExtractManager.ExtractFilter(){ Name = "Processing Security Type", Parameter = "processingsecuritytype", Type = ExtractManager.ValueSelectionType.Text } },
                        { "securitytype", new ExtractManager.ExtractFilter(){ Name = "Security Type", Parameter = "securitytype", Type = ExtractManager.ValueSelectionType.Text } },
                        { "investmenttype", new ExtractManager.ExtractFilter(){ Name = "Investment Type", Parameter = "investmenttype", Type = ExtractManager.ValueSelectionType.Text} },
                        { "releasestatus", new ExtractManager.ExtractFilter(){ Name = "Release Status", Parameter = "releasestatus", Type = ExtractManager.ValueSelectionType.Text } },
                        { "ticker", new ExtractManager.ExtractFilter(){ Name = "Ticker", Parameter = "ticker", Type = ExtractManager.ValueSelectionType.Text } },
                        { "xrefid", new ExtractManager.ExtractFilter(){ Name = "Xref ID", Parameter = "xrefid", Type = ExtractManager.ValueSelectionType.Text } },
                        { "xrefidtype", new ExtractManager.ExtractFilter(){ Name = "Xref ID Type", Parameter = "xrefidtype", Type = ExtractManager.ValueSelectionType.Text } }
                    };

                    return _retValue;
                }
            }

            /// <summary>
            /// A one-entry group holding a single Combo whose Values include Y and N.
            /// </summary>
            public static Dictionary<string, ExtractManager.ExtractFilter> HistoryOnly {
                get {
                    Dictionary<string, ExtractManager.ExtractFilter> _retValue = new Dictionary<string, ExtractManager.ExtractFilter>() {
                        { "historyonlyflag", new ExtractManager.ExtractFilter(){ Name = "History Only Flag", Parameter = "historyonlyflag", Type = ExtractManager.ValueSelectionType.Combo, Values = new List<string>() { "", "Y","N" } } }
                    };

                    return _retValue;
                }
            }

            /// <summary>
            /// Both the key and the Parameter are the mixed-case string DeltaBased. The dictionary
            /// uses the default case-sensitive string comparer, so looking up deltabased would not
            /// find this entry.
            /// </summary>
            public static Dictionary<string, ExtractManager.ExtractFilter> DeltaBased {
                get {
                    Dictionary<string, ExtractManager.ExtractFilter> _retValue = new Dictionary<string, ExtractManager.ExtractFilter>() {
                        { "DeltaBased", new ExtractManager.ExtractFilter(){ Name = "Delta Based", Parameter = "DeltaBased", Type = ExtractManager.ValueSelectionType.Combo, Values = new List<string>() { "", "Y","N" } } }
                    };

                    return _retValue;
                }
            }

            /// <summary>
            /// In this group the keys and parameters differ. The entry stored under groupbybroker
            /// sends Parameter GroupBy, and queryprofilename sends QueryProfileName, so code must
            /// read Parameter and not reuse the key. queryprofilename is also the only filter in
            /// this file that sets a DefaultValue, defaultprofile.
            /// </summary>
            public static Dictionary<string, ExtractManager.ExtractFilter> GroupByBroker {
                get {

                    Dictionary<string, ExtractManager.ExtractFilter> _retValue = new Dictionary<string, ExtractManager.ExtractFilter>() {
                        { "groupbybroker", new ExtractManager.ExtractFilter(){ Name = "Group By Broker", Parameter = "GroupBy", Type = ExtractManager.ValueSelectionType.Combo, Values = new List<string>() { "", "Y","N" } } },
                        { "queryprofilename", new ExtractManager.ExtractFilter(){ Name = "Profile Name", Parameter = "QueryProfileName", Type = ExtractManager.ValueSelectionType.Text, DefaultValue = "defaultprofile" } }
                    };

                    return _retValue;
                }
            }

            /// <summary>
            /// Two Text filters, for data sources and a source name, each keyed by its own
            /// Parameter string.
            /// </summary>
            public static Dictionary<string, ExtractManager.ExtractFilter> Sources {
                get {

                    Dictionary<string, ExtractManager.ExtractFilter> _retValue = new Dictionary<string, ExtractManager.ExtractFilter>() {
                        { "datasources", new ExtractManager.ExtractFilter(){ Name = "Data Sources", Parameter = "datasources", Type = ExtractManager.ValueSelectionType.Text} },
                        { "sourcename", new ExtractManager.ExtractFilter(){ Name = "Source Name", Parameter = "sourcename", Type = ExtractManager.ValueSelectionType.Text } }
                    };

                    return _retValue;
                }
            }

            /// <summary>
            /// Keys here are mixed case and equal their Parameter values, so a lookup must use the
            /// exact casing, for example AddSecurityAliasAsXREF.
            /// </summary>
            public static Dictionary<string, ExtractManager.ExtractFilter> XrefFields {
                get {
                    Dictionary<string, ExtractManager.ExtractFilter> _retValue = new Dictionary<string, ExtractManager.ExtractFilter>() {
                        { "AddSecurityAliasAsXREF", new ExtractManager.ExtractFilter(){ Name = "Add Security Alias As XREF", Parameter = "AddSecurityAliasAsXREF", Type = ExtractManager.ValueSelectionType.Text } },
                        { "TypeSecurityAliasAsXREF", new ExtractManager.ExtractFilter(){ Name = "Type Security Alias As XREF", Parameter = "TypeSecurityAliasAsXREF", Type = ExtractManager.ValueSelectionType.Text } }
                    };

                    return _retValue;
                }

            }

            /// <summary>
            /// Seven Text filters covering user, account, group, role and center attributes. Code
            /// that needs the name sent onward should read Parameter rather than rely on the key
            /// string.
            /// </summary>
            public static Dictionary<string, ExtractManager.ExtractFilter> User {
                get {
                    Dictionary<string, ExtractManager.ExtractFilter> _retValue = new Dictionary<string, ExtractManager.ExtractFilter>() {
                        { "userid", new ExtractManager.ExtractFilter(){ Name = "User ID", Parameter = "userid", Type = ExtractManager.ValueSelectionType.Text } },
                        { "accountstate", new ExtractManager.ExtractFilter(){ Name = "Account State", Parameter = "accountstate", Type = ExtractManager.ValueSelectionType.Text } },
                        { "businessgroupname", new ExtractManager.ExtractFilter(){ Name = "Business Group Name", Parameter = "businessgroupname", Type = ExtractManager.ValueSelectionType.Text } },
                        { "usergroupname", new ExtractManager.ExtractFilter(){ Name = "User Group Name", Parameter = "usergroupname", Type = ExtractManager.ValueSelectionType.Text } },
                        { "centerrolename", new ExtractManager.ExtractFilter(){ Name = "Center Role Name", Parameter = "centerrolename", Type = ExtractManager.ValueSelectionType.Text } },
                        { "centercode", new ExtractManager.ExtractFilter(){ Name = "Center Code", Parameter = "centercode", Type = ExtractManager.ValueSelectionType.Text } },
                        { "pacerolename ", new ExtractManager.ExtractFilter(){ Name = "Pace Role Name", Parameter = "pacerolename", Type = ExtractManager.ValueSelectionType.Text } }
                    };

                    return _retValue;
                }
            }

        }

        /// <summary>
        /// Text is for free entry and Combo for a choice among the filter's Values list. In the
        /// groups above, only Combo entries fill Values.
        /// </summary>
        public enum ValueSelectionType {
            Text,
            Date,
            Combo
        }
        /// <summary>
        /// Declared public inside ExtractManager rather than in the private ExtractFilters struct,
        /// so code outside the class can name its two members.
        /// </summary>
        public enum ExtractResponseFormat {
            EagleDBMLResult,
            TagValue
        }
    }

}
