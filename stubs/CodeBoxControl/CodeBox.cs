// Stand-in for the outside CodeBoxControl library's CodeBox: a TextBox with a decoration
// scheme, decorations kept for callers (not drawn), a simple intellisense list and function
// hints. Only the members the project calls.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using CodeBoxControl.CodeAssistant;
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

        /// <summary>Another name of IsIntellisenseEnable.</summary>
        public bool IntellisenseEnabled { get { return IsIntellisenseEnable; } set { IsIntellisenseEnable = value; } }

        /// <summary>Words offered by the intellisense list.</summary>
        public List<string> IntellisenseItems { get; } = new List<string>();

        /// <summary>Variables offered by the intellisense list, besides IntellisenseItems.</summary>
        public List<string> ExtensionList { get; set; } = new List<string>();

        /// <summary>Functions offered by the intellisense list, with the hint shown for each.</summary>
        public Dictionary<string, FunctionDescription> FxExtensionList { get; set; } = new Dictionary<string, FunctionDescription>();

        /// <summary>Functions of the language, offered by the intellisense list and described by the hint.</summary>
        public ISyntaxHelper Helper { get; set; }

        /// <summary>Decorations of this box, besides those of its DecorationScheme.</summary>
        public List<Decoration> Decorations { get; } = new List<Decoration>();

        /// <summary>Shows the format of a known function as a tool tip when "(" is typed after its name.</summary>
        public bool FunctionHintEnabled { get; set; } = true;

        public bool ShowLineNumbers { get; set; }

        public double LineNumberMarginWidth { get; set; }

        public bool IsIntelliSenseVisible => _popup != null && _popup.IsOpen;

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (!FunctionHintEnabled || CaretIndex == 0 || Text[CaretIndex - 1] != '(') return;
            int caret = CaretIndex;
            CaretIndex = caret - 1;
            string name = CurrentWord();
            CaretIndex = caret;
            FunctionDescription fd = null;
            if (FxExtensionList == null || !FxExtensionList.TryGetValue(name, out fd))
                fd = Helper?.functions != null && Helper.functions.Contains(name) ? Helper.GetFunctionDescription(name) : null;
            if (fd != null) ToolTip = fd.Format;
        }

        private Popup _popup;
        private ListBox _list;

        /// <summary>Opens the list of words that start with the word at the caret.</summary>
        public void ShowIntellisense(bool showOnZeroRequests, bool fireGotFocus)
        {
            if (!IsIntellisenseEnable) return;
            string prefix = CurrentWord();
            var words = new List<string>(IntellisenseItems);
            if (ExtensionList != null) words.AddRange(ExtensionList);
            if (FxExtensionList != null) words.AddRange(FxExtensionList.Keys);
            if (Helper?.functions != null) words.AddRange(Helper.functions);
            var matches = words.FindAll(i => i.TrimStart(':', '|', '@').StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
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
