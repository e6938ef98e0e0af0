/*
 * Represents one node of a tree, holding a name, a list of child nodes, flags for expansion,
 * selection, emptiness and table grouping, a font weight and a link string.
 */
using System.Collections.Generic;
using System.Windows;

namespace XPanels.Controls
{
    public class DBQueryRes : DependencyObject
    {
        /// <summary>
        /// Only Name is a dependency property, so only its changes reach WPF bindings through the
        /// property system; the other members have no change notification. It defaults to null.
        /// </summary>
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(DBQueryRes), new UIPropertyMetadata(null));
        public string Name
        {
            get
            {
                return (string)GetValue(NameProperty);
            }
            set
            {
                SetValue(NameProperty, value);
            }
        }
        private List<DBQueryRes> _children;
        public List<DBQueryRes> children { get => _children; set => _children = value; }
        private bool _IsExpanded;
        public bool IsExpanded { get => _IsExpanded; set => _IsExpanded = value; }
        private bool _IsSelected;
        public bool IsSelected { get => _IsSelected; set => _IsSelected = value; }
        private bool _IsEmpty;
        public bool IsEmpty { get => _IsEmpty; set => _IsEmpty = value; }
        private FontWeight _FWeight;
        public FontWeight FWeight { get => _FWeight; set => _FWeight = value; }
        private bool _IsTables;
        public bool IsTables { get => _IsTables; set => _IsTables = value; }
        private string _objectLink;
        public string objectLink { get => _objectLink; set => _objectLink = value; }

        /// <summary>
        /// The child list starts empty rather than null, so callers can add nodes at once;
        /// IsSelected, IsEmpty and objectLink keep their type defaults.
        /// </summary>
        public DBQueryRes()
        {
            children = new List<DBQueryRes>();
            IsExpanded = false;
            IsTables = false;
            FWeight = FontWeights.Normal;
        }
    }
}
