/*
 * Holds the parameter set for a "run with overrides" and moves it between the UI and saved .cfg
 * files. Each saved file is a JSON array of {name, value} objects. Parameters with empty values
 * are filled with their defaults on construction, and before reads and runs. Endpoint parameters
 * hold an endpoint value in memory but are written as the matching AvailableEndpoints key, and
 * mapped back to the value when read. Names are built either from the editor name plus a short
 * GUID, or from performance attributes. Adhoc profiles are saved under a different folder from
 * named ones.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RegressionTool.Components.Forms.ParametersOverrideForms
{
    public class RunProfile : NotifyPropertyChangedHelper
    {
        /// <summary>
        /// Copies the incoming sequence into a new list, then fills any empty values with defaults.
        /// </summary>
        public RunProfile(IEnumerable<LaunchParameter> parameters)
        {
            Parameters = new List<LaunchParameter>(parameters);
            ChangeEmptyValuesToDefault();
        }

        /// <summary>
        /// Starts from the empty initial parameter list. In read-only mode the list is replaced by
        /// the file's entries. Otherwise only parameters already present by name are updated.
        /// </summary>
        public RunProfile(string profileData, bool isReadOnly)
        {
            LoadProfile(profileData, isReadOnly);
            ChangeEmptyValuesToDefault();
        }

        IEnumerable<LaunchParameter> _Parameters = new List<LaunchParameter>();
        /// <summary>
        /// The setter is private and raises a change notification, so only a read-only load
        /// replaces the whole list.
        /// </summary>
        public IEnumerable<LaunchParameter> Parameters
        {
            get { return _Parameters; }
            private set
            {
                _Parameters = value;
                NotifyPropertyChanged("Parameters");
            }
        }

        public string GenerateProfileName(IRunnableWithOverrides editor, bool isAdhoc)
        {
            // Takes the first 8 characters of the GUID string, which are hex digits, for example
            // "1a2b3c4d".
            var uniqueGuid = Guid.NewGuid().ToString().Substring(0, 8);
            //when the editor is a Performance test case 
            //we scale up the profile name to include useful attributes of it.
            if (editor != null && (editor is Editors.PerformanceExtractEditor.PerformanceExtractTestCaseEditor ||
                editor is Editors.PerformanceExtractEditor.PerformanceExtractTestCaseEditor
                || editor is Editors.TestCaseTemplates.EBS_Holdings.EBSHoldingsTemplateView))
            {
                var profileName = GenerateRunProfileNameForPerf();
                // Performance names get the GUID suffix only for adhoc runs, so a named save of
                // the same settings gets the same base name.
                return isAdhoc ? $"{profileName}_{uniqueGuid}" : profileName;
            }

            // For example an editor named "MyCase" gives "MyCase_1a2b3c4d".
            return $"{editor.CurrentName}_{uniqueGuid}";
        }


        /// <summary>
        /// Generate profile name for specific attributes of test case prefarmance ,to ease identification of peformance run.
        /// </summary>
        /// <returns></returns>
        public string GenerateRunProfileNameForPerf()
        {
            try
            {
                string uniqueGuid = Guid.NewGuid().ToString().Substring(0, 8);
                // First throws if any of the six named parameters is missing. The catch below
                // wraps that in a descriptive exception.
                var service = this.Parameters.First(x => x.Name =="Service").Value;// Service
                // "MessageCenter" becomes "MC" and "ExtractService" becomes "MC2". Any other
                // service name is kept unchanged.
                service = service == "MessageCenter" ? "MC" : service == "ExtractService" ? "MC2" : service;

                var requestType = this.Parameters.First(x => x.Name == "RequestType").Value; //RequestType
                var outputFormat = this.Parameters.First(x => x.Name == "OutputFormat").Value;// OutputFormat
                // Every format other than WelriLor or XML, including an empty one, is labelled
                // JSON.
                outputFormat = (outputFormat == "WelriLor" || outputFormat == "XML") ? "XML" : "JSON";
                var requestMode = this.Parameters.First(x => x.Name == "RequestMode").Value;// RequestMode
                // Request modes not in the mapping table are used verbatim. A null value makes
                // ContainsKey throw, which the catch wraps.
                requestMode = _RequestModeMapping.ContainsKey(requestMode) ? _RequestModeMapping[requestMode] : requestMode;
                var users = this.Parameters.First(x => x.Name == "Users").Value;// Users
                var runs = this.Parameters.First(x => x.Name == "Runs").Value;// Runs

                // Service=MessageCenter, RequestType=Trade, OutputFormat=WelriLor,
                // RequestMode="Sync via JMeter HTTP Sampler", Users=10, Runs=5 gives
                // "MC_Trade_XML_Sync_Jmeter_10U_5R".
                return $"{service}_{requestType}_{outputFormat}_{requestMode}_{users}U_{runs}R";
            }
            catch(Exception ex)
            {
                throw new Exception("Failed to generate run profile name for performance test case", ex);
            }
          
          
        }

        /// <summary>
        /// Returns false when Parameters is null. Otherwise it returns true if any value is null or
        /// empty.
        /// </summary>
        public bool HasEmptyValues()
        {
            return Parameters?.Any(x => string.IsNullOrEmpty(x.Value)) ?? false;
        }

        public void ChangeEmptyValuesToDefault()
        {
            // Each matching item is asked to set its own default value. The list itself is not
            // changed.
            var itemsWithEmptyValues = Parameters.Where(x => string.IsNullOrEmpty(x.Value));
            foreach (var item in itemsWithEmptyValues)
            {
                item.SetDefaultValue();
            }
        }

        public JArray BuildRunProfileArray()
        {
            // Parameters with empty values are left out of the file. Endpoint values are written
            // as the AvailableEndpoints key whose value matches. First throws if no endpoint has
            // that value.
            JArray profileJArray = new JArray(
                from p in Parameters
                where !string.IsNullOrEmpty(p.Value)
                select new JObject
                {
                    { "name", p.Name  },
                    { "value", p.IsEndpoint ? GlobalConfigs.toolbarInfo.Details.AvailableEndpoints.First(y => y.Value == p.Value).Key : p.Value }
                }
                );
            return profileJArray;
        }

        public string SaveProfile(string profileName, bool isAdhoc)
        {
            // For example "Case_1a2b3c4d" becomes "Case_1a2b3c4d.cfg". A name already ending in
            // ".cfg" is left as is.
            if (!profileName.EndsWith(".cfg"))
            {
                profileName += ".cfg";
            }

            // Adhoc runs go to data/msgcenter/cmw/in, for example
            // "data/msgcenter/cmw/in/Case_1a2b3c4d.cfg". Named profiles go to
            // dynamic/msgcenter/auto_tester/runprofiles.
            var folder = isAdhoc ? $"data/msgcenter/cmw/in/{profileName}" : $"dynamic/msgcenter/auto_tester/runprofiles/{profileName}";
            return SaveProfile(folder);
        }

        /// <summary>
        /// Writes the indented JSON from BuildRunProfileArray through FileManager. It returns the
        /// relative path unchanged, which callers keep as the profile's identity.
        /// </summary>
        public string SaveProfile(string path)
        {
            try
            {
                SolmeNex.DataExchange.FileManager fu = new SolmeNex.DataExchange.FileManager();
                JArray parametersJsonArray = BuildRunProfileArray();
                fu.SaveByList(new List<SolmeNex.DataExchange.FileManager.FileInfo>()
                    {
                        new SolmeNex.DataExchange.FileManager.FileInfo()
                        {
                            // FileFolder is an expression string handed to FileManager, and
                            // FileName carries the whole relative path.
                            FileFolder = "EXPR#GetDirRoot() + ''",
                            FileName = path,
                            FileData = parametersJsonArray.ToString(Formatting.Indented)
                        }
                    },
                    SolmeNex.DataExchange.FileManager.ProcessMode.AUTO, null);

                return path;
            }
            catch(Exception ex)
            {
                throw new Exception("Failed to save test case run profile", ex);
            }
        }

        /// <summary>
        /// JArray.Parse throws on text that is not a JSON array. All failures are rethrown with the
        /// original message included.
        /// </summary>
        public void LoadProfile(string profileData, bool isReadOnly)
        {
            try
            {
                var parametersJsonArray = JArray.Parse(profileData);
                if (isReadOnly)
                {
                    ReadExistingProfileObject(parametersJsonArray);
                }
                else
                {
                    ReadProfileObject(parametersJsonArray);
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to read parameters overrides profile. Reason: {ex.Message}", ex);
            }
        }

        public void ReadProfileObject(JArray parametersArray)
        {
            // Defaults are applied first, so parameters that the file does not mention still end
            // up with a value.
            ChangeEmptyValuesToDefault();
            // File entries whose name matches no parameter are ignored. If a name appears twice,
            // the later entry wins.
            foreach (JObject item in parametersArray)
            {
                var name = (string)item["name"];
                var value = (string)item["value"];
                if (Parameters.Any(x => x.Name == name))
                {
                    var param = Parameters.First(x => x.Name == name);
                    if (param.IsEndpoint)
                    {
                        // Reverses BuildRunProfileArray by turning the stored key back into the
                        // endpoint value. The indexer throws for a key not in AvailableEndpoints.
                        param.Value = GlobalConfigs.toolbarInfo.Details.AvailableEndpoints[value];
                    }
                    else
                    {
                        param.Value = value;
                    }
                }
            }
        }

        public void ReadExistingProfileObject(JArray parametersArray)
        {
            //if it is a existing profile the corresponding model should be TcLaunchParameter since it contains the mapping records
            var newParams = new List<TcLaunchParameter>();
            foreach (JObject item in parametersArray)
            {
                newParams.Add(new TcLaunchParameter((string)item["name"]
                    , (string)item["value"]
                    , null, true, "", null));

            }

            // Setting the property raises the Parameters notification, so bound views pick up the
            // replaced list.
            this.Parameters = newParams;
        }

        /// <summary>
        /// Shared across all instances. It maps the full request mode text to the short label used
        /// in performance profile names.
        /// </summary>
        private static Dictionary<string, string> _RequestModeMapping = new Dictionary<string, string>()
        {
            {"Sync via JMeter HTTP Sampler","Sync_Jmeter" }
            ,{"Sync via WelriLor API Client","Sync_EagleAPI" }
            ,{"Async via WelriLor API Client","Async_EagleAPI" }
        };
    }
}
