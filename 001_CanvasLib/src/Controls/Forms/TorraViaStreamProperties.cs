/*
 * Shows a filterable pick list for one of four kinds of value, chosen by the element name passed
 * in, and reports the chosen entry through Value and its events. The lists are read from
 * TorraViaStreamSingleton.getInstance(). When a list there is empty, the control sends an async
 * XML database request and shows a progress bar until the answer comes back. The answer is parsed
 * and stored back in the singleton, then the list view replaces the progress bar. A text box
 * narrows the list on every keystroke. Choosing an event type also sets a numeric filter on the
 * singleton, which later limits the event-name list.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Controls;

using System.Collections.Generic;
using System.Collections.ObjectModel;


namespace CanvasLib.Controls.Forms
{

   


    public class TorraViaStreamProperties : UserControl
    {

        /// <summary>
        /// Raised every time Value is assigned, including when the list selection sets it, even if
        /// the new text equals the old one.
        /// </summary>
        public event RoutedEventHandler OnValueChanged;
        /// <summary>
        /// Raised after a double click or the Return key in the list, once Value and the type
        /// filter have been updated, so a host can close the picker.
        /// </summary>
        public event RoutedEventHandler ReadyToClose;

        public string Value
        {
            get
            {

                return _value;

            }

            set
            {

                _value = value;

                if (OnValueChanged != null)
                    OnValueChanged(this, new RoutedEventArgs());

            }
        }

        /// <summary>
        /// Receives each stream title from the stream-list answer; it is never cleared between
        /// loads.
        /// </summary>
        ObservableCollection<string> _listOfItems = new ObservableCollection<string>();
        /// <summary>
        /// Holds the reference passed to the constructor, so the stream answer clears and refills
        /// the caller's own list. When it is null, the "Stream" kind does not request the stream
        /// list.
        /// </summary>
        List<string> existingStreams = new List<string>();

        TextBox tbox = new TextBox();
        ListView listV = new ListView();
        Button bt = new Button();
        ProgressBar pb = new ProgressBar();
        /// <summary>
        /// Outer layout: row 0 holds the filter header, and row 1 holds either the progress bar or
        /// the list view. It is a field because ChangeView and TryToDownload swap its children
        /// after MakeGrid returns.
        /// </summary>
        Grid gc = new Grid { Background = new SolidColorBrush(Color.FromArgb(255, 222, 236, 252)) };
        string _value = "";

        string elementName = "";

        /// <summary>
        /// Busy flag: true while a request is outstanding. TryToDownload refuses to start a new
        /// load unless it is false.
        /// </summary>
        bool _status = true;
        /// <summary>
        /// True once the list view sits in row 1. TryToDownload resets it so the next ChangeView
        /// puts the list back in place of the progress bar.
        /// </summary>
        bool _isLoaded = false;
        /// <summary>
        /// Keeps the list's mouse and key handlers from being added again when the list is
        /// reloaded. Otherwise each selection would set Value and raise ReadyToClose once per load.
        /// </summary>
        bool _listHandlersAttached = false;

        /// <summary>
        /// str picks which of the four lists to show, by exact case-sensitive match. tmp is needed
        /// only for the "Stream" kind. The layout is built and any first load is started right
        /// here.
        /// </summary>
        public TorraViaStreamProperties(string str, List<string> tmp = null)
        {
            elementName = str;
            existingStreams = tmp;
            InitPropertyGrid();
        }

        private void InitPropertyGrid()
        {
            // Starts empty, so an unknown element name leaves nothing to show. In online mode that
            // falls through to GetData.
            ObservableCollection<string> t = new ObservableCollection<string>();

            this.Background = new SolidColorBrush(Color.FromArgb(255, 222, 236, 252));
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Stretch;

            if (elementName.Equals("EagleWarehouseEventName"))
            {
                // Event names are key/number pairs; only the key is shown at first. The number is
                // used later to filter by event type.
                foreach (KeyValuePair<string, int> val in TorraViaStreamSingleton.getInstance().GetlistN())
                {
                    t.Add(val.Key);
                }
            }

            if (elementName.Equals("EagleWarehouseEventType"))
            {
                foreach (string val in TorraViaStreamSingleton.getInstance().GetlistE().Values)
                {
                    t.Add(val);
                }
            }

            if (elementName.Equals("EagleAccountingEventName"))
            {
                // For these two kinds the singleton's collection itself becomes the item source,
                // not a copy.
                t = TorraViaStreamSingleton.getInstance().GetlistS();
            }

            if (elementName.Equals("Stream"))
            {
                t = TorraViaStreamSingleton.getInstance().GetlistStreams();
            }

            // Cleared before GetData, which sets it back to true while its request is pending.
            _status = false;
            this.Content = MakeGrid();

            // In offline mode nothing is loaded and the progress bar stays in place of the list.
            if (!SolmeNex.Core.ZenraRel.isOfflineModeEnabled)
            {
                // An empty cached list means no earlier load succeeded, so the data is requested.
                // Otherwise the cached data is shown at once.
                if (t.Count < 1)
                    GetData();
                else
                    ChangeView(t);
            }
                
        }

        /// <summary>
        /// Builds a header row with three columns in 30:150:30 star ratio: the label, the filter
        /// box and the refresh button. It nests that row inside gc above an indeterminate progress
        /// bar. It adds columns and rows to the gc field on each call, and it is called once, from
        /// InitPropertyGrid.
        /// </summary>
        private Grid MakeGrid()
        {
            Grid grid = new Grid { Background = new SolidColorBrush(Color.FromArgb(255, 222, 236, 252)) };
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(30, GridUnitType.Star), MinWidth = 30 });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(150, GridUnitType.Star), MinWidth = 100 });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(30, GridUnitType.Star), MinWidth = 30 });
            RowDefinition righe0 = new RowDefinition();
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            TextBlock text = new TextBlock();
            text.FontFamily = new FontFamily("Segoe UI");
            text.Text = "Filter:";
            text.Margin = new Thickness(2,5,2,2);
            text.HorizontalAlignment = HorizontalAlignment.Center;
            text.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetRow(text, 0);
            Grid.SetColumn(text, 0);
            grid.Children.Add(text);


            //============================== TextBox ===============================
            tbox.TextChanged += (object sender, TextChangedEventArgs e) =>
            {
                var element = sender as TextBox;
                if (element != null)
                    FilterView(element.Text);
            };
            // The Down arrow moves the keyboard from the filter box into the list and selects the
            // first match, so the user can pick with the keyboard only. Marking it handled stops
            // the text box from acting on the key too.
            tbox.PreviewKeyDown += (sender, e) =>
            {
                if (e.Key == System.Windows.Input.Key.Down)
                {
                    e.Handled = true;

                    if (listV.Items.Count != 0)
                    {
                        if (!listV.IsFocused)
                        {
                            System.Windows.Input.Keyboard.Focus(listV);
                            listV.SelectedItem = listV.Items[0];
                        }
                        
                    }
                }

                
            };
            tbox.Margin = new Thickness(2, 5, 2, 2);
            Grid.SetRow(tbox, 0);
            Grid.SetColumn(tbox, 1);
            grid.Children.Add(tbox);


            // The refresh button reloads the current list from the server; TryToDownload ignores
            // the click while a load is running or in offline mode.
            bt.Click += (sender, e) =>
            {
                TryToDownload();
            };
            bt.Margin = new Thickness(2,5,2,2);

            RowDefinition righe;

            //======================= Refresh Button =======================
            try
            {  
                // If the icon resource cannot be loaded, the empty catch leaves the button without
                // content instead of failing construction.
                Image im = new Image();
                im.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LANRORO;component/icons/Refresh_Min.png"));
                
                bt.Content = im;
            }
            catch { }

            // The 17×17 size fits the icon into the header row's auto height.
            bt.Width = 17;
            bt.Height = 17;
            Grid.SetRow(bt, 0);
            Grid.SetColumn(bt, 2);
            grid.Children.Add(bt);

            //============================= Grid ==============================
            gc.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40, GridUnitType.Star), MinWidth = 10 });

            righe = new RowDefinition();
            gc.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            // The header grid sits in gc's row 0, and both gc rows are auto-height, so the list's
            // fixed height sets the total size.
            Grid.SetRow(grid, 0);
            Grid.SetColumn(grid, 0);
            gc.Children.Add(grid);

            gc.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            //========================== ProgressBar ===========================
                pb.IsIndeterminate = true;
                pb.Height = 30;
                pb.Margin = new Thickness(8, 100, 8, 0);
                pb.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetRow(pb, 1);
                Grid.SetColumn(pb, 0);
                gc.Children.Add(pb);

            return gc;
        }


        //======================================================================
        private void ChangeView(ObservableCollection<string> _list)
        {
            if (!_isLoaded)
            {
                gc.Children.Remove(pb);
                listV.ItemsSource = _list;
                listV.Items.Refresh();

                listV.Margin = new Thickness(2, 3, 2, 2);
                listV.Height = 256;


                if (!_listHandlersAttached)
                {
                _listHandlersAttached = true;
                // A single click updates Value and the event-type filter without closing. Double
                // click and Return also raise ReadyToClose.
                listV.MouseLeftButtonUp += (sender, e) =>
                {
                    SetText();
                    SetFilterByPaceType();
                };

                listV.MouseDoubleClick += (sender, e) =>
                {
                    SetText();
                    SetFilterByPaceType();

                    if (ReadyToClose != null)
                        ReadyToClose(this, new RoutedEventArgs());
                };

                listV.PreviewKeyDown += (sender, e) =>
                {
                    if (e.Key == System.Windows.Input.Key.Return)
                    {
                        // Handled stops the Return key from reaching the list's own key handling
                        // after the choice is made.
                        e.Handled = true;

                        SetText();
                        SetFilterByPaceType();

                        if (ReadyToClose != null)
                            ReadyToClose(this, new RoutedEventArgs());
                    }
                };
                }

                Grid.SetRow(listV, 1);
                Grid.SetColumn(listV, 0);
                gc.Children.Add(listV);
                _isLoaded = true;
            }
            else
            {
                listV.Items.Refresh();
            }
        }

        /// <summary>
        /// Rebuilds the shown list from the singleton's current data each time, using a
        /// case-insensitive substring match made by lower-casing both sides. For example, "inv"
        /// matches "Daily Inventory". Blank or whitespace text shows the full list. An element name
        /// outside the four kinds gives an empty list.
        /// </summary>
        public void FilterView(string str)
        {
            if (!string.IsNullOrWhiteSpace(str))
            {
                ObservableCollection<string> t = new ObservableCollection<string>();

                switch (elementName)
                {
                    case "EagleWarehouseEventName":
                        // A positive filter number comes from SetFilterByPaceType. For example,
                        // with filter 5 and the entries ("Load", 5) and ("Purge", 7), only "Load"
                        // can match. Zero or less means no filter by event type.
                        int flt = TorraViaStreamSingleton.getInstance().GetEventNameFilter();

                        foreach (KeyValuePair<string, int> val in TorraViaStreamSingleton.getInstance().GetlistN())
                        {
                            if (flt > 0)
                            {
                                if (flt == val.Value && val.Key.ToLower().Contains(str.ToLower()))
                                {
                                    t.Add(val.Key);
                                }
                            }
                            else
                            {
                                if (val.Key.ToLower().Contains(str.ToLower()))
                                {
                                    t.Add(val.Key);
                                }
                            }
                        }
                        break;

                    case "EagleWarehouseEventType":

                        // Event types are matched and shown by their text only; the dictionary key
                        // is not used here.
                        Dictionary<int, string> aa = TorraViaStreamSingleton.getInstance().GetlistE();
                        foreach (KeyValuePair<int, string> val in aa)
                        {
                            if (val.Value.ToLower().Contains(str.ToLower()))
                            {
                                t.Add(val.Value);
                            }
                        }
                        break;

                    case "EagleAccountingEventName":
                        ObservableCollection<string> n = TorraViaStreamSingleton.getInstance().GetlistS();
                        foreach (string val in n)
                        {
                            if (val.ToLower().Contains(str.ToLower()))
                            {
                                t.Add(val);
                            }
                        }
                        break;

                    case "Stream":
                        ObservableCollection<string> s = TorraViaStreamSingleton.getInstance().GetlistStreams();
                        foreach (string val in s)
                        {
                            if (val.ToLower().Contains(str.ToLower()))
                            {
                                t.Add(val);
                            }
                        }
                        break;
                }

                // A fresh collection is assigned every time, so the item source no longer refers
                // to the singleton's collection after the first filter.
                listV.ItemsSource = t;
                listV.Items.Refresh();

            }
            else
            {
                ObservableCollection<string> t = new ObservableCollection<string>();

                // With no filter text, every entry is shown, but event names are still limited by
                // the event-type number when it is positive.
                switch (elementName)
                {
                    case "EagleWarehouseEventName":
                        int flt = TorraViaStreamSingleton.getInstance().GetEventNameFilter();

                        foreach (KeyValuePair<string, int> val in TorraViaStreamSingleton.getInstance().GetlistN())
                        {
                            if (flt > 0)
                            {
                                if (flt == val.Value)
                                {
                                    t.Add(val.Key);
                                }
                            }
                            else
                            {
                                t.Add(val.Key);
                            }
                        }
                        break;

                    case "EagleWarehouseEventType":
                        Dictionary<int, string> aa = TorraViaStreamSingleton.getInstance().GetlistE();
                        foreach (KeyValuePair<int, string> val in aa)
                        {
                            t.Add(val.Value);
                        }
                        break;

                    case "EagleAccountingEventName":
                        ObservableCollection<string> n = TorraViaStreamSingleton.getInstance().GetlistS();
                        foreach (string val in n)
                        {
                            t.Add(val);
                        }
                        break;

                    case "Stream":
                        ObservableCollection<string> s = TorraViaStreamSingleton.getInstance().GetlistStreams();
                        foreach (string val in s)
                        {
                            t.Add(val);
                        }
                        break;
                }
                
                listV.ItemsSource = t;
                listV.Items.Refresh();
            }
        }

        /// <summary>
        /// Only used by the event-type kind. It looks up the number paired with the chosen text and
        /// stores it as the event-name filter. For example, if the types are {5:"Load"}, choosing
        /// "Load" stores 5. Keys of zero or less never become a filter. If several keys share the
        /// text, the last one met wins.
        /// </summary>
        public void SetFilterByPaceType()
        {
            if (elementName.Equals("EagleWarehouseEventType"))
            {
                Dictionary<int, string> list = TorraViaStreamSingleton.getInstance().GetlistE();

                // ContainsValue filters out a Value that is null or not in the list, before Equals
                // is called on it.
                if (list.ContainsValue(Value))
                {
                    foreach (KeyValuePair<int, string> val in list)
                    {
                        if (val.Key > 0 && Value.Equals(val.Value))
                        {
                            TorraViaStreamSingleton.getInstance().SetEventNameFilter(val.Key);
                        }

                    }
                }             
            }            
        }

        /// <summary>
        /// Clears the event-name filter (sets it to 0), but only when this is the event-type picker
        /// and its Value is empty. A non-empty Value leaves the filter as it is.
        /// </summary>
        public void RemoveFilterByPaceType()
        {
            if (elementName.Equals("EagleWarehouseEventType"))
            {       
                if (string.IsNullOrEmpty(Value))
                {
                    TorraViaStreamSingleton.getInstance().SetEventNameFilter(0);
                }
            }
        }

        /// <summary>
        /// Setting tbox.Text to the text it already holds raises no TextChanged event, so that case
        /// filters directly. A different text filters through the TextChanged handler. Empty text
        /// is set and filtered directly, whatever the box held before.
        /// </summary>
        public void SetFilterBoxText(string text)
        {
            if(tbox != null)
            {
                if(string.IsNullOrEmpty(text))
                {
                    tbox.Text = "";
                    FilterView("");
                }
                else
                {
                    if(tbox.Text.Equals(text))
                        FilterView(text);

                    tbox.Text = text;
                }
            }
        }

        //======================================================================
        private void SetText()
        {
            if (listV.SelectedItem != null)
            {
                Value = listV.SelectedItem as string;
            }
        }

        //======================================================================
        private void GetData()
        {
            string req = null;
            _status = true;

            switch (elementName)
            {
                case "EagleWarehouseEventName":
                    req = GenerateRequestPName();
                    break;

                case "EagleWarehouseEventType":
                    req = GenerateRequestPEv();
                    break;

                case "EagleAccountingEventName":
                    req = GenerateRequestStarN();
                    break;

                case "Stream":
                    if (existingStreams != null)
                    {
                        GetStreamTree();
                        return;
                    }
                    break;
            }

            if (!string.IsNullOrEmpty(req))
            {
                var fm = new SolmeNex.DataExchange.FileManager();
                Action<SolmeNex.DataExchange.WSWelriLorAnsw, string> callbackFinished = ProcessAnswer;
                fm.SendDBRequestAsync(req, callbackFinished);
            }
        }

        //======================================================================
        public void TryToDownload()
        {
            // Reloads only when no request is pending and the app is online. Otherwise the call
            // does nothing.
            if (!_status && !SolmeNex.Core.ZenraRel.isOfflineModeEnabled)
            {                
                // Clearing _isLoaded lets the answer's ChangeView put the list back; the progress
                // bar takes its row for the wait.
                _isLoaded = false;
                gc.Children.Remove(listV);
                Grid.SetRow(pb, 1);
                Grid.SetColumn(pb, 0);
                // The check keeps the bar from being added twice, since it may still be in the
                // grid if no list was ever shown.
                if (!gc.Children.Contains(pb))
                    gc.Children.Add(pb);
                GetData();
                // Filters the cached data at once. When the answer arrives, ProcessAnswer filters
                // again with the same text.
                FilterView(tbox.Text);
            }
        }

        //=============== Funzione di callback, elaborazione risposta ==========
        private void ProcessAnswer(SolmeNex.DataExchange.WSWelriLorAnsw response, string originalRequest)
        {
            if (!string.IsNullOrEmpty(response.message))
            {
                
                ObservableCollection<string> test = new ObservableCollection<string>();

                // ParseAns decides which list to fill from the answer text itself, not from
                // elementName.
                ParseAns(response.message);

                if (elementName.Equals("EagleWarehouseEventName"))
                {
                    List<KeyValuePair<string, int>> aa = TorraViaStreamSingleton.getInstance().GetlistN();
                    foreach (KeyValuePair<string, int> val in aa)
                    {
                        // Trimmed for display, though ParseAns has already trimmed the stored
                        // names.
                        test.Add(val.Key.Trim());
                    }
                }

                if (elementName.Equals("EagleWarehouseEventType"))
                {
                    Dictionary<int, string>.ValueCollection aa = TorraViaStreamSingleton.getInstance().GetlistE().Values;
                    foreach (string val in aa)
                    {
                        test.Add(val.Trim());
                    }
                }

                if (elementName.Equals("EagleAccountingEventName"))
                {
                    // Uses the singleton's own collection here, as InitPropertyGrid does.
                    test = TorraViaStreamSingleton.getInstance().GetlistS();
                }

                ChangeView(test);
                FilterView(tbox.Text);
                _status = false;

            }
            else
            {
                _status = false;
            }
        }

        //=============== Parser
        private void ParseAns(string str)
        {
            System.Xml.XmlDocument xdoc = new System.Xml.XmlDocument();
            // A null resolver stops LoadXml from fetching any external DTD or entity the text
            // refers to.
            xdoc.XmlResolver = null;
            try
            {
                // Malformed XML throws here, and the empty catch below drops the whole answer, so
                // no list is changed.
                xdoc.LoadXml(str);

                if (str.Contains("PROCESS_DESC") && str.Contains("INSTANCE"))
                {
                    // The stored dictionary is cleared before the new rows are read. If a row
                    // later throws, SetlistE is never reached.
                    TorraViaStreamSingleton.getInstance().GetlistE().Clear();
                    Dictionary<int, string> aa = new Dictionary<int, string>();

                    foreach (System.Xml.XmlNode nn in xdoc.GetElementsByTagName("row"))
                    {
                        int n = 0;
                        string h = "";

                        // Only rows with exactly two child elements are read. For example,
                        // <row><PROCESS_DESC> Load </PROCESS_DESC><INSTANCE>5</INSTANCE></row>
                        // becomes entry 5 → "Load". The pair is added as soon as both parts are
                        // set, whichever comes first.
                        if (nn.ChildNodes.Count == 2)
                        {
                            foreach (System.Xml.XmlNode nd in nn.ChildNodes)
                            {
                                if (nd.Name == "PROCESS_DESC")
                                {
                                    h = nd.InnerText;
                                }

                                if (nd.Name == "INSTANCE")
                                {
                                    // Text that is not a number throws, and the catch ends all
                                    // parsing of this answer.
                                    n = Convert.ToInt32(nd.InnerText.ToString());
                                }

                                // An instance of 0 or an empty description means the row is
                                // skipped. A repeated instance number throws on Add and stops the
                                // parse in the same way.
                                if (n != 0 && !string.IsNullOrEmpty(h))
                                {
                                    aa.Add(n, h.Trim());
                                    n = 0; h = "";
                                }
                            }
                        }
                    }
                    TorraViaStreamSingleton.getInstance().SetlistE(aa);
                }

                if (str.Contains("PROCESS_NAME") && str.Contains("EVENT_INSTANCE"))
                {
                    // Same row rules as the block above, but kept as a list of (name, number)
                    // pairs, so repeated names or numbers are allowed.
                    TorraViaStreamSingleton.getInstance().GetlistN().Clear();
                    List<KeyValuePair<string, int>> aa = new List<KeyValuePair<string, int>>();

                    foreach (System.Xml.XmlNode nn in xdoc.GetElementsByTagName("row"))
                    {
                        string h = "";
                        int n = 0;
                        if (nn.ChildNodes.Count == 2)
                        {
                            foreach (System.Xml.XmlNode nd in nn.ChildNodes)
                            {
                                if (nd.Name == "PROCESS_NAME")
                                {
                                    h = nd.InnerText;
                                }

                                if (nd.Name == "EVENT_INSTANCE")
                                {
                                    n = Convert.ToInt32(nd.InnerText.ToString());
                                }

                                if (n != 0 && !string.IsNullOrEmpty(h))
                                {
                                    aa.Add(new KeyValuePair<string, int>(h.Trim(), n));
                                    n = 0; h = "";
                                }
                            }
                        }
                    }
                    TorraViaStreamSingleton.getInstance().SetlistN(aa);
                }

                // Looks for the quoted column name in the raw text. Every NAME element in the
                // document is then taken, not only those in two-column rows.
                if (str.Contains("\"NAME\""))
                {
                    ObservableCollection<string> aa = new ObservableCollection<string>();

                    foreach (System.Xml.XmlNode nn in xdoc.GetElementsByTagName("NAME"))
                    {
                        aa.Add(nn.InnerText.Trim());
                    }
                    TorraViaStreamSingleton.getInstance().SetlistS(aa);
                }
            }
            catch
            {

            }
        }

        //=============== Prendo la lista degli stream
        public void GetStreamTree()
        {
            var request = SolmeNex.DataExchange.WSWelriLor.GenerateStreamListRequest();
            var fm = new SolmeNex.DataExchange.FileManager();
            Action<SolmeNex.DataExchange.WSWelriLorAnsw, string> callbackFinished = ProcessStreamsListAnswer;
            fm.SendDBRequestAsync(request, callbackFinished);
        }

        /// <summary>
        /// On a good answer, rebuilds the caller's stream list from the cursor rows, sorts it,
        /// stores a copy in the singleton and shows it. On a negative answer, only the busy flag is
        /// cleared.
        /// </summary>
        private void ProcessStreamsListAnswer(SolmeNex.DataExchange.WSWelriLorAnsw response, string originalRequest)
        {
            if (!response.isNegative)
            {
                existingStreams.Clear();

                var tmp_ds_list = SolmeNex.DataExchange.WSWelriLor.ParseDBAnswerAsCursor(response.message);

                foreach (var item in tmp_ds_list)
                {
                    var stream_title = item.ContainsKey("msg_stream_title") ? item["msg_stream_title"] : "";
                    // Any direction other than "O", or a missing one, becomes null, so the test
                    // below treats it as not outbound.
                    var stream_direction = item.ContainsKey("stream_direction") && item["stream_direction"] == "O" ? "O" : null;
                    var delivery_format = item.ContainsKey("delivery_format") ? item["delivery_format"] : null;
                    var ruleset_file = item.ContainsKey("ruleset_file") ? item["ruleset_file"] : "";

                    // A stream is kept if its title is set and it is not a non-outbound RAW stream
                    // with a .prf ruleset, unless its title has the default prefix. For example,
                    // title "A" with direction "I", format "RAW" and ruleset "x.PRF" is dropped,
                    // but "welrilor-2-0_default_x" with the same fields is kept.
                    if (!String.IsNullOrEmpty(stream_title) &&
                        (
                            !(stream_direction != "O" && delivery_format == "RAW" && ruleset_file.Trim().ToLower().EndsWith(".prf")) ||
                            stream_title.StartsWith("welrilor-2-0_default_")
                        )
                       )
                    {
                        existingStreams.Add(stream_title);
                    }
                }
                // Sorted with the default string comparer before it is copied into the collection
                // that is shown.
                existingStreams.Sort();


                ObservableCollection<string> listStreamsSR = new ObservableCollection<string>();

                foreach (string val in existingStreams)
                {
                    listStreamsSR.Add(val);
                    _listOfItems.Add(val);
                }

                TorraViaStreamSingleton.getInstance().SetlistStreams(listStreamsSR);

                ChangeView(listStreamsSR);
                FilterView(tbox.Text);
                _status = false;
            }
            else
            {
                _status = false;
            }
        }

        /// <summary>
        /// Builds the query for event types. It gives the same select for the OLEDB and OCI
        /// drivers, with each driver's table naming. The columns it returns, PROCESS_DESC and
        /// INSTANCE, are the tag names ParseAns looks for.
        /// </summary>
        private string GenerateRequestPEv()
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
            "<EagleDBMLRequest version=\"2\">" +
            "<EVENT>" +
            "<MSG_TYPE>MTQUERY</MSG_TYPE>" +
            "<SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE>" +
            "<IMPL DRIVER=\"OLEDB\" SQLTYPE=\"SQL\">select t.PROCESS_DESC, t.INSTANCE from PACE_MASTER.DBO.EVENTS t ORDER BY t.PROCESS_DESC</IMPL>" +
            "<IMPL DRIVER=\"OCI\" SQLTYPE=\"SQL\">select t.PROCESS_DESC, t.INSTANCE from PACE_MASTERDBO.EVENTS t ORDER BY t.PROCESS_DESC</IMPL>" +
            "<INPUT_PAR></INPUT_PAR>" +
            "<RESULT_PAR></RESULT_PAR>" +
            "</EVENT>" +
            "<REQUEST>" +
            "<MSG_TYPE>MTQUERY</MSG_TYPE>" +
            "<SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE>" +
            "<INPUT_PAR></INPUT_PAR>" +
            "</REQUEST>" +
            "</EagleDBMLRequest>";
        }

        /// <summary>
        /// Query for event names and their type numbers. PROCESS_NAME and EVENT_INSTANCE are what
        /// ParseAns uses to fill the name/number list.
        /// </summary>
        private string GenerateRequestPName()
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
            "<EagleDBMLRequest version=\"2\">" +
            "<EVENT>" +
            "<MSG_TYPE>MTQUERY</MSG_TYPE>" +
            "<SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE>" +
            "<IMPL DRIVER=\"OLEDB\" SQLTYPE=\"SQL\">select t.PROCESS_NAME, t.EVENT_INSTANCE from PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF t ORDER BY t.PROCESS_NAME</IMPL>" +
            "<IMPL DRIVER=\"OCI\" SQLTYPE=\"SQL\">select t.PROCESS_NAME, t.EVENT_INSTANCE from PACE_MASTERDBO.EGL_SCHED_PROCESS_DEF t  ORDER BY t.PROCESS_NAME</IMPL>" +
            "<INPUT_PAR></INPUT_PAR>" +
            "<RESULT_PAR></RESULT_PAR>" +
            "</EVENT>" +
            "<REQUEST>" +
            "<MSG_TYPE>MTQUERY</MSG_TYPE>" +
            "<SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE>" +
            "<INPUT_PAR></INPUT_PAR>" +
            "</REQUEST>" +
            "</EagleDBMLRequest>";
        }

        /// <summary>
        /// Query for the accounting-event names, sorted ascending. Its NAME column is what the last
        /// block of ParseAns collects.
        /// </summary>
        private string GenerateRequestStarN()
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
            "<EagleDBMLRequest version=\"2\">" +
            "<EVENT>" +
            "<MSG_TYPE>MTQUERY</MSG_TYPE>" +
            "<SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE>" +
            "<IMPL DRIVER=\"OLEDB\" SQLTYPE=\"SQL\">select t.NAME from MSGCENTER.DBO.schedule t ORDER BY t.NAME ASC</IMPL>" +
            "<IMPL DRIVER=\"OCI\" SQLTYPE=\"SQL\">select t.NAME from MSGCENTER_DBO.SCHEDULE t ORDER BY t.NAME ASC</IMPL>" +
            "<INPUT_PAR></INPUT_PAR>" +
            "<RESULT_PAR></RESULT_PAR>" +
            "</EVENT>" +
            "<REQUEST>" +
            "<MSG_TYPE>MTQUERY</MSG_TYPE>" +
            "<SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE>" +
            "<INPUT_PAR></INPUT_PAR>" +
            "</REQUEST>" +
            "</EagleDBMLRequest>";
        }
    }
}
