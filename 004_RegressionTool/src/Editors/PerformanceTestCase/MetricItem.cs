/*
 * Models the metric tree of a performance test case, next to plain service, port and operation
 * records. Adding a child to a MetricItem wires the child's IsChecked_Changed callback to the
 * parent's ItemChanged and rebuilds the child's slash-separated FullName from the parent's.
 * Checking a node pushes the value down through each child's setter, and each change travels back
 * up through the callbacks, so a parent with mixed children shows null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Services.Description;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Helpers;

namespace RegressionTool.Editors.PerformanceTestCase
{
    public class ServiceRecord
    {
        public string Name { get; set; }
        public string DisplayName => $"{Name} ({Path})";
        public string Type { get; set; }
        public string Path { get; set; }
    }

    public class ServiceItem
    {
        public ServiceItem()
        {
            Ports = new List<PortItem>();
        }

        public string Name { get; set; }
        public List<PortItem> Ports { get; set; }
        public Utils.SOAPWebServiceInfo ServiceInfo { get; set; }
    }

    public class PortItem
    {
        public PortItem()
        {
            Operations = new List<OperationItem>();
        }
        public PortItem(string title, ServiceItem serviceItem) : this ()
        {
            Name = title;
            ServiceItem = serviceItem;
        }
        public string Name { get; set; }
        public List<OperationItem> Operations { get; set; }
        public ServiceItem ServiceItem { get; set; }
    }

    public class OperationItem
    {
        public OperationItem()
        {
        }

        public OperationItem(string title, PortItem portItem) : this ()
        {
            Name = title;
            PortItem = portItem;
        }
        public string Name { get; set; }
        public PortItem PortItem { get; set; }
    }

    public class MetricItem : NotifyPropertyChangedHelper
    {
        public MetricItem()
        {
            _Items = new List<MetricItem>();
            Name = string.Empty;
            FullName = string.Empty;
            ConfigurationId = 0;
            IsChecked = false;
        }
        public MetricItem(string name, int confId, int elementId, bool isChecked) : this()
        {
            Name = name;
            FullName = name;
            ConfigurationId = confId;
            ElementId = elementId;
            IsChecked = isChecked;
        }

        #region Methods
        /// <summary>
        /// ItemChanged runs before the child is appended, so for the first child the list is still
        /// empty: a parent at false given a checked child becomes true rather than null. The
        /// child's FullName, and all names below it, are then rebuilt under this item's FullName.
        /// </summary>
        public void AddItem(MetricItem item)
        {
            item.IsChecked_Changed += ItemChanged;
            ItemChanged(item.IsChecked);
            _Items.Add(item);
            item.UpdateFullName(FullName);
        }
        #endregion

        #region Services
        /// <summary>The metric as a metrics collection lists it: its path, whether it is delegated, and its baselines.</summary>
        public JObject BuildJSON()
        {
            return new JObject { ["name"] = string.IsNullOrEmpty(FullName) ? Name : FullName, ["isDelegated"] = IsDelegated,
                ["baselines"] = new JArray((Baselines ?? new BaselineItem[0]).Select(x => x.BuildJSON())) };
        }

        public MetricItem Clone()
        {
            // MemberwiseClone shares the list, the event delegate and the tolerance with the
            // source; the delegate is dropped and the children are rebuilt below, but the same
            // tolerance instance stays shared.
            var item = (MetricItem)MemberwiseClone();
            item.IsChecked_Changed = null;
            if (item._Items != null && item.HasItems)
            {
                // The copy gets a list of its own, so the source's items are read from its
                // own field while the copies are added.
                item._Items = new List<MetricItem>();
                foreach (var subItem in _Items)
                {
                    // AddItem also wires the copy to its cloned child and recomputes that child's
                    // names from the copy's FullName.
                    item.AddItem(subItem.Clone());
                }
            }
            return item;
        }

        private void UpdateFullName(string parentName)
        {
            // Example: parent FullName "Cpu" and Name "Total" give "Cpu/Total"; an empty parent
            // name gives "/Total".
            FullName = parentName + "/" + Name;
            foreach (var item in _Items)
            {
                item.UpdateFullName(FullName);
            }
        }

        /// <summary>
        /// Recomputes this node's state from one child's new value and writes the field directly,
        /// which skips the setter's push down to the children; the result is then passed up to this
        /// node's own parent.
        /// </summary>
        private void ItemChanged(bool? value)
        {
            if (value==null)
            {
                _IsChecked = null;
            }
            else
            {
                if (IsChecked == true && value == false || IsChecked == false && value == true)
                {
                    // Parent and child disagree: with children the parent turns mixed (null),
                    // without them it follows the child.
                    _IsChecked = HasItems ? null : value;
                }
                else if (IsChecked==null && value == true && _Items.All(x=>x.IsChecked==true))
                {
                    // A mixed parent becomes true only once every child is true, and false only
                    // once no child is true or null.
                    _IsChecked = true;
                }
                else if (IsChecked == null && value == false && !_Items.Any(x => x.IsChecked != false))
                {
                    _IsChecked = false;
                }
            }
            NotifyPropertyChanged(nameof(IsChecked));
            IsChecked_Changed?.Invoke(_IsChecked);
        }
        #endregion

        public string Name { get; set; }
        public string FullName { get; private set; }
        /// <summary>A metric the workflow measures itself rather than the performance run.</summary>
        public bool IsDelegated { get; set; }
        public BaselineItem[] Baselines { get; set; }
        public int ConfigurationId { get; private set; }
        public int ElementId { get; private set; }

        public Action<bool?> IsChecked_Changed;
        private List<MetricItem> _Items;
        private ToleranceRecord _Tolerance;

        public ToleranceRecord Tolerance
        {
            get
            {
                // Only leaves have a tolerance; it is made at first read with the FullName of that
                // moment and kept, so a later change of FullName does not reach it.
                return HasItems == false ? _Tolerance ?? (_Tolerance = new ToleranceRecord(FullName)) : null;
            }
            set
            {
                _Tolerance = value;
            }
        }

        public bool HasItems => _Items.Count!=0;
        public IEnumerable<MetricItem> Items => _Items;
        private bool? _IsChecked = false;

        public bool? IsChecked
        {
            get { return _IsChecked; }
            set
            {
                // A null from a three-state checkbox is kept only when some child is unchecked or
                // mixed; otherwise it becomes false, so the node goes from checked to unchecked.
                if (value == null && (!HasItems || _Items.All(x => x.IsChecked == true)))
                {
                    value = false;
                }
                _IsChecked = value;
                NotifyPropertyChanged(nameof(IsChecked));
                IsChecked_Changed?.Invoke(_IsChecked);
                // Each child's setter raises its own callback, which re-enters this node's
                // ItemChanged; with the child now matching the value, that call leaves the state
                // unchanged.
                if (HasItems && value != null)
                {
                    foreach (var item in _Items)
                    {
                        item.IsChecked = (bool)value;
                    }
                }
            }
        }
    }
}
