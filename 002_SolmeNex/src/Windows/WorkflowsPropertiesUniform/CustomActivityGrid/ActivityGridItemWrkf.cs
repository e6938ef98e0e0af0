using System.Collections.Generic;
using SolmeNex.Interfaces;

namespace SolmeNex.Windows.WorkflowsPropertiesUniform.CustomActivityGrid
{
    /// <summary>
    /// A workflow or artifact row of the activity grid. Setting Parent puts the item among the
    /// parent's ChildItems. Edits of the shape's workflow properties are kept in TempStore until
    /// dumpTempStoresToProperties writes them into the shape.
    /// </summary>
    public class ActivityGridItemWrkf : ActivityGridItem
    {
        /// <summary>The Name of the root item of a tree.</summary>
        public static string ActivityGridFirstLvlInd = "__FIRST_LEVEL__";

        public enum WrkfItemTypes { Item, StartOrigin, Delay, Terminate, IfElseObject, ForEachObject, SCHEDULED, DEFERRED, BUNDLE_BASED_INITIAL, BUNDLE_BASED_INSTANT, BUNDLE_BASED_DEFERRED }

        private ActivityGridItemWrkf _parent;

        public ActivityGridItemWrkf Parent
        {
            get { return _parent; }
            set
            {
                _parent?.ChildItems?.Remove(this);
                _parent = value;
                if (value != null && !value.ChildItems.Contains(this)) value.ChildItems.Add(this);
            }
        }

        public ActivityGridItemWrkf Previous { get; set; }
        public string Name { get; set; }
        public string WSName { get; set; }
        public string UID { get; set; } = SolmeNex.Core.Utils.GenerateUID();
        public string SourceName { get; set; }
        public WrkfItemTypes wrkflType { get; set; }
        public List<string> Targets { get; set; } = new List<string>();
        public IShape Shape { get; set; }

        /// <summary>The workflow properties of the shape (null without a shape).</summary>
        public Dictionary<string, string> ShapeWsProperties => Shape?.GetWsProperties();

        /// <summary>Edited property values not yet written into the shape, by property name.</summary>
        public Dictionary<string, string> TempStore { get; } = new Dictionary<string, string>();

        /// <summary>True for the items run on a schedule (scheduled and bundle-based initial ones).</summary>
        public bool checkScheduled()
        {
            return wrkflType == WrkfItemTypes.SCHEDULED || wrkflType == WrkfItemTypes.BUNDLE_BASED_INITIAL;
        }

        public void dumpTempStoresToProperties()
        {
            var props = ShapeWsProperties;
            if (props == null) return;
            foreach (var kv in TempStore) props[kv.Key] = kv.Value;
            TempStore.Clear();
        }

        /// <summary>Puts the default TSR and ACK name prefixes into TempStore, here and below.</summary>
        public void ResetToDefaultTSRAndACKnames_recursive()
        {
            TempStore[WorkflowPropsEnum.TSR_NAME_PREFIX] = WorkflowPropsEnum.Items[WorkflowPropsEnum.TSR_NAME_PREFIX].DefaultValue;
            TempStore[WorkflowPropsEnum.ACK_NAME_PREFIX] = WorkflowPropsEnum.Items[WorkflowPropsEnum.ACK_NAME_PREFIX].DefaultValue;
            foreach (ActivityGridItem child in ChildItems)
                (child as ActivityGridItemWrkf)?.ResetToDefaultTSRAndACKnames_recursive();
        }
    }
}
