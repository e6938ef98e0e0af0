/*
 * Defines the types that describe extracts and their filters, plus a loader that reads an XML
 * metadata document into a static cache keyed by object name. GetMetaData reads a folder through
 * FileManager and keeps the bind files from its first entry. It parses the main metadata file,
 * inlines the other bind files into it, and turns each crudMetaInfo element into MetaInfo,
 * Operation, Method and MethodParameter values, with ParseMethodParameter handling the innermost
 * level. Each ExtractFilters member builds a fresh dictionary of ExtractFilter entries on every
 * access. The members that take heldMode replace their three effective-date filters with a single
 * held effective date filter.
 */
using SolmeNex.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Xceed.Wpf.DataGrid;

namespace SolmeNex.DataExchange
{
    public static partial class ExtractManager
    {
        /// <summary>
        /// Nested static holder for the metadata loader and the value types it fills; all of its
        /// state lives in the static cache below, so it is shared across every caller in the
        /// process.
        /// </summary>
        public static class WelriLorMetadata
        {
            /// <summary>
            /// Relative folder path handed to FileManager.ReadFolderByList as the only entry of its
            /// folder list; the trailing bind segment matches the \bind folder filter applied to
            /// the unzipped entries.
            /// </summary>
            private const string EML_METADATA_FOLDER = "/../../metadata/bind/";
            /// <summary>
            /// Name of the root metadata file inside the bind folder; it is compared
            /// case-insensitively, so "WELRILOR_META.XML" would also be found.
            /// </summary>
            private const string EML_METADATA_MAIN = "welrilor_meta.xml";
            /// <summary>
            /// Cache of parsed metadata by objectName text; it stays null until the first
            /// crudMetaInfo with an objectName is parsed, and nothing shown here clears or replaces
            /// it, so entries accumulate across calls.
            /// </summary>
            private static Dictionary<string, MetaInfo> _metaInfoCache;

            /// <summary>
            /// Per-object record built by GetMetaData; because it is a struct, a copy is stored in
            /// the cache, but its Operations list is a reference and is shared by every copy.
            /// </summary>
            private struct MetaInfo
            {
                public string ObjectName;
                public string WorkflowName;
                public string WorkflowOperationType;
                public List<Operation> Operations;
            }

            /// <summary>
            /// Parses the metadata and merges every object it finds into _metaInfoCache, reporting
            /// success as a bool rather than throwing. The steps run in order: read folder, unzip
            /// and filter, locate the main file, parse it, expand includes, then walk the
            /// crudMetaInfo elements. Any exception at any step is swallowed and turns into false,
            /// but entries already written to the cache before the failure stay there.
            /// </summary>
            private static bool GetMetaData()
            {
                // A new FileManager is created per call; no instance is kept between calls.
                FileManager fm = new FileManager();

                try
                {
                    // The folder list holds only the metadata folder; the two string arguments are
                    // passed through to FileManager unchanged.
                    var folder =
                        fm.ReadFolderByList(new List<string> {EML_METADATA_FOLDER}, "EisPath", "FilesOnly");
                    // An empty result means there is nothing to unzip, so the method returns false
                    // without touching the cache; only folder[0] is used when more entries come
                    // back.
                    if (folder.Count == 0) return false;

                    // The unzip runs once here, but the Where is deferred, so binFiles re-filters
                    // that result each time it is enumerated by All, First and ToDictionary below.
                    // Both the folder name and the suffix are lower-cased, so a folder ending in
                    // "\Bind" still matches, while one ending in "/bind" with a forward slash does
                    // not.
                    var binFiles = Utils.UnzipBinaryFileToList(folder[0].BinaryFileData)
                        .Where(f => f.FileFolder.ToLower().EndsWith(@"\bind"));
                    // Returns false when no bind file carries the main file name; this check also
                    // guarantees the First call below has a match and cannot throw.
                    if (binFiles.All(f => f.FileName.ToLower() != EML_METADATA_MAIN.ToLower())) return false;

                    // When several bind files share the main name in different case, the first one
                    // in unzip order is used.
                    FileManager.FileInfo metaFile = binFiles
                        .First(f => f.FileName.ToLower() == EML_METADATA_MAIN.ToLower());

                    // FileData is parsed as XML text; malformed content throws and is turned into
                    // false by the catch.
                    var xDoc = XDocument.Parse(metaFile.FileData);
                    // Every bind file is offered to ReplaceXIncludes keyed by its bare file name,
                    // with the directory stripped by Path.GetFileName. Two bind files with the
                    // same bare name make ToDictionary throw ArgumentException, which the catch
                    // turns into false. The main file is in this dictionary too.
                    xDoc.ReplaceXIncludes(1000, binFiles.ToDictionary(p => Path.GetFileName(p.FileName), p => p.FileData));

                    // The descendant axis finds crudMetaInfo elements at any depth, including
                    // those brought in by the include expansion above.
                    var metaInfo = xDoc.XPathSelectElements("//crudMetaInfo");
                    foreach (var mi in metaInfo)
                    {
                        // The objectName child is the cache key; a crudMetaInfo without one is
                        // skipped entirely, along with its operations.
                        var objectName = mi.XPathSelectElement("objectName");
                        if (objectName != null)
                        {
                            // The Operations list is created up front, so a cached entry always
                            // has a non-null list even when no operation elements exist.
                            var mis = new MetaInfo { ObjectName = objectName.Value, Operations = new List<Operation>() };

                            // WorkflowName and WorkflowOperationType come from children of a
                            // workflowName element and stay null when those children are missing.
                            var workflowName = mi.XPathSelectElement("workflowName/name");
                            if (workflowName != null)
                            {
                                mis.WorkflowName = workflowName.Value;
                            }

                            var workflowOperationType = mi.XPathSelectElement("workflowName/operationType");
                            if (workflowOperationType != null)
                            {
                                mis.WorkflowOperationType = workflowOperationType.Value;
                            }


                            // Only the four direct child elements with these exact, case-sensitive
                            // names become operations, in document order; any other child element
                            // is ignored. The names carry no namespace prefix, so elements in a
                            // namespace are not matched.
                            var operations = mi.XPathSelectElements(
                                "*[self::createOperation or self::updateOperation or self::deleteOperation or self::readOperation]");
                            if (operations != null)
                            {
                                foreach (var o in operations)
                                {
                                    // Operation is a struct that is copied into mis.Operations on
                                    // Add, so its OperationType must be set before that Add; its
                                    // Methods list is a reference, so methods added to it still
                                    // show through the stored copy.
                                    var opers = new Operation { Methods = new List<Method>() };
                                    // The XPath above admits only these four local names, so one
                                    // case always applies and OperationType never keeps its
                                    // Undefined default here.
                                    switch (o.Name.LocalName)
                                    {
                                        case "readOperation":
                                            opers.OperationType = OperationType.ReadOperation;
                                            break;
                                        case "createOperation":
                                            opers.OperationType = OperationType.CreateOperation;
                                            break;
                                        case "updateOperation":
                                            opers.OperationType = OperationType.UpdateOperation;
                                            break;
                                        case "deleteOperation":
                                            opers.OperationType = OperationType.DeleteOperation;
                                            break;
                                    }
                                    // Only direct method children are read; several methods per
                                    // operation are kept in document order.
                                    var methods = o.XPathSelectElements("method");
                                    if (methods != null)
                                    {
                                        foreach (var m in methods)
                                        {
                                            // Method is also a struct copied into opers.Methods on
                                            // Add, so every field below has to be filled before
                                            // that Add.
                                            var method = new Method { MethodParameters = new List<MethodParameter>() };
                                            var main = m.Attribute("main");
                                            // The main attribute is trimmed and upper-cased before
                                            // comparison, so "y" and " Y " give true, while "yes",
                                            // an empty value or a missing attribute give false.
                                            method.Main = main != null && main.Value.Trim().ToUpper() == "Y";
                                            var id = m.Attribute("id");
                                            if (id != null)
                                            {
                                                method.Id = id.Value;
                                            }
                                            var name = m.XPathSelectElement("name");
                                            if (name != null)
                                            {
                                                method.Name = name.Value;
                                            }
                                            var operationType = m.XPathSelectElement("operationType");
                                            if (operationType != null)
                                            {
                                                // Enum.TryParse here is case-sensitive and accepts
                                                // names or numbers. "StoredProcedure" gives
                                                // StoredProcedure and "3" gives API.
                                                // "storedprocedure" fails and sets the field to its
                                                // default Bind, which is also the value when the
                                                // element is missing. A numeric string outside the
                                                // enum, such as "9", still parses and stores an
                                                // unnamed value.
                                                Enum.TryParse(operationType.Value, out method.OperationType);
                                            }
                                            var bind = m.XPathSelectElement("bind");
                                            if (bind != null)
                                            {
                                                method.Bind = bind.Value;
                                            }

                                            // The descendant axis collects methodParameter
                                            // elements nested at any depth under the method, in
                                            // document order, not only its direct children.
                                            var methodParameters = m.XPathSelectElements(".//methodParameter");
                                            if (methodParameters != null)
                                            {
                                                foreach (var mp in methodParameters)
                                                {
                                                    MethodParameter methodParameter = ParseMethodParameter(mp);
                                                    // Parameters whose element attribute is missing or
                                                    // empty are dropped, so Element is non-empty for
                                                    // every stored parameter.
                                                    if (!string.IsNullOrEmpty(methodParameter.Element))
                                                    {
                                                        method.MethodParameters.Add(methodParameter);
                                                    }
                                                }
                                            }

                                            // Adds a copy of the finished method; all its fields
                                            // and its parameter list are already in place at this
                                            // point.
                                            opers.Methods.Add(method);
                                        }
                                    }

                                    // Adds the operation after its methods are collected; an
                                    // operation with no method children is still stored, with an
                                    // empty Methods list.
                                    mis.Operations.Add(opers);
                                }
                            }

                            // The cache is created lazily on the first object with an objectName,
                            // so a document with none leaves it null and the method returns false.
                            if (_metaInfoCache == null)
                            {
                                _metaInfoCache = new Dictionary<string, MetaInfo>();
                            }
                            // The indexer overwrites, so a later crudMetaInfo with the same
                            // objectName text, in this call or a later one, replaces the earlier
                            // entry instead of throwing.
                            _metaInfoCache[objectName.Value] = mis;
                        }
                    }
                }
                catch
                {
                    // Any exception from reading, unzipping, parsing, include expansion or
                    // duplicate bind file names ends here; objects cached before the exception are
                    // kept.
                    return false;
                }

                // The result reports whether the cache exists at all, not whether this call added
                // anything, so after one successful call a later call that finds no objects still
                // returns true.
                return _metaInfoCache != null;
            }

            /// <summary>
            /// Copies the optional fields of one methodParameter element into a new
            /// MethodParameter; missing fields keep their defaults, null for strings and 0 for Tag.
            /// Element and Type are read from attributes, and the remaining fields from child
            /// elements of the same names.
            /// </summary>
            private static MethodParameter ParseMethodParameter(XElement methodParameterNode)
            {
                MethodParameter methodParameterDescription = new MethodParameter();
                // A missing element attribute leaves Element null, which makes GetMetaData drop
                // the parameter.
                var element = methodParameterNode.Attribute("element");
                if (element != null)
                {
                    methodParameterDescription.Element = element.Value;
                }
                var type = methodParameterNode.Attribute("type");
                if (type != null)
                {
                    methodParameterDescription.Type = type.Value;
                }
                var dbField = methodParameterNode.XPathSelectElement("dbField");
                if (dbField != null)
                {
                    methodParameterDescription.DbField = dbField.Value;
                }
                var tag = methodParameterNode.XPathSelectElement("tag");
                if (tag != null)
                {
                    // int.TryParse writes 0 on failure, so "12" gives 12, while "abc", " " or a
                    // value beyond Int32 range gives 0, the same as a missing tag element.
                    int.TryParse(tag.Value, out methodParameterDescription.Tag);
                }
                var spParamName = methodParameterNode.XPathSelectElement("spParamName");
                if (spParamName != null)
                {
                    methodParameterDescription.SpParamName = spParamName.Value;
                }
                var cursorColumnName = methodParameterNode.XPathSelectElement("cursorColumnName");
                if (cursorColumnName != null)
                {
                    methodParameterDescription.CursorColumnName = cursorColumnName.Value;
                }

                // The processingPreferredElement child is copied as raw text without trimming,
                // like the other child elements.
                var processingPreferredElement = methodParameterNode.XPathSelectElement("processingPreferredElement");
                if (processingPreferredElement != null)
                {
                    methodParameterDescription.ProcessingPreferredElement = processingPreferredElement.Value;
                }

                return methodParameterDescription;
            }

            /// <summary>
            /// Undefined is the zero value, so a default Operation reports Undefined until
            /// GetMetaData sets one of the four named kinds from the element name.
            /// </summary>
            public enum OperationType
            {
                Undefined,
                ReadOperation,
                CreateOperation,
                UpdateOperation,
                DeleteOperation
            }

            /// <summary>
            /// Bind is the zero value and is therefore what a Method gets when its operationType
            /// text is missing or fails to parse.
            /// </summary>
            public enum MethodOperationType
            {
                Bind,
                Panel,
                StoredProcedure,
                API,
                Stream,
                SQL
            }

            /// <summary>
            /// One create, read, update or delete block of an object together with the methods
            /// listed under it.
            /// </summary>
            public struct Operation
            {
                public OperationType OperationType;
                public List<Method> Methods;
            }

            /// <summary>
            /// One method entry: Main comes from the main attribute, Id from the id attribute, and
            /// Name, OperationType and Bind from child elements.
            /// </summary>
            public struct Method
            {
                public bool Main;
                public string Id;
                public string Name;
                public MethodOperationType OperationType;
                public string Bind;
                public List<MethodParameter> MethodParameters;
            }

            /// <summary>
            /// Field values of one methodParameter element; Element is the only field GetMetaData
            /// requires to be non-empty.
            /// </summary>
            public struct MethodParameter
            {
                public string Element;
                public string Type;
                public string DbField;
                public int Tag;
                public string SpParamName;
                public string ProcessingPreferredElement;
                public string CursorColumnName;
            }

            public static List<MethodParameter> GetParameters(string objectType, OperationType operationType = OperationType.Undefined)
            {
                return null;
            }
        }

        /// <summary>
        /// Describes one filter an extract can take: Name is the display text, Parameter the name
        /// sent with the request, and Type the selection kind.
        /// </summary>
        public class ExtractFilter
        {
            public string Name;
            public string Parameter;
            public string DefaultValue;
            public ValueSelectionType Type;
            /// <summary>
            /// Filters are editable unless a caller sets this to false; none of the built-in sets
            /// below change it.
            /// </summary>
            public bool IsEditable = true;
            /// <summary>
            /// Values stays null unless set; none of the built-in sets below fill it or
            /// DefaultValue.
            /// </summary>
            public List<string> Values;
        }

        /// <summary>
        /// Describes one extract; MinVersion is a System.Version and stays null unless a caller
        /// sets it.
        /// </summary>
        public class Extract
        {
            public string Name;
            public string ObjectType;
            public string FeedType;
            public ExtractResponseFormat ResponseFormat;
            /// <summary>
            /// A list of dictionaries, so several filter sets can be attached side by side; keys
            /// only need to be unique within one dictionary, which matters because several sets
            /// share keys such as heldeffectivedate.
            /// </summary>
            public List<Dictionary<string, ExtractFilter>> Filters;
            public string UsedInclude;

            public Version MinVersion;
        }

        private partial struct ExtractFilters
        {
            #region V1 Extract Filters

            /// <summary>
            /// Expression-bodied, so every read builds a new dictionary and new ExtractFilter
            /// objects, and a caller may change the result without affecting other callers. This is
            /// the only shown set that uses the Text type instead of Date.
            /// </summary>
            public static Dictionary<string, ExtractFilter> Common => new Dictionary<string, ExtractFilter>
            {
                {"maxrows", new ExtractFilter {Name = "Max Records", Parameter = "maxrows", Type = ValueSelectionType.Text}}
            };

            /// <summary>
            /// Six date filters whose keys equal their Parameter values: an exact update date, a
            /// from and to pair around it, and the same three for effective date.
            /// </summary>
            public static Dictionary<string, ExtractFilter> Date => new Dictionary<string, ExtractFilter>()
            {
                {
                    "updatedate", new ExtractFilter
                    {
                        Name = "Update Date", Parameter = "updatedate",
                        Type = ValueSelectionType.Date
                    }
                },
                {
                    "todate", new ExtractFilter
                    {
                        Name = "To Update Date", Parameter = "todate",
                        Type = ValueSelectionType.Date
                    }
                },
                {
                    "fromdate",
                    new ExtractFilter
                    {
                        Name = "From Update Date", Parameter = "fromdate",
                        Type = ValueSelectionType.Date
                    }
                },
                {
                    "effectivedate",
                    new ExtractFilter
                    {
                        Name = "Effective Date", Parameter = "effectivedate",
                        Type = ValueSelectionType.Date
                    }
                },
                {
                    "fromeffectivedate",
                    new ExtractFilter
                    {
                        Name = "From Effective Date", Parameter = "fromeffectivedate",
                        Type = ValueSelectionType.Date
                    }
                },
                {
                    "toeffectivedate",
                    new ExtractFilter
                    {
                        Name = "To Effective Date", Parameter = "toeffectivedate",
                        Type = ValueSelectionType.Date
                    }
                }
            };
            /// <summary>
            /// Three release date filters, exact, to and from; keys equal their Parameter values,
            /// and a new dictionary is built on every read.
            /// </summary>
            public static Dictionary<string, ExtractFilter> ReleaseDate => new Dictionary<string, ExtractFilter>
                {
                    {
                        "releasedate", new ExtractFilter
                        {
                            Name = "Release Date", Parameter = "releasedate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "toreleasedate", new ExtractFilter
                        {
                            Name = "To Release Date", Parameter = "toreleasedate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "fromreleasedate",
                        new ExtractFilter
                        {
                            Name = "From Release Date", Parameter = "fromreleasedate",
                            Type = ValueSelectionType.Date
                        }
                    }
                };
            
            /// <summary>
            /// Accounting date trio keyed by Parameter name; dictionary order follows the
            /// initializer, here exact, from, then to.
            /// </summary>
            public static Dictionary<string, ExtractFilter> AccountingDate => new Dictionary<string, ExtractFilter>
                {
                    {
                        "accountingdate", new ExtractFilter
                        {
                            Name = "Accounting Date", Parameter = "accountingdate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "fromaccountingdate",
                        new ExtractFilter
                        {
                            Name = "From Accounting Date", Parameter = "fromaccountingdate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "toaccountingdate", new ExtractFilter
                        {
                            Name = "To Accounting Date", Parameter = "toaccountingdate",
                            Type = ValueSelectionType.Date
                        }
                    }
                };

            

            /// <summary>
            /// Month-end accounting date trio built the same way as AccountingDate, with the
            /// monthend infix in both keys and parameters.
            /// </summary>
            public static Dictionary<string, ExtractFilter> MonthEndAccountingDate =>
                new Dictionary<string, ExtractFilter>
                {
                    {
                        "monthendaccountingdate", new ExtractFilter
                        {
                            Name = "Month End Accounting Date", Parameter = "monthendaccountingdate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "frommonthendaccountingdate",
                        new ExtractFilter
                        {
                            Name = "From Month End Accounting Date", Parameter = "frommonthendaccountingdate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "tomonthendaccountingdate", new ExtractFilter
                        {
                            Name = "To Month End Accounting Date", Parameter = "tomonthendaccountingdate",
                            Type = ValueSelectionType.Date
                        }
                    }
                };

            /// <summary>
            /// Post date trio: exact, from and to, all of type Date with keys equal to Parameter.
            /// </summary>
            public static Dictionary<string, ExtractFilter> PostDate => new Dictionary<string, ExtractFilter>
                {
                    {
                        "postdate", new ExtractFilter
                        {
                            Name = "Post Date", Parameter = "postdate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "frompostdate", new ExtractFilter
                        {
                            Name = "From Post Date", Parameter = "frompostdate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "topostdate", new ExtractFilter
                        {
                            Name = "To Post Date", Parameter = "topostdate",
                            Type = ValueSelectionType.Date
                        }
                    }
                };
            
            /// <summary>
            /// Valuation date trio; like the other properties it returns a fresh dictionary each
            /// time it is read.
            /// </summary>
            public static Dictionary<string, ExtractFilter> ValuationDate => new Dictionary<string, ExtractFilter>()
                {
                    {
                        "valuationdate", new ExtractFilter
                        {
                            Name = "Valuation Date", Parameter = "valuationdate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "fromvaluationdate",
                        new ExtractFilter
                        {
                            Name = "From Valuation Date", Parameter = "fromvaluationdate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "tovaluationdate", new ExtractFilter
                        {
                            Name = "To Valuation Date", Parameter = "tovaluationdate",
                            Type = ValueSelectionType.Date
                        }
                    }
                };
            
            /// <summary>
            /// Ledger effective date trio; the keys and parameters use the shortened ledgereff form
            /// rather than the display wording.
            /// </summary>
            public static Dictionary<string, ExtractFilter> LedgerEffectiveDate => new Dictionary<string, ExtractFilter>
                {
                    {
                        "ledgereffdate", new ExtractFilter
                        {
                            Name = "Ledger Effective Date", Parameter = "ledgereffdate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "fromledgereffdate",
                        new ExtractFilter
                        {
                            Name = "From Ledger Effective Date", Parameter = "fromledgereffdate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "toledgereffdate", new ExtractFilter
                        {
                            Name = "To Ledger Effective Date", Parameter = "toledgereffdate",
                            Type = ValueSelectionType.Date
                        }
                    }
                };

                /// <summary>
                /// Trade date trio, exact, from and to, keyed by Parameter name and rebuilt on
                /// every read.
                /// </summary>
                public static Dictionary<string, ExtractFilter> TradeDate => new Dictionary<string, ExtractFilter>
                {
                    {
                        "tradedate", new ExtractFilter
                        {
                            Name = "Trade Date", Parameter = "tradedate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "fromtradedate",
                        new ExtractFilter
                        {
                            Name = "From Trade Date", Parameter = "fromtradedate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "totradedate", new ExtractFilter
                        {
                            Name = "To Trade Date", Parameter = "totradedate",
                            Type = ValueSelectionType.Date
                        }
                    }
                };

                /// <summary>
                /// Settlement date trio, exact, from and to, keyed by Parameter name and rebuilt on
                /// every read.
                /// </summary>
                public static Dictionary<string, ExtractFilter> SettlementDate => new Dictionary<string, ExtractFilter>
                {
                    {
                        "settlementdate", new ExtractFilter
                        {
                            Name = "Settlement Date", Parameter = "settlementdate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "fromsettlementdate",
                        new ExtractFilter
                        {
                            Name = "From Settlement Date", Parameter = "fromsettlementdate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "tosettlementdate", new ExtractFilter
                        {
                            Name = "To Settlement Date", Parameter = "tosettlementdate",
                            Type = ValueSelectionType.Date
                        }
                    }
                };

            /// <summary>
            /// Builds the reference date filters: three update-date filters always, then either
            /// three effective-date filters or one held effective date filter, so the result has
            /// six entries when heldMode is false and four when it is true.
            /// </summary>
            public static Dictionary<string, ExtractFilter> ReferenceDate(bool heldMode = false)
            {
                // All keys and parameters here carry the ref prefix, so they do not clash with the
                // unprefixed names in Date.
                var filters = new Dictionary<string, ExtractFilter>
                {
                    {
                        "refupdatedate", new ExtractFilter
                        {
                            Name = "Update Date", Parameter = "refupdatedate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "reftodate", new ExtractFilter
                        {
                            Name = "To Update Date", Parameter = "reftodate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "reffromdate",
                        new ExtractFilter
                        {
                            Name = "From Update Date", Parameter = "reffromdate",
                            Type = ValueSelectionType.Date
                        }
                    }
                };
                // Dictionary.Add throws on a duplicate key, but each branch adds keys not present
                // in the initializer, so neither branch can throw.
                if (!heldMode)
                {
                    filters.Add("refeffectivedate", new ExtractFilter
                    {
                        Name = "Effective Date", Parameter = "refeffectivedate",
                        Type = ValueSelectionType.Date
                    });
                    filters.Add("reffromeffectivedate", new ExtractFilter
                    {
                        Name = "From Effective Date", Parameter = "reffromeffectivedate",
                        Type = ValueSelectionType.Date
                    });
                    filters.Add("reftoeffectivedate", new ExtractFilter
                    {
                        Name = "To Effective Date", Parameter = "reftoeffectivedate",
                        Type = ValueSelectionType.Date
                    });
                }
                else
                {
                    // The held filter uses the unprefixed heldeffectivedate key and parameter, the
                    // same name every heldMode method below uses.
                    filters.Add("heldeffectivedate", new ExtractFilter
                    {
                        Name = "Held Effective Date", Parameter = "heldeffectivedate",
                        Type = ValueSelectionType.Date
                    });
                }
                return filters;
            }

            /// <summary>
            /// Same shape as ReferenceDate with the entity prefix: six entries normally, four in
            /// held mode.
            /// </summary>
            public static Dictionary<string, ExtractFilter> EntityDate(bool heldMode = false)
            {
                var filters = new Dictionary<string, ExtractFilter>
                {
                    {
                        "entityupdatedate", new ExtractFilter
                        {
                            Name = "Update Date", Parameter = "entityupdatedate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "entitytodate", new ExtractFilter
                        {
                            Name = "To Update Date", Parameter = "entitytodate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "entityfromdate",
                        new ExtractFilter
                        {
                            Name = "From Update Date", Parameter = "entityfromdate",
                            Type = ValueSelectionType.Date
                        }
                    }
                };
                // Outside held mode the three effective-date filters are added after the
                // update-date ones, so they follow them when the dictionary is enumerated.
                if (!heldMode)
                {
                    filters.Add("entityeffectivedate", new ExtractFilter
                    {
                        Name = "Effective Date", Parameter = "entityeffectivedate",
                        Type = ValueSelectionType.Date
                    });
                    filters.Add("entityfromeffectivedate", new ExtractFilter
                    {
                        Name = "From Effective Date", Parameter = "entityfromeffectivedate",
                        Type = ValueSelectionType.Date
                    });
                    filters.Add("entitytoeffectivedate", new ExtractFilter
                    {
                        Name = "To Effective Date", Parameter = "entitytoeffectivedate",
                        Type = ValueSelectionType.Date
                    });
                }
                else
                {
                    filters.Add("heldeffectivedate", new ExtractFilter
                    {
                        Name = "Held Effective Date", Parameter = "heldeffectivedate",
                        Type = ValueSelectionType.Date
                    });
                }
                return filters;
            }

            /// <summary>
            /// Same six-or-four shape as ReferenceDate, but the dictionary keys are unprefixed
            /// while each Parameter carries the smf prefix, for example key "updatedate" with
            /// Parameter "smfupdatedate". Lookups by key therefore use the unprefixed names, and
            /// the request parameter comes from the Parameter field.
            /// </summary>
            public static Dictionary<string, ExtractFilter> SmfDate(bool heldMode = false)
            {
                // These keys match the keys in Date exactly, so the two sets cannot be merged into
                // one dictionary with Add without a duplicate-key exception.
                var filters = new Dictionary<string, ExtractFilter>
                {
                    {
                        "updatedate", new ExtractFilter
                        {
                            Name = "Update Date", Parameter = "smfupdatedate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "todate", new ExtractFilter
                        {
                            Name = "To Update Date", Parameter = "smftodate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "fromdate",
                        new ExtractFilter
                        {
                            Name = "From Update Date", Parameter = "smffromdate",
                            Type = ValueSelectionType.Date
                        }
                    }
                };
                if (!heldMode)
                {
                    // Effective-date keys stay unprefixed here as well, such as "effectivedate"
                    // with Parameter "smfeffectivedate".
                    filters.Add("effectivedate", new ExtractFilter
                    {
                        Name = "Effective Date", Parameter = "smfeffectivedate",
                        Type = ValueSelectionType.Date
                    });
                    filters.Add("fromeffectivedate", new ExtractFilter
                    {
                        Name = "From Effective Date", Parameter = "smffromeffectivedate",
                        Type = ValueSelectionType.Date
                    });
                    filters.Add("toeffectivedate", new ExtractFilter
                    {
                        Name = "To Effective Date", Parameter = "smftoeffectivedate",
                        Type = ValueSelectionType.Date
                    });
                }
                else
                {
                    // In held mode the key and parameter are both heldeffectivedate, with no smf
                    // prefix on either.
                    filters.Add("heldeffectivedate", new ExtractFilter
                    {
                        Name = "Held Effective Date", Parameter = "heldeffectivedate",
                        Type = ValueSelectionType.Date
                    });
                }
                return filters;
            }

            /// <summary>
            /// Same shape as ReferenceDate with the wrhs prefix on both keys and parameters: six
            /// entries normally, four in held mode.
            /// </summary>
            public static Dictionary<string, ExtractFilter> WrhsDate(bool heldMode = false)
            {
                var filters = new Dictionary<string, ExtractFilter>
                {
                    {
                        "wrhsupdatedate", new ExtractFilter
                        {
                            Name = "Update Date", Parameter = "wrhsupdatedate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "wrhstodate", new ExtractFilter
                        {
                            Name = "To Update Date", Parameter = "wrhstodate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "wrhsfromdate",
                        new ExtractFilter
                        {
                            Name = "From Update Date", Parameter = "wrhsfromdate",
                            Type = ValueSelectionType.Date
                        }
                    }
                };
                // heldMode defaults to false, so a call with no argument returns the six-entry
                // form.
                if (!heldMode)
                {
                    filters.Add("wrhseffectivedate", new ExtractFilter
                    {
                        Name = "Effective Date", Parameter = "wrhseffectivedate",
                        Type = ValueSelectionType.Date
                    });
                    filters.Add("wrhsfromeffectivedate", new ExtractFilter
                    {
                        Name = "From Effective Date", Parameter = "wrhsfromeffectivedate",
                        Type = ValueSelectionType.Date
                    });
                    filters.Add("wrhstoeffectivedate", new ExtractFilter
                    {
                        Name = "To Effective Date", Parameter = "wrhstoeffectivedate",
                        Type = ValueSelectionType.Date
                    });
                }
                else
                {
                    filters.Add("heldeffectivedate", new ExtractFilter
                    {
                        Name = "Held Effective Date", Parameter = "heldeffectivedate",
                        Type = ValueSelectionType.Date
                    });
                }
                return filters;
            }

            /// <summary>
            /// Same shape as ReferenceDate with the ca prefix on both keys and parameters: six
            /// entries normally, four in held mode.
            /// </summary>
            public static Dictionary<string, ExtractFilter> CADate(bool heldMode = false)
            {
                var filters = new Dictionary<string, ExtractFilter>
                {
                    {
                        "caupdatedate", new ExtractFilter
                        {
                            Name = "Update Date", Parameter = "caupdatedate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "catodate", new ExtractFilter
                        {
                            Name = "To Update Date", Parameter = "catodate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "cafromdate",
                        new ExtractFilter
                        {
                            Name = "From Update Date", Parameter = "cafromdate",
                            Type = ValueSelectionType.Date
                        }
                    }
                };
                if (!heldMode)
                {
                    filters.Add("caeffectivedate", new ExtractFilter
                    {
                        Name = "Effective Date", Parameter = "caeffectivedate",
                        Type = ValueSelectionType.Date
                    });
                    filters.Add("cafromeffectivedate", new ExtractFilter
                    {
                        Name = "From Effective Date", Parameter = "cafromeffectivedate",
                        Type = ValueSelectionType.Date
                    });
                    filters.Add("catoeffectivedate", new ExtractFilter
                    {
                        Name = "To Effective Date", Parameter = "catoeffectivedate",
                        Type = ValueSelectionType.Date
                    });
                }
                else
                {
                    filters.Add("heldeffectivedate", new ExtractFilter
                    {
                        Name = "Held Effective Date", Parameter = "heldeffectivedate",
                        Type = ValueSelectionType.Date
                    });
                }
                return filters;
            }

            /// <summary>
            /// Same shape as ReferenceDate with the acc prefix on both keys and parameters: six
            /// entries normally, four in held mode.
            /// </summary>
            public static Dictionary<string, ExtractFilter> AcctDate(bool heldMode = false)
            {
                var filters = new Dictionary<string, ExtractFilter>
                {
                    {
                        "accupdatedate", new ExtractFilter
                        {
                            Name = "Update Date", Parameter = "accupdatedate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "acctodate", new ExtractFilter
                        {
                            Name = "To Update Date", Parameter = "acctodate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "accfromdate",
                        new ExtractFilter
                        {
                            Name = "From Update Date", Parameter = "accfromdate",
                            Type = ValueSelectionType.Date
                        }
                    }
                };
                if (!heldMode)
                {
                    filters.Add("acceffectivedate", new ExtractFilter
                    {
                        Name = "Effective Date", Parameter = "acceffectivedate",
                        Type = ValueSelectionType.Date
                    });
                    filters.Add("accfromeffectivedate", new ExtractFilter
                    {
                        Name = "From Effective Date", Parameter = "accfromeffectivedate",
                        Type = ValueSelectionType.Date
                    });
                    filters.Add("acctoeffectivedate", new ExtractFilter
                    {
                        Name = "To Effective Date", Parameter = "acctoeffectivedate",
                        Type = ValueSelectionType.Date
                    });
                }
                else
                {
                    filters.Add("heldeffectivedate", new ExtractFilter
                    {
                        Name = "Held Effective Date", Parameter = "heldeffectivedate",
                        Type = ValueSelectionType.Date
                    });
                }
                return filters;
            }

            /// <summary>
            /// Same shape as ReferenceDate with the finevent prefix on both keys and parameters:
            /// six entries normally, four in held mode.
            /// </summary>
            public static Dictionary<string, ExtractFilter> FinEventDate(bool heldMode = false)
            {
                var filters = new Dictionary<string, ExtractFilter>
                {
                    {
                        "fineventupdatedate", new ExtractFilter
                        {
                            Name = "Update Date", Parameter = "fineventupdatedate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "fineventtodate", new ExtractFilter
                        {
                            Name = "To Update Date", Parameter = "fineventtodate",
                            Type = ValueSelectionType.Date
                        }
                    },
                    {
                        "fineventfromdate",
                        new ExtractFilter
                        {
                            Name = "From Update Date", Parameter = "fineventfromdate",
                            Type = ValueSelectionType.Date
                        }
                    }
                };
                // Outside held mode the result has six entries, finevent update, to and from dates
                // followed by effective, from and to effective dates.
                if (!heldMode)
                {
                    filters.Add("fineventeffectivedate", new ExtractFilter
                    {
                        Name = "Effective Date", Parameter = "fineventeffectivedate",
                        Type = ValueSelectionType.Date
                    });
                    filters.Add("fineventfromeffectivedate", new ExtractFilter
                    {
                        Name = "From Effective Date", Parameter = "fineventfromeffectivedate",
                        Type = ValueSelectionType.Date
                    });
                    filters.Add("fineventtoeffectivedate", new ExtractFilter
                    {
                        Name = "To Effective Date", Parameter = "fineventtoeffectivedate",
                        Type = ValueSelectionType.Date
                    });
                }
                else
                {
                    filters.Add("heldeffectivedate", new ExtractFilter
                    {
                        Name = "Held Effective Date", Parameter = "heldeffectivedate",
                        Type = ValueSelectionType.Date
                    });
                }
                // A new dictionary is returned on every call, so callers may add or remove entries
                // freely.
                return filters;
            }

            #endregion
        }
    }
}
