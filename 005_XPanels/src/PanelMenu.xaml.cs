/*
 * Builds a clickable menu of panel links inside panelMenu and reports each selection to
 * subscribers through the OnNext event. Item clicks raise OnNext directly with the clicked
 * TextBlock as sender. Clicks on linked headers go through loadPanel instead. loadPanel splits the
 * colon-separated link into the public loadingPanel, baseGroupName, baseElement and categoryName
 * fields, fetches the data synchronously and raises OnNext with the response text as sender.
 * InProgress is set during a header request, and both click handlers ignore input while it is set.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SolmeNex.Core;
using System.Xml;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SolmeNex.DataExchange;


namespace XPanels
{
    /// <summary>
    /// Interaction logic for PanelMenu.xaml
    /// </summary>
    public partial class PanelMenu : UserControl
    {
        /// <summary>
        /// Payload of OnNext: link is the clicked item's tag or the loaded header's full link.
        /// isExpandAll carries the expandAll check box state for item clicks and stays false for
        /// loaded header data.
        /// </summary>
        public class PanelLoadArgs : RoutedEventArgs
        {
            public string link = "";
            public bool? isExpandAll = false;
        }

        /// <summary>
        /// Tag of the last clicked menu item; it keeps "!Empty!" until the first item click.
        /// </summary>
        public string currentLink = "!Empty!";

        public delegate void OnPanelLoadHandler(object sender, PanelLoadArgs e);

        public event OnPanelLoadHandler OnNext;

        /// <summary>
        /// These four fields are filled by loadPanel before its request is sent, so subscribers can
        /// read them while handling OnNext.
        /// </summary>
        public string loadingPanel = null;

        public string baseGroupName = null;

        public string baseElement = null;

        public string categoryName = null;

        private bool InProgress = false;

        /// <summary>
        /// Full link of the header being loaded, echoed back as PanelLoadArgs.link once its data
        /// arrives.
        /// </summary>
        private string lastSelectedPanelLink = "";

        public PanelMenu(bool selectTabPrf = false)
        {
            InitializeComponent();
            // The true branch builds a menu with two extra categories and passes true as the last
            // getPanelList argument.
            if (!selectTabPrf)
                setMenuExtension();
            else
                setMenuExtract();
        }

        private void setMenuExtension()
        {
            // The root header is indented 5 pixels, categories 10 and items 15, which gives a
            // three-level outline.
            addMenuHeader("WelriLor-2-0", 5);

            addMenuHeader("Entity", 10);
            addMenuItems("WelriLor-2-0/Entity/", WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.ENTITY, true, false), 15);

            addMenuHeader("Reference", 10, "WelriLor-2-0:ReferenceObject:gettype=http://www.vendor.example/2011/WelriLor-2-0:ReferenceTransaction&schema=WelriLor-2-0");
            addMenuItems("WelriLor-2-0/Reference/", WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.REFERENCE, true, false), 15);

            addMenuHeader("SMF", 10, "WelriLor-2-0:ReferenceObject:gettype=http://www.vendor.example/2011/WelriLor-2-0:ReferenceTransaction&schema=WelriLor-2-0");
            addMenuItems("WelriLor-2-0/SMF/", WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.SMF, true, false), 15);

            addMenuHeader("Warehouse", 10);
            addMenuItems("WelriLor-2-0/Warehouse/", WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.WAREHOUSE, true, false), 15);
        }

        private void setMenuExtract()
        {
            addMenuHeader("WelriLor-2-0", 5);

            addMenuHeader("Entity", 10);
            addMenuItems("WelriLor-2-0/Entity/", WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.ENTITY, true, true), 15);

            addMenuHeader("Reference", 10, "WelriLor-2-0:ReferenceObject:gettype=http://www.vendor.example/2011/WelriLor-2-0:ReferenceTransaction&schema=WelriLor-2-0");
            addMenuItems("WelriLor-2-0/Reference/", WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.REFERENCE, true, true), 15);

            addMenuHeader("SMF", 10, "WelriLor-2-0:ReferenceObject:gettype=http://www.vendor.example/2011/WelriLor-2-0:ReferenceTransaction&schema=WelriLor-2-0");
            addMenuItems("WelriLor-2-0/SMF/", WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.SMF, true, true), 15);

            addMenuHeader("Warehouse", 10);
            addMenuItems("WelriLor-2-0/Warehouse/", WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.WAREHOUSE, true, true), 15);

            addMenuHeader("CorporateActions", 10);
            addMenuItems("WelriLor-2-0/CorporateActions/", WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.CORPORATEACTIONS, true, true), 15);

            addMenuHeader("Accounting", 10);
            addMenuItems("WelriLor-2-0/Accounting/", WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.ACCOUNTING, true, true), 15);
        }

        private void addMenuHeader(string name, int pad, string link = null)
        {
            TextBlock tb = new TextBlock();
            tb.FontFamily = new FontFamily("Arial,Helvetica,sans-serif");
            tb.FontSize = 12;
            tb.FontWeight = FontWeights.Bold;
            tb.VerticalAlignment = VerticalAlignment.Center;
            tb.Text = name;

            Thickness tMargin = new Thickness();
            tMargin.Left = pad;
            tMargin.Top = 3;
            tMargin.Bottom = 2;
            tb.Margin = tMargin;

            // Only headers given a link are clickable; the link kept in Tag is what
            // categoryItem_MouseLeftButtonDown passes to loadPanel.
            if (!String.IsNullOrEmpty(link))
            {
                tb.TextDecorations = TextDecorations.Underline;
                tb.Tag = link;
                tb.Cursor = Cursors.Hand;
                tb.MouseLeftButtonDown += new MouseButtonEventHandler(categoryItem_MouseLeftButtonDown);
            }
            panelMenu.Children.Add(tb);
        }

        private void addMenuItems(string header, string[] arr, int pad)
        {
            for (int i = 0; i < arr.Length; i++)
            {
                Image img = new Image();
                img.Source = new BitmapImage(new Uri("pack://application:,,,/XPanels;component/icons/Document_Min.png", UriKind.RelativeOrAbsolute));
                img.Width = 16;
                img.Height = 16;

                WrapPanel wp = new WrapPanel();
                TextBlock tb = new TextBlock();
                tb.FontFamily = new FontFamily("Arial,Helvetica,sans-serif");
                tb.FontSize = 10;
                tb.TextDecorations = TextDecorations.Underline;
                tb.VerticalAlignment = VerticalAlignment.Center;
                // Each entry needs at least two colon-separated parts, or array[1] throws
                // IndexOutOfRangeException. The first two parts form the tooltip, the second
                // becomes the caption and the whole entry stays in Tag for OnNext.
                string[] array = arr[i].Split(':');
                tb.ToolTip = array[0]+"/"+array[1];
                tb.Text = makeCaption(array[1]);
                tb.Tag = arr[i];

                Thickness wMargin = new Thickness();
                wMargin.Left = pad;
                wMargin.Top = 4;
                wp.Margin = wMargin;

                tb.Cursor = Cursors.Hand;
                tb.MouseLeftButtonDown += new MouseButtonEventHandler(menuItem_MouseLeftButtonDown);

                wp.Children.Add(img);
                wp.Children.Add(tb);
                panelMenu.Children.Add(wp);
            }
        }

        // Executes when the user clicks the category header
        private void categoryItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (InProgress) return;
            // Passes the header's own text as caption, which loadPanel stores in categoryName.
            loadPanel((sender as TextBlock).Tag as string, (sender as TextBlock).Text);
        }

        // Executes when the user clicks the menu item
        private void menuItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (InProgress) return;
            currentLink = (sender as TextBlock).Tag as string;
            // Here the sender is the clicked TextBlock, while a header load sends the response
            // string, so OnNext subscribers receive two kinds of sender.
            if (OnNext != null) OnNext(sender, new PanelLoadArgs() { link = currentLink, isExpandAll = expandAll.IsChecked });
        }

        //загрузка панели
        void loadPanel(string url, string caption = null)
        {
            string furl = url;
            lastSelectedPanelLink = url;
            // Example: "a:b:c:d:e&f=g" splits into five parts. That gives loadingPanel "b",
            // baseGroupName "e" and a request for "&c:d:e&f=g".
            string[] p = furl.Split(':');
            string uri = "";
            loadingPanel = p[1];
            baseGroupName = null;
            // Takes p[4] up to its first '&'. If the link has fewer than five parts or p[4] has no
            // '&', the exception is swallowed and baseGroupName stays null.
            try { baseGroupName = p[4].Substring(0, p[4].IndexOf('&')); }
            catch { baseGroupName = null; }
            baseElement = null;
            try
            {
                // Reads the value between the key and the next '&'. When both keys occur, the
                // warehouse value wins because it is assigned last. A value with no following '&'
                // throws and leaves baseElement null.
                if (p[4].Contains("s_referenceObject="))
                {
                    int start = p[4].IndexOf("s_referenceObject=") + "s_referenceObject=".Length;
                    baseElement = p[4].Substring(start, p[4].IndexOf('&', start) - start);
                }
                if (p[4].Contains("s_warehouseObject="))
                {
                    int start = p[4].IndexOf("s_warehouseObject=") + "s_warehouseObject=".Length;
                    baseElement = p[4].Substring(start, p[4].IndexOf('&', start) - start);
                }
            }
            catch { baseElement = null; }
            // An empty or missing caption keeps the previous categoryName.
            if (!String.IsNullOrEmpty(caption)) categoryName = caption;
            // Rejoins everything after the second colon, so colons inside the query part survive
            // the split.
            uri = p[2];
            for (int i = 3; i < p.Length; i++) uri = uri + ":" + p[i];

            doRequest("&" + uri);
        }

        private void doRequest(string url)
        {
            // Set before the synchronous request so that clicks arriving meanwhile are ignored;
            // loadPanelData clears it on both of its paths.
            InProgress = true;
            FileManager fm = new FileManager();
            FileManager.FileInfo fi = fm.WelriLorRequest(url, false, "GET", "");
            loadPanelData(fi.FileData);
        }

        void loadPanelData(string response)
        {
            bool IsXml = false;
            // Parses only to test well-formedness; the parsed document is discarded and the raw
            // string is used below.
            try { XmlDocument xml = new XmlDocument(); xml.LoadXml(response); IsXml = true; }
            catch { }
            if (IsXml)
            {
                // Dispatcher.Invoke runs the delegate on the UI thread and waits for it, so
                // subscribers can touch controls.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                {
                    string mess = "";
                    string scurs = "XRWObjectType=\"";
                    // Replaces every XRWRoot in the response with the value of the first
                    // XRWObjectType attribute. If that attribute is absent, mess stays empty and
                    // subscribers receive an empty string.
                    if (response.IndexOf(scurs) > -1)
                    {
                        int i1 = response.IndexOf(scurs) + scurs.Length;
                        int i2 = response.IndexOf("\"", response.IndexOf(scurs) + scurs.Length + 1) - i1;
                        String s = response.Substring(i1, i2);
                        mess = response.Replace("XRWRoot", s);
                    }
                    if (OnNext != null) OnNext(mess, new PanelLoadArgs() { link = lastSelectedPanelLink });
                    InProgress = false;
                }));
            }
            else
            {
                // A non-XML response raises no event; only the busy flag is cleared.
                InProgress = false;
            }
        }

        private string makeCaption(string capt)
        {
            // These two names bypass the general rule, which would turn HoldingSMFs into "Holding
            // SM Fs".
            if (capt == "AccountingNAVforNASDAQ") return "Accounting NAV for NASDAQ";
            else if (capt == "HoldingSMFs") return "Holding SMFs";
            else
            {
                string str = String.Copy(capt);
                string res = "";
                // Uppercases the first character. A later upper-case character gets a space before
                // it if it follows a lower-case one (unless it is '_') or if it is followed by a
                // lower-case one. For example, "cashFlowXML" gives "Cash Flow XML" and "XMLParser"
                // gives "XML Parser".
                for (int i = 0; i < str.Length; i++) {
                    if (i == 0) { res += str[i].ToString().ToUpper(); }
                    else {
                        // A character counts as upper-case when ToUpper leaves it unchanged, so
                        // digits and punctuation count too: "item2" becomes "Item 2".
                        if (str[i].ToString().ToUpper() == str[i].ToString() && str[i].ToString() != " ") {
                            if (str[i-1].ToString().ToUpper() != str[i - 1].ToString() && str[i].ToString() != "_") res = res + ' ';
                            else if (i+1 < str.Length && str[i + 1].ToString().ToUpper() != str[i + 1].ToString()) res = res + ' ';
                            res += str[i].ToString();
                        }
                        else res = res + str[i].ToString();
                    }
                }
                return res;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Collapses errMessage so it is hidden and takes no layout space.
            errMessage.Visibility = Visibility.Collapsed;
        }
    }

    public static class popup
    {
        /// <summary>
        /// One process-wide slot for a PopupChildWindow, null until assigned.
        /// </summary>
        public static PopupChildWindow GlobalWindow = null;
    }
}
