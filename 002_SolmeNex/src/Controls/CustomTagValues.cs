/*
 * A user control that edits a pipe-separated list of key/value alarm settings, with one row per
 * setting: a caption on the left and an editor on the right. The constructor stores the incoming
 * string, then MakeGrid parses it, builds the rows, adds defaults for missing keys and rewrites
 * Value in canonical order. Each editor's change handler passes its key and new text to
 * UpdateMakeAlertString. That method parses Value again, replaces the one key, and writes the
 * whole string back. Every write raises OnValueChanged.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;

namespace SolmeNex.Controls
{
    public class CustomTagValues : UserControl
    {
        //Sample value:
        //"servicenowalert|1|maxprocessingtime|2600|alerttime|09:00|errortime|10:00|"
        public event RoutedEventHandler OnValueChanged;
        /// <summary>
        /// Starts empty, so a control built without a value parses to no pairs and every editor
        /// takes its default.
        /// </summary>
        private string _value = "";
        public string Value
        {
            get { return _value; }
            set
            {
                // Raised on every assignment, even when the string is unchanged; MakeGrid and each
                // editor change assign it.
                _value = value;
                OnValueChanged?.Invoke(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Order here fixes both row order and serialized order, and each caption must stay at the
        /// same index as its name.
        /// </summary>
        private List<string> alarmPropsNames = new List<string>() { "servicenowalert", "alerttime", "errortime", "maxprocessingtime" };
        private List<string> alarmPropsCaptions = new List<string>() { "ServiceNowAlert", "AlertTime", "ErrorTime", "MaxProcessingTime" };
        /// <summary>
        /// When false, the alerttime and errortime rows are left out of the grid.
        /// </summary>
        private bool _hasDataArtifact;

        public CustomTagValues(string value = null, bool hasDataArtifact = false)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // Value must be set before InitPropertyGrid because MakeGrid reads it; a null or
                // empty argument keeps "".
                Value = value;
            }
            _hasDataArtifact = hasDataArtifact;
            InitPropertyGrid();
        }
        private void InitPropertyGrid()
        {
            this.Background = new SolidColorBrush(Color.FromArgb(255, 222, 236, 252));
            this.MinHeight = 50;
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment= VerticalAlignment.Stretch;

            ScrollViewer scrollViewer = new ScrollViewer()
            {
                Content = MakeGrid(Value),
            };
            this.Content = scrollViewer;
        }

        private Grid MakeGrid(string val)
        {
            Grid grid = new Grid() { Background = new SolidColorBrush(Colors.White) };
            grid.Tag = "alaramParsGrid";
            // Editors below add a default for each shown key that is missing, so the rebuilt
            // string covers every shown key.
            SortedDictionary<string, string> alarmVals = ParseAlarmParams(val);

            // Column 0 holds captions, column 1 is the 2-pixel splitter track, column 2 holds
            // editors; the equal star widths split the rest evenly.
            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition() { Width = new GridLength(50, GridUnitType.Star), MinWidth = 10 });
            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition() { Width = new GridLength(2) });
            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition() { Width = new GridLength(50, GridUnitType.Star), MinWidth = 10 });

            string key = null;
            for (int i= 0;i < alarmPropsNames.Count;i++)
            {
                key = alarmPropsNames[i];
                // && binds tighter than ||, so every key gets a row when _hasDataArtifact is set;
                // otherwise all but alerttime and errortime do.
                if (_hasDataArtifact || !key.Equals("alerttime") && !key.Equals("errortime"))
                {
                    grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    string rowVal = "";

                    Border borderProp = new Border() { BorderBrush = new SolidColorBrush(Color.FromArgb(255, 220, 220, 220)), BorderThickness = new Thickness(0, 1, 0, 0) };
                    TextBlock textBlockItem = new TextBlock();
                    if (key.Contains("maxprocessingtime"))
                    {
                        textBlockItem.Text = alarmPropsCaptions[i] + " (sec)";
                    }
                    else
                    {
                        textBlockItem.Text = alarmPropsCaptions[i];
                    }
                    textBlockItem.Margin = new Thickness(5, 0, 0, 0);
                    textBlockItem.HorizontalAlignment = HorizontalAlignment.Stretch;
                    textBlockItem.VerticalAlignment = VerticalAlignment.Center;
                    borderProp.Child = textBlockItem;
                    // Uses the newest row rather than i, because skipped keys would leave gaps
                    // between loop index and row index.
                    borderProp.SetValue(Grid.RowProperty, grid.RowDefinitions.Count - 1);
                    borderProp.SetValue(Grid.ColumnProperty, 0);
                    grid.Children.Add(borderProp);

                    Border borderVal = new Border() { BorderBrush = new SolidColorBrush(Color.FromArgb(255, 220, 220, 220)), BorderThickness = new Thickness(0, 1, 0, 0) };
                    if (key.Equals("servicenowalert"))
                    {
                        CheckBox checkBoxItem = new CheckBox();
                        checkBoxItem.Tag = key;
                        if (alarmVals.TryGetValue(key, out rowVal))
                        {
                            // Only the exact text "1" checks the box; any other stored text, such
                            // as "True", leaves it unchecked.
                            checkBoxItem.IsChecked = rowVal == "1";
                        }
                        else
                        {
                            checkBoxItem.IsChecked = false;
                            alarmVals.Add(key, "0");
                        }
                        checkBoxItem.VerticalAlignment = VerticalAlignment.Center;
                        borderVal.HorizontalAlignment = HorizontalAlignment.Center;
                        // Both handlers pass useNumbers true, so the state is stored as "1" or "0"
                        // rather than "True" or "False".
                        checkBoxItem.Checked += (sender, e) => ChangeInCb(sender as CheckBox, true);
                        checkBoxItem.Unchecked += (sender, e) => ChangeInCb(sender as CheckBox, true);
                        borderVal.Child = checkBoxItem;
                    }
                    else if (key.Equals("category") || key.Equals("subcategory"))
                    {
                        TextBox textBoxItem = new TextBox();
                        textBoxItem.Tag = key;
                        if (alarmVals.TryGetValue(key, out rowVal))
                        {
                            textBoxItem.Text = rowVal;
                        }
                        else
                        {
                            if (key.Equals("category"))
                            {
                                textBoxItem.Text = "Technology Support";
                                alarmVals.Add(key, "Technology Support");
                            }
                            
                            else if (key.Equals("subcategory"))
                            {
                                textBoxItem.Text = "Others";
                                alarmVals.Add(key, "Others");
                            }
                            else 
                            {
                                textBoxItem.Text = "";
                                alarmVals.Add(key, "");
                            }
                        }
                        textBoxItem.BorderThickness = new Thickness(0, 0, 0, 0);
                        textBoxItem.Margin = new Thickness(5, 0, 0, 0);
                        textBoxItem.HorizontalAlignment = HorizontalAlignment.Stretch;
                        textBoxItem.TextChanged += (sender, e) => ChangeInTb(sender as TextBox);
                        borderVal.Child = textBoxItem;
                    }
                    else if (key.Equals("alerttime") || key.Equals("errortime"))
                    {
                        DateTimeUpDown dateTPItem = new DateTimeUpDown();
                        dateTPItem.Tag = key;
                        dateTPItem.Format = Xceed.Wpf.Toolkit.DateTimeFormat.Custom;
                        // Shows and edits only hours and minutes, matching the stored form such as
                        // "09:00".
                        dateTPItem.FormatString = "HH:mm";
                        if (alarmVals.TryGetValue(key, out rowVal))
                        {
                            dateTPItem.Text = rowVal;
                        }
                        else
                        {
                            dateTPItem.Text = "00:00";
                            alarmVals.Add(key, dateTPItem.Text);
                        }
                        dateTPItem.BorderThickness = new Thickness(0, 0, 0, 0);
                        dateTPItem.Margin = new Thickness(5, 0, 0, 0);
                        dateTPItem.TextAlignment = TextAlignment.Center;
                        // The format argument makes the handler store the time as "HH:mm" rather
                        // than a full date string.
                        dateTPItem.ValueChanged += (sender, e) => ChangeInDtb(sender as DateTimeUpDown, "HH:mm");
                        borderVal.Child = dateTPItem;
                    }
                    else
                    {//Pay attention, numeric up down have a lot of types on types: in some places can cause an exceptions
                        IntegerUpDown inTPItem = new IntegerUpDown();
                        inTPItem.Tag = key;
                        inTPItem.FormatString = "N0";
                        // Blocks typed text that is not an integer before it reaches the spinner.
                        inTPItem.PreviewTextInput += (sender, e) => CheckParseEvent(e);
                        if (alarmVals.TryGetValue(key, out rowVal))
                        {
                            // Empty stored text becomes 0, "2600" becomes 2600, and non-numeric
                            // text makes Convert.ToInt32 throw FormatException.
                            inTPItem.Value = string.IsNullOrEmpty(rowVal) ? 0 : Convert.ToInt32(rowVal);
                        }
                        else if ((key.Contains("impact") && !string.IsNullOrEmpty(key)) || 
                            (key.Contains("urgency") && !string.IsNullOrEmpty(key)))
                        {
                            inTPItem.Value = 2;
                            alarmVals.Add(key, Convert.ToString(2));
                        }
                        else
                        {
                            inTPItem.Value = 0;
                            alarmVals.Add(key, Convert.ToString(0));
                        }
                        // Keeps the spinner from stepping below zero.
                        inTPItem.Minimum = 0;
                        inTPItem.BorderThickness = new Thickness(0, 0, 0, 0);
                        inTPItem.Margin = new Thickness(5, 0, 0, 0);
                        inTPItem.TextAlignment = TextAlignment.Center;
                        inTPItem.ValueChanged += (sender, e) => ChangeInNtb(sender as IntegerUpDown);
                        borderVal.Child = inTPItem;
                    }
                    borderVal.SetValue(Grid.RowProperty, grid.RowDefinitions.Count - 1);
                    borderVal.SetValue(Grid.ColumnProperty, 2);
                    grid.Children.Add(borderVal);
                }
            }            
            
            // Serializes in alarmPropsNames order. A time that is set (not empty and not "00:00")
            // is moved to the end. A key absent from alarmVals, such as a hidden time key, gets
            // null from TryGetValue and is written with an empty value, e.g. "alerttime||". The
            // sample value comes back unchanged: "servicenowalert|1|maxprocessingtime|2600|"
            // followed by "alerttime|09:00|errortime|10:00|".
            string temp2 = "";
            StringBuilder sb = new StringBuilder();

            string alertTime = "00:00";
            string errorTime = "00:00";
            foreach (string keyItem in alarmPropsNames)
            {
                alarmVals.TryGetValue(keyItem, out temp2);
                if ((keyItem.Equals("alerttime")) && (!string.IsNullOrEmpty(temp2)) && (temp2 != "00:00"))
                {
                    alertTime = keyItem + "|" + temp2 + "|"; continue;
                }
                if ((keyItem.Equals("errortime")) && (!string.IsNullOrEmpty(temp2)) && (temp2 != "00:00"))
                {
                    errorTime = keyItem + "|" + temp2 + "|"; continue;
                }
                sb.Append(keyItem + "|" + temp2+"|");
            }
            // alertTime starts as "00:00" and changes only when a real time is found. Only a time
            // that is set is appended, with its key.
            if (alertTime != "00:00" || errorTime != "00:00")
            {
                if (alertTime != "00:00") sb.Append(alertTime);
                if (errorTime != "00:00") sb.Append(errorTime);
            }
            // Assigning here raises OnValueChanged while the grid is still being built.
            Value = sb.ToString();

            GridSplitter mySpliter = new GridSplitter()
            {
                ResizeDirection = GridResizeDirection.Columns,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Margin = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.SizeWE
            };
            mySpliter.SetValue(Grid.ColumnProperty, 1);
            // The span covers every row this control can create, so the splitter runs the full
            // height.
            mySpliter.SetValue(Grid.RowSpanProperty, 10);
            grid.Children.Add(mySpliter);

            grid.Margin = new Thickness(0, 0, 0, 5);

            return grid;
        }

        /// <summary>
        /// Splits on '|' and pairs each even-index part with the part after it; the loop bound
        /// drops the empty tail after the last '|'. Pairs are kept only if there are at least as
        /// many as names. The sample gives 9 parts, and 9/2 = 4 ≥ 4 passes. Shorter input such as
        /// "" or "servicenowalert|1|" yields an empty dictionary. A repeated key makes Add throw
        /// ArgumentException.
        /// </summary>
        private SortedDictionary<string,string> ParseAlarmParams(string alarmParams)
        {
            SortedDictionary<string, string> pairs = new SortedDictionary<string, string>();
            string[] parts = alarmParams.Split('|');
            if (parts.Length / 2 >= alarmPropsNames.Count)
            {
                for (int i = 0; i < parts.Length - 1; i += 2)
                {
                    pairs.Add(parts[i], parts[i + 1]);
                }
            }
            return pairs;
        }

        //Changes Form
        private void ChangeInCb(CheckBox checkBox, bool useNumbers = false)
        {
            var newValue = Convert.ToString(checkBox.IsChecked);
            if (useNumbers)
            {
                // A null IsChecked, which only a three-state box has, is stored as "0".
                newValue = checkBox.IsChecked == true ? "1" : "0";
            }
            UpdateMakeAlertString(Convert.ToString(checkBox.Tag), newValue);
        }
        private void ChangeInDtb(DateTimeUpDown dateTimeUd,string format = null)
        {
            var newValue = Convert.ToString(dateTimeUd.Value);
            if (!string.IsNullOrEmpty(format))
            {
                // A cleared picker stores "", which serialization then writes in place as "key||"
                // instead of moving it to the end.
                newValue = "";
                if (dateTimeUd.Value.HasValue)
                {
                    newValue = dateTimeUd.Value.Value.ToString(format);
                }
            }
            UpdateMakeAlertString(Convert.ToString(dateTimeUd.Tag), newValue);
        }
        private void ChangeInTb(TextBox textBox)
        {
            UpdateMakeAlertString(Convert.ToString(textBox.Tag), Convert.ToString(textBox.Text));
        }
        private void ChangeInNtb(IntegerUpDown inTextBox)
        {
            // A cleared spinner has a null Value, which Convert.ToString turns into "".
            UpdateMakeAlertString(Convert.ToString(inTextBox.Tag), Convert.ToString(inTextBox.Value));
        }

        private string UpdateMakeAlertString(string name, string val)
        {
            string result = "";
            string temp2 = "";
            // Value is the only state, so it is parsed again on each change. If it fails the
            // pair-count check, only the changed key survives and the other keys are written with
            // empty values.
            SortedDictionary<string, string> alarmVals = ParseAlarmParams(Value);
            // The indexer adds a missing key or replaces an existing one, unlike Add.
            alarmVals[name] = val;
            string alertTime = "00:00";
            string errorTime = "00:00";
            // Produces the same layout as MakeGrid; ToLower leaves the already lower-case names
            // unchanged.
            foreach (string key in alarmPropsNames)
            {
                alarmVals.TryGetValue(key, out temp2);
                if ((key.Equals("alerttime")) && (!string.IsNullOrEmpty(temp2)) && (temp2 != "00:00"))
                {
                    alertTime = key.ToLower() + "|" + temp2 + "|";
                    continue;
                }
                if ((key.Equals("errortime")) && (!string.IsNullOrEmpty(temp2)) && (temp2 != "00:00"))
                {
                    errorTime = key.ToLower() + "|" + temp2 + "|"; continue;
                }
                result += (key.ToLower() + "|" + temp2 + "|");
            }
            if (alertTime != "00:00" || errorTime != "00:00")
            {
                if (alertTime != "00:00") result += alertTime;
                if (errorTime != "00:00") result += errorTime;
            }
            // Raises OnValueChanged with the rebuilt string.
            Value = result;
            return result;
        }

        private void CheckParseEvent(System.Windows.Input.TextCompositionEventArgs e)
        {
            int value;
            // e.Text holds only the newly typed characters, so digits pass while "-" or "." fail
            // and are dropped.
            if (!int.TryParse(e.Text, out value))
            {
                e.Handled = true;
            }
        }
    }   
}
