/*
 * Builds a clickable menu of WelriLor panels grouped by category, fetches the chosen panel's XML
 * through FileManager.WelriLorRequest and rewrites it into formData for preview and saving. A menu
 * link is a colon-separated string whose second field is the panel name and whose remaining fields
 * form the request. loadPanel parses a link and sends the request; fillPanel validates the
 * response, inserts the object type, renames root tags by message and extension mode, and raises
 * doPreview. getData and setData move state through a string dictionary, and getData and
 * GetDataForPreview reload the panel named in panelName while _isPanelLoaded is false, which the
 * message-mode checkbox resets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Services;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;

using SolmeNex.Core;
using SolmeNex.DataExchange;
using RegressionTool.Components.Workbench;

namespace RegressionTool.Components.Forms.DataFiles
{
    /// <summary>
    /// Логика взаимодействия для WelriLorGenerateFileForm.xaml
    /// </summary>
    public partial class WelriLorGenerateFileForm : UserControl, IDS_Common
    {
        public enum TypeShape
        {
            UNDEFINE,
            xXSLTSource,
            xXSLTDestination
        }

        /// <summary>
        /// When true, message mode is forced on in both setData and getData, whatever the checkbox
        /// or stored value says.
        /// </summary>
        public static readonly DependencyProperty IsXsltProperty
            = DependencyProperty.Register("IsXslt", typeof(bool),
              typeof(WelriLorGenerateFileForm), new UIPropertyMetadata(false));

        public static readonly DependencyProperty GenericLoadProperty
            = DependencyProperty.Register("GenericLoad", typeof(bool),
              typeof(WelriLorGenerateFileForm), new UIPropertyMetadata(false));

        public TypeShape typeShape { get; set; }

        public bool IsXslt
        {
            get { return (bool)GetValue(IsXsltProperty); }
            set { SetValue(IsXsltProperty, value); }
        }

        public bool GenericLoad
        {
            get { return (bool)GetValue(GenericLoadProperty); }
            // Rebuilds the menu on each set so the ExtractOnly filter in addMenuItems follows the
            // new value; a value set through binding or SetValue bypasses this CLR setter and
            // leaves the menu as built.
            set
            {
                SetValue(GenericLoadProperty, value);
                setMenu();
            }
        }


        /// <summary>
        /// Both flags always read false and their setters ignore the value.
        /// </summary>
        public bool IsLoadFromTaskEnabled
        {
            get { return false; }
            set { }
        }
        public event EventHandler LoadFromTask;

        public bool IsAutoMappingEnabled
        {
            get { return false; }
            set { }
        }



        public WelriLorGenerateFileForm()
        {
            // DataContext points at the control itself so XAML bindings reach its own properties;
            // setMenu must follow InitializeComponent because it fills panelMenu.
            DataContext = this;
            InitializeComponent();
            setMenu();
        }

        /// <summary>
        /// loadingPanel is the panel name shown in panelName, loadingType the gettype value with
        /// its first letter lowered, and loadingExtRootPanel and loadingExt the root and element of
        /// an extension load; loadPanel, menuExtItem_MouseLeftButtonDown or setData fill them.
        /// </summary>
        public string additionalSchema = null;
        public string loadingPanel = null;
        public string loadingType = null;
        public string loadingExtRootPanel = null;
        public string loadingExt = null;

        /// <summary>
        /// Maps a link's panel name (second colon field) to its full link; when two links share a
        /// name the first one added is kept. setMenu clears it along with the menu.
        /// </summary>
        protected Dictionary<string, string> addedLinksToWelriLorMenu = new Dictionary<string, string>();
        /// <summary>
        /// Both paths are only read in by setData; getData derives its own.
        /// </summary>
        protected string xpathRoot = "";
        protected string xpathRecord = "";

        public string baseGroupName = null;
        public string baseElement = null;

        public bool IsSource
        {
            get
            {
                return _IsSource;
            }
            set
            {
                _IsSource = value;
            }
        }
        private bool _IsSource = false;

        /// <summary>
        /// The rewritten response XML; setData fills it by unpacking xmlResult, and each successful
        /// fillPanel replaces it.
        /// </summary>
        public string formData { get; private set; } = null;
        public bool IsPanelLoaded
        {
            get
            {
                return _isPanelLoaded;
            }
        }
        private bool _isPanelLoaded = false;

        /// <summary>
        /// Only keys present in data overwrite fields, so missing keys keep earlier values. A
        /// messageModeCheck value other than the two bool strings leaves the checkbox unchanged.
        /// _isPanelLoaded is not set here, so the next getData or preview reloads the panel named
        /// in panelName, replacing the unpacked formData when a matching menu link exists.
        /// </summary>
        public void setData(System.Collections.Generic.Dictionary<string, string> data)
        {
            if (data.ContainsKey("additionalSchema"))
                additionalSchema = data["additionalSchema"];
            if (data.ContainsKey("panelName"))
            {
                loadingPanel = data["panelName"];
                panelName.Text = data["panelName"];
            }
            if (data.ContainsKey("xmlResult"))
                formData = SolmeNex.Serialization.WorksheetSerializer.UnpackString(data["xmlResult"]);
            if (data.ContainsKey("panelType"))
                loadingType = data["panelType"];
            if (data.ContainsKey("xpathRoot"))
                xpathRoot = data["xpathRoot"];
            if (data.ContainsKey("xpathRecord"))
                xpathRecord = data["xpathRecord"];
            if (IsXslt)
                messageModeCheck.IsChecked = true;
            else if (data.ContainsKey("messageModeCheck"))
            {
                if (data["messageModeCheck"] == bool.TrueString)
                    messageModeCheck.IsChecked = true;
                else if (data["messageModeCheck"] == bool.FalseString)
                    messageModeCheck.IsChecked = false;
            }
        }

        /// <summary>
        /// Loads the panel first if it is not loaded, so formData reflects the current message
        /// mode. xpathRoot is always written as //WelriLor regardless of what setData read.
        /// </summary>
        public Dictionary<string, string> getData()
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            if (!_isPanelLoaded)
                refreshPanel();
            data["xmlResult"] = SolmeNex.Serialization.WorksheetSerializer.PackString(formData);
            data["additionalSchema"] = additionalSchema;
            data["panelName"] = loadingPanel;
            data["panelType"] = loadingType;
            data["xpathRoot"] = "//WelriLor";
            // The record path comes from loadingType when present, otherwise from loadingPanel
            // with its first letter lowered, e.g. "Issuer" gives "//WelriLor/issuer". A one-letter
            // or null loadingPanel writes no xpathRecord.
            if (!string.IsNullOrEmpty(loadingType))
                data["xpathRecord"] = "//WelriLor/" + loadingType;
            else if (loadingPanel?.Length > 1)
                data["xpathRecord"] = "//WelriLor/" + char.ToLowerInvariant(loadingPanel[0]) + loadingPanel.Substring(1);
            if (IsXslt)
                data["messageModeCheck"] = bool.TrueString;
            else
            {
                if ((bool)messageModeCheck.IsChecked)
                    data["messageModeCheck"] = bool.TrueString;
                else
                    data["messageModeCheck"] = bool.FalseString;
            }
            return data;
        }

        /// <summary>
        /// Always returns true; when no load succeeds, xml_data is whatever formData already held,
        /// possibly null.
        /// </summary>
        public bool GetDataForPreview(out string xml_data)
        {
            if (!IsPanelLoaded)
                refreshPanel();
            xml_data = formData;
            return true;
        }

        public event RoutedEventHandler doPreview;
        /// <summary>
        /// Invoked only by fillPanel after a successful load.
        /// </summary>
        private void PreviewPanel()
        {
            doPreview?.Invoke(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Clearing the link map and the panel first keeps repeated calls, one per GenericLoad set,
        /// from duplicating entries. Headers sit at indents 5 and 10 and links at 15; the fixed
        /// DELETEACTIVITY link is appended under Entity after the manager's list.
        /// </summary>
        private void setMenu()
        {
            addedLinksToWelriLorMenu.Clear();
            panelMenu.Children.Clear();
            addMenuHeader("WelriLor-2-0", 5);
            addMenuHeader("Entity", 10);
            addMenuItems("WelriLor-2-0/Entity/", WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.ENTITY, true, false), 15);

            addMenuItems("WelriLor-2-0/Entity/", new string[] { "WelriLor-2-0:DELETEACTIVITY:gettype=http://www.vendor.example/2011/WelriLor-2-0:EntityTransaction&s_entityObject=genericEntity&schema=WelriLor-2-0&xslt=transform-entity-2.xsl" }, 15);

            addMenuHeader("Reference", 10);
            addMenuItems("WelriLor-2-0/Reference/", WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.REFERENCE, true, false), 15);

            addMenuHeader("SMF", 10);
            addMenuItems("WelriLor-2-0/SMF/", WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.SMF, true, false), 15);

            addMenuHeader("Warehouse", 10);
            addMenuItems("WelriLor-2-0/Warehouse/", WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.WAREHOUSE, true, false), 15);

            addMenuHeader("CorporateActions", 10);
            addMenuItems("WelriLor-2-0/CorporateActions/", WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.CORPORATEACTIONS, true, false), 15);

            addMenuHeader("Accounting", 10);
            addMenuItems("WelriLor-2-0/Accounting/", WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.ACCOUNTING, true, false), 15);
        }

        /// <summary>
        /// Adds a bold, non-clickable category caption at the given left indent.
        /// </summary>
        private void addMenuHeader(string name, int pad)
        {
            var txtBox = new TextBlock();
            txtBox.FontFamily = new FontFamily("Arial,Helvetica,sans-serif");
            txtBox.FontSize = 12;
            txtBox.FontWeight = FontWeights.Bold;
            txtBox.VerticalAlignment = VerticalAlignment.Center;
            txtBox.Text = name;
            txtBox.Margin = new Thickness() { Left = pad, Top = 3, Bottom = 2 };
            panelMenu.Children.Add(txtBox);
        }

        /// <summary>
        /// With GenericLoad on, links whose type field is in WelriLorManager.ExtractOnly, matched
        /// as the prefix "WelriLor-2-0:" + type + ":", are left out. Each remaining link becomes an
        /// icon plus an underlined caption whose Tag holds the full link string, which the click
        /// handler passes to loadPanel.
        /// </summary>
        private void addMenuItems(string header, string[] arr, int pad)
        {
            for (int i = 0; i < arr.Length; i++)
            {
                if (GenericLoad)
                {
                    if (WelriLorManager.ExtractOnly.Any(type => arr[i].StartsWith("WelriLor-2-0:" + type + ":")))
                        continue;
                }
                var wrap = new WrapPanel();
                var txtBox = new TextBlock();
                txtBox.FontFamily = new FontFamily("Arial,Helvetica,sans-serif");
                txtBox.FontSize = 10;
                txtBox.TextDecorations = TextDecorations.Underline;
                txtBox.VerticalAlignment = VerticalAlignment.Center;
                // The tooltip joins the first two colon fields with a slash; a link with no colon
                // would make _link[1] throw.
                string[] _link = arr[i].Split(':');
                ToolTipService.SetToolTip(txtBox, _link[0] + "/" + _link[1]);
                txtBox.Text = makeCaption(_link[1]);
                txtBox.Tag = arr[i];
                if (!addedLinksToWelriLorMenu.ContainsKey(_link[1]))
                    addedLinksToWelriLorMenu.Add(_link[1], arr[i]);
                wrap.Margin = new Thickness() { Left = pad };
                txtBox.Cursor = Cursors.Hand;
                txtBox.MouseLeftButtonDown += menuItem_MouseLeftButtonDown;
                var img = new Image();
                img.Height = 8;
                img.Width = 8;
                img.VerticalAlignment = VerticalAlignment.Center;
                img.Stretch = Stretch.Fill;
                // Each link gets its own BitmapImage loaded from the relative component URI.
                var src = new BitmapImage(new Uri("/LANRORO;component/icons/submenu.png", UriKind.Relative));
                img.Source = src;

                wrap.Children.Add(img);
                wrap.Children.Add(txtBox);
                panelMenu.Children.Add(wrap);
            }
        }

        /// <summary>
        /// Set by loadPanel just before the request and cleared by fillPanel on success and on
        /// failure; while set, menu clicks and refreshPanel do nothing.
        /// </summary>
        private bool InProgress = false;

        private void menuItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!InProgress)
            {
                var link = sender as TextBlock;
                if (link != null)
                    loadPanel(link.Tag as string);
            }
        }

        /// <summary>
        /// For a registered name it parses the fifth colon field of the stored link, which sits at
        /// index 4 because the gettype value itself contains colons. The fixed DELETEACTIVITY link
        /// yields "EntityTransaction&amp;s_entityObject=genericEntity&amp;schema=WelriLor-2-0":
        /// group "EntityTransaction" up to the first '&amp;', element "genericEntity" between the
        /// first '=' and the next '&amp;'. A parse failure gives the default pair; an unregistered
        /// SMF, ReferenceObject or Reference root maps to ReferenceTransaction with panelName, any
        /// other unregistered root to the default pair.
        /// </summary>
        public List<string> GetBaseGroupAndElementForExtByLink(string rootPanel, string panelName)
        {
            List<string> arr = new List<string> { "12", "34" };
            if (addedLinksToWelriLorMenu.ContainsKey(rootPanel))
            {
                var reqstr = addedLinksToWelriLorMenu[rootPanel];
                try
                {
                    var vals = reqstr.Split(':');
                    var basegroup = vals[4].Substring(0, vals[4].IndexOf('&'));
                    int first = vals[4].IndexOf("=") + "=".Length;
                    var baseelement = vals[4].Substring(first, vals[4].IndexOf('&', first) - first);
                    arr = new List<string> { basegroup, baseelement };
                }
                catch
                {
                    arr = new List<string> { "12", "34" };
                }
            }
            else
            {
                if (rootPanel == "SMF" || rootPanel == "ReferenceObject" || rootPanel == "Reference")
                {
                    arr = new List<string> { "ReferenceTransaction", panelName };
                }
            }
            return arr;
        }

        /// <summary>
        /// A tag "root__ext" updates loadingExtRootPanel and loadingExt; with no tag the previous
        /// values are reused, and if either is empty nothing loads. The group picks the object
        /// parameter, defaulting to s_referenceObject, and a link is rebuilt in menu-link shape,
        /// e.g. group "EntityTransaction", element "genericEntity", ext "x" gives
        /// "WelriLor-2-0:genericEntity:gettype=…:EntityTransaction&amp;s_entityObject=x&amp;schema=WelriLor-2-0",
        /// which loadPanel parses in extension mode.
        /// </summary>
        private void menuExtItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!InProgress)
            {
                var link = sender as TextBlock;
                if (link != null)
                {
                    var tag = link.Tag as string;
                    if (tag != null)
                    {
                        string[] parts = tag.Split(new string[] { "__" },
                            StringSplitOptions.None);
                        loadingExtRootPanel = parts[0];
                        loadingExt = parts[1];
                    }
                }

                if (string.IsNullOrEmpty(loadingExtRootPanel) || string.IsNullOrEmpty(loadingExt))
                    return;

                var par = GetBaseGroupAndElementForExtByLink(loadingExtRootPanel, loadingExt);
                baseGroupName = null;
                try
                {
                    baseGroupName = par[0];
                }
                catch
                {
                    baseGroupName = null;
                }
                baseElement = null;
                try
                {
                    baseElement = par[1];
                }
                catch
                {
                    baseElement = null;
                }

                string groupUrl = null;
                switch (baseGroupName)
                {
                    case "ReferenceTransaction":
                        groupUrl = "s_referenceObject";
                        break;
                    case "WarehouseTransaction":
                        groupUrl = "s_warehouseObject";
                        break;
                    case "EntityTransaction":
                        groupUrl = "s_entityObject";
                        break;
                    default:
                        groupUrl = "s_referenceObject";
                        break;
                }
                string metod = "WelriLor-2-0:" + baseElement + ":gettype=http://www.vendor.example/2011/WelriLor-2-0:" + baseGroupName
                    + "&" + groupUrl + "=" + loadingExt + "&schema=WelriLor-2-0";

                loadPanel(metod, true);
            }
        }

        /// <summary>
        /// The response is parsed only to validate it; an XRWError root reports its description
        /// attribute, or "Server error" without one, and counts as failure. On failure panelName is
        /// cleared and formData keeps its previous value.
        /// </summary>
        private void fillPanel(string data, bool isExt = false)
        {
            var r = false;
            try
            {
                var xml = new XmlDocument();
                xml.LoadXml(SolmeNex.Core.Utils.ReplaceDOCTYPEinXML(data));
                r = true;
                if (xml != null && xml.DocumentElement != null
                    && xml.DocumentElement.Name == "XRWError")
                {
                    string err = "Server error";
                    try
                    {
                        err = xml.DocumentElement.Attributes["description"].Value;
                    }
                    catch { }
                    ErrorsManager.ReportException(new Exception(err), null);
                    r = false;
                }
            }
            catch
            {
                r = false;
            }
            if (r)
            {
                // A load with no panel name falls back to the extension root, or to "XML".
                if (string.IsNullOrEmpty(loadingPanel))
                {
                    loadingPanel = isExt ? loadingExtRootPanel : "XML";
                }
                data = InsertWelriLorObjectType(data, loadingPanel);
                if (isExt)
                {
                    // The extension element is renamed to the panel name so the rest of the
                    // rewrite treats it like a normal panel.
                    data = fixExtNode(data, loadingExt, loadingPanel);
                }
                // Replace changes every occurrence, so after this rename no XRWRoot tags remain
                // and the root choice below only takes effect for non-extension loads in message
                // mode.
                if (isExt || !(bool)messageModeCheck.IsChecked)
                {
                    data = data.Replace("<XRWRoot", "<" + loadingType).Replace("</XRWRoot", "</" + loadingType);
                }
                // Without the reference transaction marker the root becomes WelriLor; with it, the
                // panel root.
                if (data.IndexOf("XRWObjectType=\"ReferenceTransactionMessage\"") == -1)
                {
                    formData = data.Replace("<XRWRoot", "<WelriLor").Replace("</XRWRoot", "</WelriLor");
                }
                else
                {
                    formData = data.Replace("<XRWRoot", isExt ? "<" + loadingExtRootPanel : "<" + loadingPanel)
                        .Replace("</XRWRoot", isExt ? "</" + loadingExtRootPanel : "</" + loadingPanel);
                }
                panelName.Text = loadingPanel;

                // InProgress is cleared before doPreview fires, so its handlers may start another
                // load.
                InProgress = false;
                PreviewPanel();
            }
            else
            {
                try
                {
                    panelName.Text = "";
                }
                catch { }
                InProgress = false;
            }
        }

        /// <summary>
        /// Splits the link into panel name and request, e.g.
        /// "WelriLor-2-0:Issuer:gettype=ns:IssuerTransaction&amp;schema=WelriLor-2-0" gives panel
        /// "Issuer", type "issuerTransaction", and request
        /// "&amp;gettype=ns:IssuerTransaction&amp;schema=WelriLor-2-0". Fields after the second are
        /// rejoined with colons, since the namespace itself contains them.
        /// </summary>
        private void loadPanel(string url, bool isExt = false)
        {
            string _url = url;
            // Reset on each load and set again only if a parameter contains "schema="; the last
            // such parameter wins.
            additionalSchema = "";

            string[] urluni = _url.Split(':');
            string urlname = "";
            // An extension load leaves loadingPanel as it was and records the link name as
            // loadingExtRootPanel.
            if (isExt)
                loadingExtRootPanel = urluni[1];
            else
                loadingPanel = urluni[1];

            urlname = urluni[2];
            for (int i = 3; i < urluni.Length; i++)
                urlname += ":" + urluni[i];

            var urlparam = urlname.Split('&');
            urlname = "";
            // Each parameter is re-added with a leading '&', so the request always begins with
            // '&'.
            foreach (string t in urlparam)
            {
                urlname = urlname + "&" + t;
                if (t.StartsWith("gettype"))
                {
                    loadingType = t;
                    // For "gettype=ns:IssuerTransaction" in message mode on a non-extension load,
                    // urlname at this point ends with that parameter, so the request asks for
                    // "ns:IssuerTransactionMessage" while loadingType keeps "IssuerTransaction".
                    // Without a colon, loadingType keeps the whole "gettype=…" text before its
                    // first letter is lowered.
                    if (loadingType.LastIndexOf(":") > 0)
                    {
                        loadingType = loadingType.Substring(loadingType.LastIndexOf(":") + 1);
                        if (!isExt && (bool)messageModeCheck.IsChecked)
                        {
                            urlname += "Message";
                        }
                    }
                    loadingType = char.ToLowerInvariant(loadingType[0]) + loadingType.Substring(1);
                }

                if (t.IndexOf("schema=") >= 0)
                {
                    additionalSchema = "&" + t;
                }
            }

            InProgress = true;
            FileManager fm = new FileManager();
            FileManager.FileInfo task_res_fi =
                    fm.WelriLorRequest(urlname, isExt, "GET", "");

            // Marked loaded before fillPanel runs, whatever its outcome.
            _isPanelLoaded = true;

            fillPanel(task_res_fi.FileData, isExt);
        }

        /// <summary>
        /// Reloads, in non-extension mode, the link whose second colon field equals the text in
        /// panelName. break only ends the scan of the current WrapPanel, so a later link with the
        /// same name is loaded as well; any exception is swallowed and leaves formData as it was.
        /// </summary>
        public void refreshPanel()
        {
            if (!InProgress)
            {
                try
                {
                    var ml = panelMenu.Children.OfType<WrapPanel>().ToList();
                    foreach (var _panel in ml)
                    {
                        if (_panel != null)
                        {
                            foreach (UIElement _element in _panel.Children)
                            {
                                var _link = _element as TextBlock;
                                if (_link != null)
                                {
                                    var tag = _link.Tag as string;
                                    if (tag != null)
                                    {
                                        string[] parts = tag.Split(new string[] { ":" },
                                            StringSplitOptions.None);
                                        if (parts.Length > 2 && parts[1] == panelName.Text)
                                        {
                                            loadPanel(tag);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch { }
            }
        }


        /// <summary>
        /// Renames opening tags followed by a space, and closing tags, e.g. with element "bond" and
        /// panel "Issuer", "&lt;bond id=…" and "&lt;/bond&gt;" become "&lt;Issuer id=…" and
        /// "&lt;/Issuer&gt;"; a bare "&lt;bond&gt;" or "&lt;bond/&gt;" is left as is.
        /// </summary>
        private string fixExtNode(string data, string _loadingExt, string _loadingPanel)
        {
            string _data = data;
            _data = _data.Replace("<" + _loadingExt + " ", "<" + _loadingPanel + " ");
            _data = _data.Replace("</" + _loadingExt + ">", "</" + _loadingPanel + ">");
            return _data;
        }

        /// <summary>
        /// Adds XRWExpression to the first objectType element, which must be self-closing; the name
        /// is capitalised and, except for XML2WELRILOR, quoted, e.g. "issuer" becomes "'Issuer'".
        /// The reparse throws on malformed output, but the modified string is still returned.
        /// </summary>
        private string InsertWelriLorObjectType(string responseString, string type, string transformType = "UNDEFINED")
        {
            string responseResult = responseString;
            try
            {
                int startObj = responseResult.IndexOf("<objectType");
                // startObj > 0 leaves a response that begins with "<objectType" unchanged.
                if (startObj > 0 && startObj + 1 < responseResult.Length)
                {
                    int close = responseResult.IndexOf("/>", startObj + 1);
                    if (close > 0)
                    {
                        string objstr = "";
                        if (transformType?.Equals("XML2WELRILOR") == true)
                            objstr = char.ToUpper(type[0]) + type.Substring(1);
                        else
                            objstr = "'" + char.ToUpper(type[0]) + type.Substring(1) + "'";
                        var res = responseResult.Substring(0, close)
                            + " XRWExpression=\"" + objstr + "\"/>"
                            + responseResult.Substring(close + 2);
                        responseResult = res;
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(SolmeNex.Core.Utils.ReplaceDOCTYPEinXML(res));
                    }
                }
            }
            catch { }
            return responseResult;
        }

        /// <summary>
        /// Upper-cases the first character and inserts a space before an upper-case character that
        /// follows a lower-case one, or that precedes a lower-case one. Digits and '_' count as
        /// upper-case because ToUpper leaves them unchanged. Examples: "issuerTransaction" gives
        /// "Issuer Transaction", "ABCDef" gives "ABC Def", "item2" gives "Item 2", and
        /// "DELETEACTIVITY" stays as is.
        /// </summary>
        private string makeCaption(string capt)
        {
            string s = string.Copy(capt);
            string res = "";
            for (int i = 0; i < s.Length; i++)
            {
                if (i == 0)
                {
                    res += s[i].ToString().ToUpper();
                    continue;
                }
                if (s[i].ToString().ToUpper() == s[i].ToString())
                {
                    if (s[i - 1].ToString().ToUpper() != s[i - 1].ToString() && s[i].ToString() != "_") res += " ";
                    else if ((i + 1 < s.Length)
                        && (s[i + 1].ToString().ToUpper() != s[i + 1].ToString())) res += " ";
                    res += s[i].ToString();
                }
                else
                    res += s[i].ToString();
            }
            return res;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Only hides the errMessage element; nothing else is reset.
            errMessage.Visibility = Visibility.Collapsed;
        }

        public void setRawText(string text)
        {

        }

        private void messageModeCheck_Click(object sender, RoutedEventArgs e)
        {
            // The next getData or GetDataForPreview fetches again with the new mode; the click
            // itself sends no request.
            _isPanelLoaded = false;
        }

        public void ResetForm()
        {
        }
    }
}
