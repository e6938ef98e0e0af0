/*
 * Heights of shape parts and a slot-area offset, each keyed by Visibility; a default instance
 * leaves all five dictionaries null.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace CanvasLib
{
    public struct ShapeSizeStates
    {
        public Dictionary<Visibility, double> head_height;
        public Dictionary<Visibility, double> toolbar_height;
        public Dictionary<Visibility, double> tab_panel_height;
        public Dictionary<Visibility, double> slotareas_top_offset;
        public Dictionary<Visibility, double> footer_height;
    }
}
