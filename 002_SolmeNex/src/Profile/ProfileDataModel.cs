/*
 * Holds the profile of the current document as a single lazily created instance shared by the
 * whole process. The profile is a serializable ProfileObject with artifact and process entries,
 * per-UID settings and workflow default parameters, and it sits next to two live
 * ActivityGridItemWrkf trees. update() is the sync point: it rebuilds the trees from the solution
 * manager when one is assigned, or builds the artifact tree from the stored profile otherwise,
 * then lets shape artifacts refresh and regenerates the profile's unit lists from the trees.
 * load() fills the profile from JSON, getProfile() runs update() before serializing it back, and
 * exportData() turns the settings into pipe-delimited text lines. updateItem and the settings
 * accessors change only the profile, not the trees.
 */
using SolmeNex.Core;
using SolmeNex.Interfaces;
using SolmeNex.Windows.WorkflowsPropertiesUniform;
using SolmeNex.Windows.WorkflowsPropertiesUniform.CustomActivityGrid;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SolmeNex.Profile
{
    /// <summary>
    /// Singleton class for accessing current document profile environment
    /// </summary>
    public sealed class ProfileDataModel
    {
        #region members

        /// <summary>
        /// ATTENTION: local instance ! do not use directly
        /// </summary>
        private ISolutionManager _solManager = null;

        /// <summary>
        /// Solution manager flag.
        /// </summary>
        public bool withSolution { get; set; }

        /// <summary>
        /// Evaluates a optional solution manager
        /// ... and after assignment it is possible to perform solution dependent
        /// actions
        /// </summary>
        public ISolutionManager solManager
        {
            // Returns the stored manager as is; withSolution only mirrors whether it is non-null.
            get { return _solManager; }
            set
            {
                // Keeps the flag in step with the manager: assigning null turns it off and any
                // non-null manager turns it on, so callers can test the flag instead of the
                // reference.
                withSolution = (value != null);
                _solManager = value;
            }
        }

        /// <summary>
        /// Internal profile object for perstence
        /// (can be serialized to JSON data)
        /// </summary>
        private ProfileObject profile;

        /// <summary>
        /// Artifact tree root
        /// </summary>
        public ActivityGridItemWrkf artifacts = null;

        /// <summary>
        /// Process tree root
        /// </summary>
        public ActivityGridItemWrkf processes = null;

        #endregion

        #region singleton pattern
        // lazy initialization instance
        private static readonly Lazy<ProfileDataModel> lazy =
            new Lazy<ProfileDataModel>(() => new ProfileDataModel());

        // static instance accessor
        public static ProfileDataModel Instance { get { return lazy.Value; } }
        #endregion

        #region constructor
        /// <summary>
        /// Runs once, on the first access to Instance; Lazy&lt;T&gt; in its default mode lets only
        /// one thread run this constructor.
        /// </summary>
        private ProfileDataModel() {
            // Starts with an empty profile so the accessors work before load() is called; isLoaded
            // stays false, so a first load() still replaces this profile.
            profile = new ProfileObject();
            // _solManager is still null at this point, so withSolution is always false right after
            // construction.
            if (_solManager == null)
            {
                withSolution = false;
            }
        }
        #endregion

        #region public properties

        /// <summary>
        /// Current active solution name
        /// </summary>
        public string solName { get; set; }

        /// <summary>
        /// Default parameters of current solution
        /// </summary>
        public Dictionary<string, string> workflowDefaultParams {
            get
            {
                // After reset() the profile is null and no defaults are reported, not even those
                // that could be derived from the process tree.
                if (profile == null)
                    return null;
                // Stored parameters win; only when none are stored are they derived from the
                // process tree, and that derived dictionary is recomputed on each get and never
                // written back into the profile.
                if (profile.workflowDefaultParams != null)
                    return profile.workflowDefaultParams;
                else
                   return getWrkflParamsFromBegin();
            }
            set
            {
                // The assignment only takes effect while a profile exists; after reset() it is
                // dropped until load() or a mutating accessor such as SetItemProperty recreates
                // one.
                if (profile != null)
                    profile.workflowDefaultParams = value;
            }
        }

        /// <summary>
        /// Gets Solution params from shape if it is possible
        /// </summary>
        /// <returns>Solution params</returns>
        private Dictionary<string, string> getWrkflParamsFromBegin()
        {
            // Without a process tree no parameters can be derived; in this class only update()
            // with a solution manager fills that tree.
            if (processes == null)
                return null;
            // Selects direct children of the process root whose Name equals solName; the Parent
            // check compares references, not content.
            var beginWrkfl = processes.ChildItems.Where(
                i => {
                    ActivityGridItemWrkf g = i as ActivityGridItemWrkf;
                    return ( (g != null) && 
                        g.Parent == processes && g.Name == solName);
                } ).ToList();
            // When several children share the solution name, only the first match is used.
            if (beginWrkfl.Count > 0)
            {
                var beginWrkflWrkf = beginWrkfl[0] as ActivityGridItemWrkf;
                if (beginWrkflWrkf != null)
                {
                    // The overdetermined-parameters entry of the shape properties holds all
                    // parameters as one string; a missing or empty entry makes the method return
                    // null.
                    Dictionary<string, string> props = beginWrkflWrkf.ShapeWsProperties;
                    if (props != null && props.ContainsKey(WorkflowPropsEnum.OVERDETERMINED_PARAMS) &&
                        !string.IsNullOrEmpty(props[WorkflowPropsEnum.OVERDETERMINED_PARAMS]))
                    {
                        string paramsStr = props[WorkflowPropsEnum.OVERDETERMINED_PARAMS];
                        // Utils.ParseTagValueParams splits that string into key/value pairs;
                        // ToDictionary throws if two pairs carry the same key.
                        return Utils.ParseTagValueParams(paramsStr).ToDictionary(t => t.Key, t => t.Value);
                    }
                }
            }
            return null;
        }
        #endregion

        #region public interface

        /// <summary>
        /// Returns list of artifact
        /// </summary>
        /// <returns>list of artifact</returns>
        public List<ActivityGridItemWrkf> getArtifacts(bool updateFromSol = true)
        {
            // By default the trees are refreshed first, which also rewrites profile.artifacts from
            // the artifact tree.
            if (updateFromSol)
                update();
            // Only acts when artifacts is still null, e.g. when updateFromSol is false on a fresh
            // instance or when BuildWrkfTree handed back no artifact root.
            buildArtifactTree();
            // The as-cast turns children of other types into null entries instead of dropping
            // them; with no tree an empty list is returned, never null.
            if (artifacts != null)
                return artifacts.ChildItems.Select(i => i as ActivityGridItemWrkf).ToList();
            return new List<ActivityGridItemWrkf>();
        }

        /// <summary>
        /// Resets the doc model
        /// </summary>
        /// <remarks>
        /// ATTTENTION: not synced with active document/solution !
        /// </remarks>
        public void reset()
        {
            // Clearing isLoaded lets the next load() read its data without force.
            this.isLoaded = false;
            // While profile is null, getters report null or empty values, and SetItemProperty,
            // SetItemProperties, updateItem, RemoveItem and update() recreate an empty
            // ProfileObject.
            this.profile = null;
            this.artifacts = null;
            this.processes = null;
            this.workflowDefaultParams = null;
        }

        /// <summary>
        /// Updates Data Model profile info with new from solution manager
        /// </summary>
        /// <remarks>
        /// ATTENTION: only if solution manager available !
        /// </remarks>
        public void update()
        {
            // With a solution manager both trees are rebuilt from the solution, replacing any tree
            // changes made here; without one the existing artifact tree is kept and is only built
            // from the profile when it is null.
            if (solManager != null)
            {
                artifacts = null;
                // BuildWrkfTree returns the process root and hands back the artifact root through
                // the out parameter.
                processes = solManager.BuildWrkfTree(out artifacts);
            }
            else
            {
                buildArtifactTree();
            }
            // Shapes are refreshed before updateProfile because, whenever an artifact tree exists,
            // updateProfile replaces profile.artifacts with new UnitInfo entries that carry no
            // DataArtifact; run afterwards, this step would find no shapes.
            updateDataArtifacts();
            // Writes the tree contents back into the profile so getProfile() and exportData() see
            // them.
            updateProfile();
        }

        /// <summary>
        /// Builds artifact tree
        /// </summary>
        private void buildArtifactTree()
        {
            // An existing tree, whether built here or returned by the solution manager, is left
            // untouched.
            if (artifacts == null)
            {
                // The root takes whatever solName holds at the first build; a later change to
                // solName does not rename it.
                artifacts = new ActivityGridItemWrkf()
                {
                    Name = ActivityGridItemWrkf.ActivityGridFirstLvlInd,
                    WSName = solName
                };
                // Creates one tree item per stored artifact entry, linked to the root only through
                // its Parent property; only Name, WSName, UID and wrkflType are carried over.
                if (profile != null && profile.artifacts != null)
                {
                    foreach (var a in profile.artifacts)
                    {
                        ActivityGridItemWrkf ag = new ActivityGridItemWrkf()
                        {
                            Parent = artifacts,
                            Name = a.Name,
                            WSName = a.WSName,
                            UID = a.UID,
                            wrkflType = a.wrkflType
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Is the data model loaded ?
        /// </summary>
        public bool IsLoaded {
            get {
                // Changed only by load() and reset(); update() and the setters leave it as it is.
                return isLoaded;
            }
        }

        /// <summary>
        /// Loads data information from profile
        /// </summary>
        /// <param name="data">serialized data in JSON format</param>
        public void load(string data, bool force = false)
        {
                // Without force, any load() after the first is ignored, so the profile read first
                // stays until reset() or a forced load.
                if (isLoaded && !force)
                {
                    return;
                }
                // Null or empty data starts an empty profile and still counts as loaded.
                if (string.IsNullOrEmpty(data))
                {
                    profile = new ProfileObject();
                isLoaded = true;
                    return;
                }
                try
                {
                    // The JSON text null deserializes to a null object; throwing here sends that
                    // case into the same fallback as malformed JSON.
                    profile = JsonConvert.DeserializeObject<ProfileObject>(data);
                    if (profile == null)
                    {
                        throw new SimpleException();
                    }
                }
                catch
                {
                    // Any deserialization failure is swallowed and leaves an empty profile, so
                    // stored entries that can't be read are lost without an error reaching the
                    // caller.
                    profile = new ProfileObject();
                }
            // Reached after both a successful parse and the fallback.
            isLoaded = true;
        }

        /// <summary>
        /// Exports sheduled data 
        /// </summary>
        /// <returns></returns>
        public string exportData()
        {
            // ssRes gathers the output lines; ssCurr gathers the property pairs of the artifact
            // being processed.
            StringBuilder ssRes = new StringBuilder();
            StringBuilder ssCurr = new StringBuilder();
            List<WorkflowPropsEnum.ArtifactProps> artProps = null;
            // Only the type switch below overwrites this, and it is not reset per record, so an
            // artifact whose type matches no case is written with the type of the previous record,
            // or with scheduled for the first one.
            string wrkflType = "scheduled";
            // Without settings or artifacts there is nothing to export, and an empty string is
            // returned, not null.
            if (profile == null || profile.settings == null || profile.artifacts == null)
            {
                return "";
            }
            // Settings keys are artifact UIDs; keys with no entries, or with no artifact carrying
            // that UID, are skipped.
            foreach (var key in profile.settings.Keys)
            {
                if (profile.settings[key].Count > 0)
                {
                    // SingleOrDefault throws InvalidOperationException if two artifact entries
                    // share the UID.
                    UnitInfo uinfo = profile.artifacts.SingleOrDefault(a => a.UID == key);
                    if (uinfo != null)
                    {
                        // The property list depends on the artifact's workflow type; for example,
                        // a scheduled artifact yields missing-files alerts, warning time and error
                        // time.
                        artProps = GetArtifactPropertyList(key);
                        //do data record per UID (if any fileAlert active)
                        ssCurr = new StringBuilder();
                        // ... data properties active ?
                        if (profile.settings[key].ContainsKey("filealert")
                            && profile.settings[key]["filealert"] == "1")
                        {
                            // Reached only when the filealert setting is exactly "1"; each
                            // property of the artifact's list is then looked up in that artifact's
                            // settings.
                            foreach (var prop in artProps)
                            {
                                // By default the enum name serves both as the settings key and as
                                // the output field name.
                                string fieldName = prop.ToString();
                                // replace field name if different
                                WorkflowPropsEnum.WorkflowProp wrkfProp = WorkflowPropsEnum.WorkflowProp.GetEnumProperties(prop);
                                // A FieldName from the property metadata, when present, replaces
                                // the enum name both as the settings key and in the output.
                                if (wrkfProp != null && !string.IsNullOrEmpty(wrkfProp.FieldName))
                                    fieldName = wrkfProp.FieldName; // use file loader/wrkfl specific
                                // Missing or empty values are left out; each kept value appends
                                // "|name|value".
                                if (profile.settings[key].ContainsKey(fieldName) &&
                                    !string.IsNullOrEmpty(profile.settings[key][fieldName]))
                                    ssCurr.AppendFormat("|{0}|{1}",
                                        fieldName,
                                        profile.settings[key][fieldName]);
                            }
                            // An artifact with alerts switched on but no filled property writes no
                            // line.
                            if (ssCurr.Length > 0)
                            {
                                // record data per property set
                                switch (uinfo.wrkflType)
                                {
                                    // Maps the artifact type to the type word of the record: the
                                    // two deferred kinds share one word, and scheduled and
                                    // bundle-based initial share another.
                                    case ActivityGridItemWrkf.WrkfItemTypes.BUNDLE_BASED_INSTANT:
                                        wrkflType = "instant";
                                        break;
                                    case ActivityGridItemWrkf.WrkfItemTypes.BUNDLE_BASED_DEFERRED:
                                    case ActivityGridItemWrkf.WrkfItemTypes.DEFERRED:
                                        wrkflType = "deffered";
                                        break;
                                    case ActivityGridItemWrkf.WrkfItemTypes.SCHEDULED:
                                    case ActivityGridItemWrkf.WrkfItemTypes.BUNDLE_BASED_INITIAL:
                                        wrkflType = "scheduled";
                                        break;
                                }
                                // Example: solution S and an artifact with WSName P, Name *.csv,
                                // type SCHEDULED and settings filealert=1 and WARNING_TIME=08:00,
                                // with no FieldName override, give
                                // unit|file|type|scheduled|workflow|S|processname|P|datamask|*.csv|WARNING_TIME|08:00.
                                ssRes.AppendFormat("unit|{0}|type|{1}|workflow|{2}|processname|{3}|datamask|{4}",
                                    "file",
                        wrkflType,
                        this.solName,
                        uinfo.WSName,
                        uinfo.Name);
                                ssRes.Append(ssCurr);
                                // AppendLine ends each record with Environment.NewLine.
                                ssRes.AppendLine("");
                            }
                        }
                    }
                }
            }
            // add solution default params
            if (profile.workflowDefaultParams != null)
            {
                // Stored default parameters go into one extra line; for example, {a:"1", b:""}
                // gives unit|def_params|a|1. Values the workflowDefaultParams getter derives from
                // the process tree are not included here.
                StringBuilder ssDefParams = new StringBuilder();
                foreach (var key in profile.workflowDefaultParams.Keys)
                {
                    if (!string.IsNullOrEmpty(profile.workflowDefaultParams[key]))
                        ssDefParams.AppendFormat("|{0}|{1}",
                            key,
                            profile.workflowDefaultParams[key]);
                }
                // No line is written when every value is empty.
                if (ssDefParams.Length > 0)
                {
                    ssRes.AppendFormat("unit|{0}",
                        "def_params");
                    ssRes.Append(ssDefParams);
                    ssRes.AppendLine("");
                }
            }
            // An empty string results when nothing qualified.
            return ssRes.ToString();
        }

        /// <summary>
        /// Identifies a tree Item
        /// </summary>
        public enum ItemTypes { process = 1, artifact = 2}

        /// <summary>
        /// Removes an artifact from the system
        /// </summary>
        /// <param name="itemUid">uid of item to be removed</param>
        /// <param name="itype">type of item to be removed</param>
        public void RemoveItem(string itemUid, ItemTypes itype)
        {
            // Recreates an empty profile after reset() so the removal and the following update()
            // have something to work on.
            if (profile == null)
            {
                profile = new ProfileObject();
            }
            switch(itype)
            {
                // Process entries are not removed here; this case only leads to the update()
                // below.
                case ItemTypes.process:
                    break;
                case ItemTypes.artifact:
                    if (profile.artifacts == null)
                    {
                        profile.artifacts = new List<UnitInfo>();
                    }
                    // Every entry with the UID is removed, not just the first; the matches are
                    // copied into a list first, so removing them from profile.artifacts does not
                    // disturb the enumeration.
                    var items = profile.artifacts.Where(i => i.UID == itemUid).ToList();
                    foreach (var i in items.ToList())
                    {
                        profile.artifacts.Remove(i);
                    }
                    // Without a solution manager, update() keeps this tree and rewrites
                    // profile.artifacts from it, so the tree has to be pruned as well or the entry
                    // would be written back.
                    if (artifacts != null)
                    {
                        artifacts.ChildItems.RemoveAll(c => (c as ActivityGridItemWrkf)?.UID == itemUid);
                    }
                    break;
            }
            // With a solution manager, update() rebuilds both trees from the solution, so the
            // outcome then depends on what BuildWrkfTree returns.
            update();
        }

        /// <summary>
        /// Updates an artifact to the system
        /// (Invalidate shape artifacts and regenerate profile)
        /// </summary>
        /// <param name="item">item to be updated</param>
        /// <param name="itype">type of item to be updated</param>
        public void updateItem(ActivityGridItemWrkf item, ItemTypes itype)
        {
            // Changes go to the profile lists only and no update() follows; a later update()
            // rewrites profile.artifacts and profile.processes from the trees whenever those
            // exist, replacing what was stored here.
            if (profile == null)
            {
                profile = new ProfileObject();
            }
            var items = new List<UnitInfo>();
            UnitInfo ai = null;
            // Both branches upsert by UID: the first entry with item.UID is overwritten field by
            // field, otherwise a new entry is appended.
            switch (itype)
            {
                case ItemTypes.process:
                    if (profile.processes == null)
                    {
                        profile.processes = new List<UnitInfo>();
                    }
                    items = profile.processes.Where(i => i.UID == item.UID).ToList();
                    if (items.Count > 0)
                    {
                        items[0].Name = item.Name;
                        items[0].UID = item.UID;
                        // Parent and Previous are stored as UIDs, not object references, so the
                        // entries serialize without tree links.
                        items[0].Parent = (item.Parent == null) ? null : item.Parent.UID;
                        items[0].WSName = item.WSName;
                        items[0].SourceName = item.SourceName;
                        items[0].wrkflType = item.wrkflType;
                        items[0].Previous = (item.Previous == null) ? null : item.Previous.UID;
                        items[0].targets = item.Targets;
                    }
                    else
                    {
                        ai = new UnitInfo()
                        {
                            Name = item.Name,
                            UID = item.UID,
                            Parent = (item.Parent == null) ? null : item.Parent.UID,
                            WSName = item.WSName,
                            SourceName = item.SourceName,
                            wrkflType = item.wrkflType,
                            Previous = (item.Previous == null) ? null : item.Previous.UID,
                            targets = item.Targets
                        };
                        profile.processes.Add(ai);
                    }
                    break;
                case ItemTypes.artifact:
                    if (profile.artifacts == null)
                    {
                        profile.artifacts = new List<UnitInfo>();
                    }
                    items = profile.artifacts.Where(i => i.UID == item.UID).ToList();
                    if (items.Count > 0)
                    {
                        items[0].Name = item.Name;
                        items[0].UID = item.UID;
                        items[0].Parent = (item.Parent == null) ? null : item.Parent.UID;
                        items[0].WSName = item.WSName;
                        items[0].SourceName = item.SourceName;
                        items[0].wrkflType = item.wrkflType;
                        items[0].Previous = (item.Previous == null) ? null : item.Previous.UID;
                        items[0].targets = item.Targets;
                    }
                    else
                    {
                        // Only newly inserted artifact entries receive the item's Shape as
                        // DataArtifact; updating an existing entry leaves its DataArtifact
                        // unchanged.
                        ai = new UnitInfo()
                        {
                            Name = item.Name,
                            UID = item.UID,
                            DataArtifact = (item.Shape == null) ? null : item.Shape,
                            Parent = (item.Parent == null) ? null : item.Parent.UID,
                            WSName = item.WSName,
                            SourceName = item.SourceName,
                            wrkflType = item.wrkflType,
                            Previous = (item.Previous == null) ? null : item.Previous.UID,
                            targets = item.Targets
                        };
                        profile.artifacts.Add(ai);
                    }
                    break;
            }
        }

        /// <summary>
        /// Updates data artifacts
        /// (invalidate shapes)
        /// </summary>
        private void updateDataArtifacts()
        {
            // The loop runs over a copy of the list, so changes to profile.artifacts made during
            // UpdateProfileInfo do not break the enumeration.
            var profObj = this.profile;
            if (profObj == null || profObj.artifacts == null)
                return;
            var ai = profObj.artifacts.ToList();
            foreach (UnitInfo info in ai)
            {
                // DataArtifact is excluded from JSON, so only entries that received a shape
                // through updateItem since the last rebuild are visited.
                if (info.DataArtifact != null && info.DataArtifact is IShapeArtifact)
                {
                    (info.DataArtifact as IShapeArtifact).UpdateProfileInfo();
                }
            }
        }

        /// <summary>
        /// Updates profile with new info from data model
        /// </summary>
        private void updateProfile()
        {
            // Recreates the profile after reset(), so update() and getProfile() always leave a
            // profile in place.
            if (profile == null)
            {
                profile = new ProfileObject();
            }
            var profObj = this.profile;
            if (profObj == null)
                return;
            // A null tree leaves the matching profile list as it is; a present tree replaces that
            // list entirely.
            if (artifacts != null)
            {
                profObj.artifacts = new List<UnitInfo>();
                // Children are cast directly, so any child that isn't an ActivityGridItemWrkf
                // throws InvalidCastException.
                foreach (ActivityGridItem ai in artifacts.ChildItems)
                {
                    ActivityGridItemWrkf aiW = (ActivityGridItemWrkf)ai;
                    // Artifact entries include targets; the process entries below don't set them
                    // and keep the empty default list.
                    UnitInfo ui = new UnitInfo()
                    {
                        Name = aiW.Name,
                        UID = aiW.UID,
                        Parent = (aiW.Parent == null) ? null : aiW.Parent.UID,
                        WSName = aiW.WSName,
                        SourceName = aiW.SourceName,
                        wrkflType = aiW.wrkflType,
                        Previous = (aiW.Previous == null) ? null : aiW.Previous.UID,
                        targets = aiW.Targets
                    };
                    profObj.artifacts.Add(ui);
                }
            }
            // Processes are flattened two levels deep: each top-level process is followed by its
            // direct children, and Parent UIDs keep the hierarchy. For example, root → P1 → {A, B}
            // becomes [P1, A, B], with A.Parent and B.Parent holding P1's UID; grandchildren are
            // not written.
            if (processes != null)
            {
                profObj.processes = new List<UnitInfo>();
                foreach (ActivityGridItem ai in processes.ChildItems)
                {
                    ActivityGridItemWrkf aiW = (ActivityGridItemWrkf)ai;
                    UnitInfo ui = new UnitInfo()
                    {
                        Name = aiW.Name,
                        UID = aiW.UID,
                        Parent = (aiW.Parent == null) ? null : aiW.Parent.UID,
                        WSName = aiW.WSName,
                        SourceName = aiW.SourceName,
                        wrkflType = aiW.wrkflType,
                        Previous = (aiW.Previous == null) ? null : aiW.Previous.UID
                    };
                    profObj.processes.Add(ui);
                    foreach (ActivityGridItem ch in aiW.ChildItems)
                    {
                        ActivityGridItemWrkf chW = (ActivityGridItemWrkf)ch;
                        ui = new UnitInfo()
                        {
                            Name = chW.Name,
                            UID = chW.UID,
                            Parent = (chW.Parent == null) ? null : chW.Parent.UID,
                            WSName = chW.WSName,
                            SourceName = chW.SourceName,
                            wrkflType = chW.wrkflType,
                            Previous = (chW.Previous == null) ? null : chW.Previous.UID
                        };
                        profObj.processes.Add(ui);
                    }
                }
            }
        }

        /// <summary>
        /// Returns profile object (JSON)
        /// </summary>
        /// <returns>profile as JSON object</returns>
        public string getProfile()
        {
            // Runs a full update() first so the JSON reflects the current trees; with a solution
            // manager this queries the solution on every call.
            this.update();
            string res = null;
            try
            {
                // ReferenceLoopHandling.Ignore skips self-referencing loops instead of throwing;
                // DataArtifact is left out by JsonIgnore, and public fields such as version are
                // written alongside the properties.
                res = JsonConvert.SerializeObject(profile, Newtonsoft.Json.Formatting.None,
                        new JsonSerializerSettings
                        {
                            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                        });
            }
            catch { }
            // Null when serialization failed, since the exception is swallowed above.
            return res;
        }

        /// <summary>
        /// Gets an item property
        /// </summary>
        /// <param name="UID">uid to get property from</param>
        /// <param name="name">name of propety to look for</param>
        /// <returns>value of property</returns>
        public string GetItemProperty(string UID, string name)
        {
            // A missing profile, UID or name all yield an empty string, so callers can't tell an
            // absent property from an empty one.
            if (profile != null && profile.settings != null &&
                profile.settings.ContainsKey(UID) &&
                profile.settings[UID] != null &&
                profile.settings[UID].ContainsKey(name))
                return profile.settings[UID][name];
            return "";
        }

        /// <summary>
        /// Sets an item property
        /// </summary>
        /// <param name="UID">uid to set property to</param>
        /// <param name="name">name of propety to set</param>
        /// <param name="value">value of propety to set</param>
        public void SetItemProperty(string UID, string name, string value)
        {
            // Creates the profile, the settings map and the UID entry on demand; the name is then
            // added or its value overwritten.
            if (profile == null)
            {
                profile = new ProfileObject();
            }
            if (profile.settings == null)
            {
                profile.settings = new Dictionary<string, Dictionary<string, string>>();
            }
            if (!profile.settings.ContainsKey(UID))
            {
                Dictionary<string, string> currItemProps = new Dictionary<string, string>();
                profile.settings.Add(UID, currItemProps);
            }
            if (!profile.settings[UID].ContainsKey(name))
            {
                profile.settings[UID].Add(name, value);
            }
            else
            {
                profile.settings[UID][name] = value;
            }
        }

        /// <summary>
        /// Returns all dictionary items (name, value pairs) for the UID
        /// </summary>
        /// <param name="UID">uid to query</param>
        /// <returns>dictionary items</returns>
        public Dictionary<string, string> GetItemProperties(string UID)
        {
            // Returns the stored dictionary itself, so changes the caller makes land in the
            // profile; for an unknown UID a fresh empty dictionary is returned and not stored.
            if (profile != null && profile.settings != null &&
                profile.settings.ContainsKey(UID))
            {
                return profile.settings[UID];
            }
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Sets all dictionary items (name, value pairs) for the UID
        /// </summary>
        /// <param name="UID">uid to set</param>
        /// <param name="dict">dictionary items</param>
        public void SetItemProperties(string UID, Dictionary<string, string> dict)
        {
            if (profile == null)
            {
                profile = new ProfileObject();
            }
            if (profile.settings == null)
            {
                profile.settings = new Dictionary<string, Dictionary<string, string>>();
            }
            // Stores the caller's dictionary reference, replacing all previous properties of the
            // UID instead of merging them.
            if (!profile.settings.ContainsKey(UID))
            {
                profile.settings.Add(UID, dict);
            }
            else
            {
                profile.settings[UID] = dict;
            }
        }

        /// <summary>
        /// Gets a user interface artifact (file,query,job etc, name) and returns the list
        /// of available properties
        /// </summary>
        /// <param name="uid">uid to query</param>
        /// <returns>properties (file, job, query)</returns>
        public List<WorkflowPropsEnum.ArtifactProps> GetArtifactPropertyList(string uid)
        {
            List<WorkflowPropsEnum.ArtifactProps> res = new List<WorkflowPropsEnum.ArtifactProps>();
            // No profile, no artifacts or an unknown UID give an empty list.
            if (profile == null || profile.artifacts == null)
            {
                return res;
            }
            // SingleOrDefault throws InvalidOperationException when two artifact entries share the
            // UID.
            var art = profile.artifacts.SingleOrDefault(i => i.UID == uid);
            if (art != null)
            {
                // Every listed type gets missing-files alerts. Scheduled and bundle-based initial
                // add warning and error time, and the two deferred types add warning and error
                // timeout. Bundle-based instant gets alerts only, and unlisted types get nothing.
                switch(art.wrkflType)
                {
                    case ActivityGridItemWrkf.WrkfItemTypes.BUNDLE_BASED_INITIAL:
                        res.Add(WorkflowPropsEnum.ArtifactProps.MISSING_FILES_ALERTS);
                        res.Add(WorkflowPropsEnum.ArtifactProps.WARNING_TIME);
                        res.Add(WorkflowPropsEnum.ArtifactProps.ERROR_TIME);
                        break;
                    case ActivityGridItemWrkf.WrkfItemTypes.BUNDLE_BASED_INSTANT:
                        res.Add(WorkflowPropsEnum.ArtifactProps.MISSING_FILES_ALERTS);
                        break;
                    case ActivityGridItemWrkf.WrkfItemTypes.BUNDLE_BASED_DEFERRED:
                    case ActivityGridItemWrkf.WrkfItemTypes.DEFERRED:
                        res.Add(WorkflowPropsEnum.ArtifactProps.MISSING_FILES_ALERTS);
                        res.Add(WorkflowPropsEnum.ArtifactProps.WARNINGTIMEOUT);
                        res.Add(WorkflowPropsEnum.ArtifactProps.ERRORTIMEOUT);
                        break;
                    case ActivityGridItemWrkf.WrkfItemTypes.SCHEDULED:
                        res.Add(WorkflowPropsEnum.ArtifactProps.MISSING_FILES_ALERTS);
                        res.Add(WorkflowPropsEnum.ArtifactProps.WARNING_TIME);
                        res.Add(WorkflowPropsEnum.ArtifactProps.ERROR_TIME);
                        break;
                    default:
                        break;

                }
            }
            return res;
        }

        /// <summary>
        /// Gets a user interface artifact (file,query,job etc, name) and returns the list
        /// of available properties
        /// </summary>
        /// <param name="uid">uid to query</param>
        /// <returns>properties (file, job, query)</returns>
        public List<string> GetAvailableArtifactProperties(string uid)
        {
            // Same mapping as GetArtifactPropertyList, but returning the enum names; the two
            // switches have to change together to stay in agreement.
            List<string> res = new List<string>();
            if (profile == null || profile.artifacts == null)
            {
                return res;
            }
            var art = profile.artifacts.SingleOrDefault(i => i.UID == uid);
            if (art != null)
            {
                switch (art.wrkflType)
                {
                    case ActivityGridItemWrkf.WrkfItemTypes.BUNDLE_BASED_INITIAL:
                        res.Add(WorkflowPropsEnum.ArtifactProps.MISSING_FILES_ALERTS.ToString());
                        res.Add(WorkflowPropsEnum.ArtifactProps.WARNING_TIME.ToString());
                        res.Add(WorkflowPropsEnum.ArtifactProps.ERROR_TIME.ToString());
                        break;
                    case ActivityGridItemWrkf.WrkfItemTypes.BUNDLE_BASED_INSTANT:
                        res.Add(WorkflowPropsEnum.ArtifactProps.MISSING_FILES_ALERTS.ToString());
                        break;
                    case ActivityGridItemWrkf.WrkfItemTypes.BUNDLE_BASED_DEFERRED:
                    case ActivityGridItemWrkf.WrkfItemTypes.DEFERRED:
                        res.Add(WorkflowPropsEnum.ArtifactProps.MISSING_FILES_ALERTS.ToString());
                        res.Add(WorkflowPropsEnum.ArtifactProps.WARNINGTIMEOUT.ToString());
                        res.Add(WorkflowPropsEnum.ArtifactProps.ERRORTIMEOUT.ToString());
                        break;
                    case ActivityGridItemWrkf.WrkfItemTypes.SCHEDULED:
                        res.Add(WorkflowPropsEnum.ArtifactProps.MISSING_FILES_ALERTS.ToString());
                        res.Add(WorkflowPropsEnum.ArtifactProps.WARNING_TIME.ToString());
                        res.Add(WorkflowPropsEnum.ArtifactProps.ERROR_TIME.ToString());
                        break;
                    default:
                        break;

                }
            }
            return res;
        }
        #endregion

        #region internal/private types
        /// <summary>
        /// Internal model of profile data
        /// </summary>
        private class ProfileObject
        {
            /// <summary>
            /// Written into the JSON; a loaded profile keeps 0.8 only when its JSON has no version,
            /// since deserialization overwrites this initial value.
            /// </summary>
            public double version = 0.8;

            /// <summary>
            /// Stays null until load(), updateItem, RemoveItem or updateProfile creates it.
            /// </summary>
            public List<UnitInfo> artifacts { get; set; }

            public List<UnitInfo> processes { get; set; }
            /// <summary>
            /// Keyed first by artifact UID, then by property name; exportData and the item property
            /// accessors read and write it.
            /// </summary>
            public Dictionary<string, Dictionary<string, string>> settings { get; set; }

            /// <summary>
            /// A public field, so Newtonsoft.Json writes and reads it just like the properties.
            /// </summary>
            public Dictionary<string, string> workflowDefaultParams = null;

            public ProfileObject()
            {
            }
        }

        /// <summary>
        /// Internal model of (tree item) unit info data
        /// </summary>
        private class UnitInfo
        {
            public string WSName { get; set; }

            public string Name{ get; set; }

            /// <summary>
            /// Excluded from JSON, so after load() every entry has a null DataArtifact until
            /// updateItem inserts a new one.
            /// </summary>
            [JsonIgnore]
            public IShape DataArtifact { get; set; }

            public bool hasDataArtifact = false;

            public string UID { get; set; }

            /// <summary>
            /// Holds the UID of the parent item, not a reference to it.
            /// </summary>
            public string Parent { get; set; }

            ~UnitInfo()
            {
                if (DataArtifact != null)
                    DataArtifact = null;
            }
            /// <summary>
            /// Holds the UID of the preceding item.
            /// </summary>
            public string Previous { get; set; }
            public string Next { get; set; }

            public string SourceName { get; set; }

            /// <summary>
            /// Default for new entries and for JSON that lacks this field.
            /// </summary>
            public ActivityGridItemWrkf.WrkfItemTypes wrkflType = ActivityGridItemWrkf.WrkfItemTypes.SCHEDULED;

            /// <summary>
            /// Starts empty, so entries built without targets serialize an empty list rather than
            /// null.
            /// </summary>
            public List<string> targets = new List<string>();

            public UnitInfo()
            {
            }
        }

        /// <summary>
        /// Marks whether is profile loaded or not
        /// </summary>
        private bool isLoaded = false;
        #endregion
    }
}
