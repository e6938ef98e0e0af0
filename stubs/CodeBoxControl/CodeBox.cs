// Stand-in for the outside CodeBoxControl library's CodeBox: a TextBox with a decoration
// scheme and a simple intellisense list. Only the members the project calls.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using CodeBoxControl.Decorations;

namespace CodeBoxControl
{
    public class CodeBox : TextBox
    {
        public class RoutedEventArgsForSelItemInToolTip : RoutedEventArgs
        {
            public string SelectedItem { get; set; }
        }

        public delegate void ItemWasSelectedInToolTipEventHandler(object sender, RoutedEventArgsForSelItemInToolTip e);

        public event ItemWasSelectedInToolTipEventHandler ItemWasSelectedInToolTip;

        public DecorationScheme DecorationScheme { get; set; }

        public bool IsIntellisenseEnable { get; set; }

        /// <summary>Words offered by the intellisense list.</summary>
        public List<string> IntellisenseItems { get; } = new List<string>();

        private Popup _popup;
        private ListBox _list;

        /// <summary>Opens the list of words that start with the word at the caret.</summary>
        public void ShowIntellisense(bool showOnZeroRequests, bool fireGotFocus)
        {
            if (!IsIntellisenseEnable) return;
            string prefix = CurrentWord();
            var matches = IntellisenseItems.FindAll(i => i.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
            if (matches.Count == 0 && !showOnZeroRequests) return;
            if (_popup == null)
            {
                _list = new ListBox();
                _list.MouseDoubleClick += (s, e) => InsertSelected();
                _list.KeyDown += (s, e) => { if (e.Key == Key.Enter) InsertSelected(); else if (e.Key == Key.Escape) _popup.IsOpen = false; };
                _popup = new Popup { Child = _list, PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false };
            }
            _list.ItemsSource = matches;
            _popup.IsOpen = true;
            if (fireGotFocus) _list.Focus();
        }

        private string CurrentWord()
        {
            int start = CaretIndex;
            while (start > 0 && (char.IsLetterOrDigit(Text[start - 1]) || Text[start - 1] == '_')) start--;
            return Text.Substring(start, CaretIndex - start);
        }

        private void InsertSelected()
        {
            string item = _list.SelectedItem as string;
            _popup.IsOpen = false;
            if (item == null) return;
            int caret = CaretIndex;
            int start = caret - CurrentWord().Length;
            Text = Text.Substring(0, start) + item + Text.Substring(caret);
            CaretIndex = start + item.Length;
            Focus();
            ItemWasSelectedInToolTip?.Invoke(this, new RoutedEventArgsForSelItemInToolTip { SelectedItem = item });
        }
    }
}
