/*
 * Lists WelriLor templates and, on a second tab, panel extensions, and turns a clicked entry's
 * colon-separated link into a FileManager request whose XML reply is rewritten into formData. A
 * click goes to loadPanel, which sets loadingPanel or loadingExtRootPanel, loadingType and
 * additionalSchema from the link, then to fillPanel, which checks the reply, renames its
 * placeholder roots and raises doPreview. InProgress blocks clicks between those steps, and
 * _isPanelLoaded tells getData and GetDataForPreview whether to reload the named template through
 * refreshPanel first. setData and getData carry this state as pairs, picking the template or
 * extension form by key and by tab.
 */
using SolmeNex.DataExchange;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;
using SolmeNex.Core;
using SolmeNex.Serialization;
using System.Windows.Threading;
using XPanels;

namespace RegressionTool.Components.Workbench
{
    /// <summary>
    /// Interaction logic for WelriLorDataset.xaml
    /// </summary>
    public partial class WelriLorDataset : UserControl, IDS_Common
    {
        /// <summary>
        /// Panel that lists WelriLor templates and extensions by category, loads the chosen one
        /// through FileManager and keeps the marked-up XML in formData for preview and for
        /// getData/setData round trips.
        /// </summary>
        public WelriLorDataset()
        {
            // The control is its own data context, so bindings without an explicit source resolve
            // against this control's properties.
            this.DataContext = this;
            InitializeComponent();
            tabControl.SelectionChanged += new SelectionChangedEventHandler(tabControl_SelectionChanged);
            // The WelriLor menu is built once at construction; GenericLoad rebuilds it when it
            // changes.
            setMenu();
        }

        void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 1 is the extensions tab; every visit rebuilds its menu, passing false to
            // XPanel, while the refresh link passes true.
            if (tabControl.SelectedIndex == 1)
            {
                LoadExtensionMenu(false);
            }
            else
            {
                // do nothing
            }
        }

        /// <summary>
        /// Always reports false and ignores assignments.
        /// </summary>
        public bool IsAutoMappingEnabled
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Backed by IsXsltProperty; while true, setData and getData treat message mode as on
        /// regardless of the check box.
        /// </summary>
        public bool IsXslt
        {
            get
            {
                return (bool)GetValue(IsXsltProperty);

            }
            set
            {
                SetValue(IsXsltProperty, value);
            }
        }
        bool _IsSource = false;

        /// <summary>
        /// Backed by GenericLoadProperty; while true, addMenuItems leaves out entries of the
        /// WelriLorManager.ExtractOnly types.
        /// </summary>
        public bool GenericLoad
        {
            get
            {
                return (bool)GetValue(GenericLoadProperty);

            }
            set
            {
                SetValue(GenericLoadProperty, value);
                this.setMenu();
            }
        }

        public enum TypeShape { UNDEFINE, xXSLTSource, xXSLTDestination };
        public TypeShape typeShape { get; set; }

        /// <summary>
        /// Always reports false and ignores assignments.
        /// </summary>
        public bool IsLoadFromTaskEnabled { get { return false; } set { } }
        public event EventHandler LoadFromTask;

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

        public static readonly DependencyProperty IsXsltProperty
         = DependencyProperty.Register("IsXslt", typeof(bool),
         typeof(WelriLorDataset), new UIPropertyMetadata(false));

        public static readonly DependencyProperty GenericLoadProperty
         = DependencyProperty.Register("GenericLoad", typeof(bool),
         typeof(WelriLorDataset), new UIPropertyMetadata(false));

        /// <summary>
        /// Holds the rewritten XML from the last successful fillPanel or the unpacked xmlResult
        /// given to setData; a failed load leaves it as it was.
        /// </summary>
        public string formData
        {
            get;
            private set;
        }

        public void ResetForm()
        {
        }

        /// <summary>
        /// xpathRoot and xpathRecord only take values in from setData; getData writes fixed or
        /// derived paths instead of reading them.
        /// </summary>
        protected string xpathRoot = "";

        protected string xpathRecord = "";
        /// <summary>
        /// Both are reset and refilled on every extension click from the pair returned by
        /// GetBaseGroupAndElementForExtByLink.
        /// </summary>
        public string baseGroupName = null;
        public string baseElement = null;

        /// <summary>
        /// Current load state: additionalSchema is reset by each loadPanel and holds the
        /// '&amp;schema=...' token if the link had one; loadingPanel and loadingExtRootPanel take
        /// the link's second field; loadingType is the text after the last colon of the gettype
        /// token with its first letter lowered; loadingExt is the extension name from the menu tag.
        /// </summary>
        public string additionalSchema;
        public string loadingPanel;
        public string loadingType;
        public string loadingExtRootPanel;
        public string loadingExt;


        /// <summary>
        /// Restores state saved by getData. An isExtension value of exactly "True" selects the
        /// extension keys, otherwise the template keys are read; missing keys leave the current
        /// fields as they are, and the selected tab is not changed here.
        /// </summary>
        public void setData(Dictionary<string, string> data)
        {

            if (data.ContainsKey("isExtension") && data["isExtension"] == "True")
            {
                if (data.ContainsKey("xmlResult")) this.formData = WorksheetSerializer.UnpackString(data["xmlResult"]);
                if (data.ContainsKey("extensionName"))
                {
                    loadingExt = data["extensionName"];
                    extensionsName.Text = data["extensionName"];
                }
                if (data.ContainsKey("extensionRootPanel"))
                {
                    loadingExtRootPanel = data["extensionRootPanel"];
                }
                if (data.ContainsKey("xpathRoot")) xpathRoot = data["xpathRoot"];
                if (data.ContainsKey("xpathRecord")) xpathRecord = data["xpathRecord"];
            }
            else
            {
                if (data.ContainsKey("additionalSchema")) additionalSchema = data["additionalSchema"];
                if (data.ContainsKey("panelName"))
                {
                    loadingPanel = data["panelName"];
                    panelName.Text = data["panelName"];
                }
                if (data.ContainsKey("xmlResult")) this.formData = WorksheetSerializer.UnpackString(data["xmlResult"]);
                if (data.ContainsKey("panelType")) loadingType = data["panelType"];
                if (data.ContainsKey("xpathRoot")) xpathRoot = data["xpathRoot"];
                if (data.ContainsKey("xpathRecord")) xpathRecord = data["xpathRecord"];

                // IsXslt forces message mode on; otherwise only the exact strings "True" and
                // "False" change the check box, and any other value leaves it alone.
                if (IsXslt) messageModeCheck.IsChecked = true; else
                    if (data.ContainsKey("messageModeCheck"))
                {
                    if (data["messageModeCheck"] == "True")
                        messageModeCheck.IsChecked = true;
                    else if (data["messageModeCheck"] == "False")
                        messageModeCheck.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Maps each template's second link field, its panel name, to the full menu link; setMenu
        /// clears and refills it and GetBaseGroupAndElementForExtByLink reads it.
        /// </summary>
        protected Dictionary<string, string> addedLinksToWelriLorMenu = new Dictionary<string, string>();

        /// <summary>
        /// Packs the current state for saving. If the panel is not marked loaded, refreshPanel
        /// first reloads the template named in panelName, so a changed message mode takes effect;
        /// tab 0 writes the template form, any other tab the extension form with isExtension set.
        /// </summary>
        public Dictionary<string, string> getData()
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            if (!_isPanelLoaded) refreshPanel();

            data["xmlResult"] = WorksheetSerializer.PackString(this.formData);

            if (tabControl.SelectedIndex == 0)
            {
                data["additionalSchema"] = this.additionalSchema;
                data["panelName"] = this.loadingPanel;
                data["panelType"] = this.loadingType;
                data["xpathRoot"] = "//WelriLor";
                // If there is no type, the record name comes from the panel name with its first
                // letter lowered, for example "ReferenceObject" gives "//WelriLor/referenceObject".
                // Names of one character or fewer, or no name, produce no xpathRecord at all.
                if (!string.IsNullOrEmpty(this.loadingType)) // template has root tag from schema (root = panel name -> has no type)
                    data["xpathRecord"] = "//WelriLor/" + this.loadingType;
                else if (this.loadingPanel?.Length > 1)
                    data["xpathRecord"] = "//WelriLor/" + char.ToLowerInvariant(this.loadingPanel[0]) + this.loadingPanel.Substring(1);
                // Saved as bool.ToString text, which setData compares against "True" and "False".
                if (IsXslt) data["messageModeCheck"] = true.ToString(); else
                {
                    if (messageModeCheck.IsChecked.Value)
                        data["messageModeCheck"] = true.ToString();
                    else
                        data["messageModeCheck"] = false.ToString();
                }
            }
            else
            {
                data["isExtension"] = true.ToString();
                data["extensionName"] = this.loadingExt;
                data["extensionRootPanel"] = this.loadingExtRootPanel;
                // Extensions always save the WelriLor-2-0 schema, whatever additionalSchema holds.
                data["additionalSchema"] = "&schema=WelriLor-2-0";
                data["xpathRoot"] = "//WelriLor";
                // The type check uses loadingType, which loadPanel also sets for extensions; with
                // no type, the record and panel type come from loadingExtRootPanel with its first
                // letter lowered.
                if (!string.IsNullOrEmpty(this.loadingType)) // template has root tag from schema (root = panel name -> has no type)
                {
                    data["xpathRecord"] = "//WelriLor/" + this.loadingType;
                    data["panelType"] = this.loadingType;
                }
                else if (this.loadingExtRootPanel?.Length > 1)
                {
                    data["xpathRecord"] = "//WelriLor/" + char.ToLowerInvariant(this.loadingExtRootPanel[0]) + this.loadingExtRootPanel.Substring(1);
                    data["panelType"] = char.ToLowerInvariant(this.loadingExtRootPanel[0]) + this.loadingExtRootPanel.Substring(1);
                }
            }
            return data;
        }

        /// <summary>
        /// Reloads first when the panel is not marked loaded, then hands out formData as it stands;
        /// it returns true even when formData is null or the load failed.
        /// </summary>
        public bool GetDataForPreview(out string xml_data)
        {
            if (!IsPanelLoaded)
            {
                refreshPanel();
            }
            xml_data = formData;
            return true;
        }

        /// <summary>
        /// Raises doPreview with this control as sender, only when a handler is attached.
        /// </summary>
        private void PreviewPanel()
        {
            if (doPreview != null)
                doPreview(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Set true by each loadPanel before fillPanel runs, whatever the reply; cleared only by
        /// the message-mode check box.
        /// </summary>
        bool _isPanelLoaded = false;
        public bool IsPanelLoaded
        {
            get
            {
                return _isPanelLoaded;
            }
        }


        public event RoutedEventHandler doPreview;

        /// <summary>
        /// Rebuilds the extension tab: one top heading, then for each root panel a heading and its
        /// extension links; forse is handed on to XPanel.GetAllExtensionsForAllPanels.
        /// </summary>
        private void LoadExtensionMenu(bool forse = false)
        {
            extensionsMenu.Children.Clear();
            var theDictionary = XPanel.GetAllExtensionsForAllPanels(forse);
            addMenuHeader("Available Extensions", 5, true);
            foreach (var entry in theDictionary)
            {
                addMenuHeader(entry.Key, 10, true);
                addExtMenuItems(entry.Key, entry.Value, 15);
            }
        }

        /// <summary>
        /// Clears the link map along with the menu, so names from an earlier build cannot be
        /// matched later; headings sit at padding 5 and 10, entries at 15.
        /// </summary>
        private void setMenu()
        {
            addedLinksToWelriLorMenu.Clear();
            panelMenu.Children.Clear();
            addMenuHeader("WelriLor-2-0", 5);
            addMenuHeader("Entity", 10); // INDEX-19210 
            addMenuItems("WelriLor-2-0/Entity/", WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.ENTITY, true), 15);
            addMenuHeader("Reference", 10); // INDEX-19213, INDEX-19214
            addMenuItems("WelriLor-2-0/Reference/", WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.REFERENCE, true), 15);
            addMenuHeader("SMF", 10); // INDEX-19167 
            addMenuItems("WelriLor-2-0/SMF/", WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.SMF, true), 15);
            addMenuHeader("Warehouse", 10); // INDEX-18774 - Added Init method and new panels (VersionInfo, PackageInfo, LogicProgram)
            addMenuItems("WelriLor-2-0/Warehouse/", WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.WAREHOUSE, true), 15);
            addMenuHeader("CorporateActions", 10); // INDEX-19199
            addMenuItems("WelriLor-2-0/CorporateActions/", WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.CORPORATEACTIONS, true), 15);
            addMenuHeader("Accounting", 10);
            addMenuItems("WelriLor-2-0/Accounting/", WelriLorManager.getPanelList(WelriLorManager.WelriLorBase.ACCOUNTING, true), 15);
        }

        /// <summary>
        /// isForExtMenu sends the heading to the extension tab's menu instead of the template menu.
        /// </summary>
        private void addMenuHeader(string name, int pad, bool isForExtMenu = false)
        {
            TextBlock block = new TextBlock();
            block.FontFamily = new FontFamily("Arial,Helvetica,sans-serif");
            block.FontSize = 12;
            block.FontWeight = FontWeights.Bold;
            block.VerticalAlignment = VerticalAlignment.Center;
            block.Text = name;
            block.Margin = new Thickness()
            {
                Left = pad,
                Top = 3,
                Bottom = 2,
            };
            if (isForExtMenu)
                extensionsMenu.Children.Add(block);
            else
                panelMenu.Children.Add(block);
        }

        /// <summary>
        /// Each entry is a colon-separated link whose second field is the panel name, used for the
        /// caption, tooltip, link-map key and refreshPanel matching; the whole link stays in Tag
        /// for loadPanel.
        /// </summary>
        private void addMenuItems(string header, string[] arr, int pad)
        {
            for (int i = 0; i < arr.Length; i++)
            {
                // While GenericLoad is true, entries whose URL starts with "WelriLor-2-0:<type>:"
                // for a type in ExtractOnly are left out of the menu and out of the link map.
                if (GenericLoad && WelriLorManager.ExtractOnly.Any(type => arr[i].StartsWith("WelriLor-2-0:" + type + ":")))
                {
                    continue; // skip!
                }

                WrapPanel wp = new WrapPanel();
                TextBlock block = new TextBlock();
                block.FontFamily = new FontFamily("Arial,Helvetica,sans-serif");
                block.FontSize = 10;
                block.TextDecorations = System.Windows.TextDecorations.Underline;
                block.VerticalAlignment = VerticalAlignment.Center;
                // For 'WelriLor-2-0:referenceObject:...' the tooltip becomes
                // 'WelriLor-2-0/referenceObject' and the caption 'Reference Object'.
                string[] tArr = arr[i].Split(new char[] { ':' });

                ToolTipService.SetToolTip(block, tArr[0] + "/" + tArr[1]);

                block.Text = makeCaption(tArr[1]);
                block.Tag = arr[i];

                // A name that appears in more than one category keeps the link of its first
                // occurrence.
                if (!addedLinksToWelriLorMenu.ContainsKey(tArr[1])) addedLinksToWelriLorMenu.Add(tArr[1], arr[i]);

                Thickness th = new Thickness();
                th.Left = pad;
                wp.Margin = th;

                block.Cursor = Cursors.Hand;
                block.MouseLeftButtonDown += new MouseButtonEventHandler(menuItem_MouseLeftButtonDown);


                Image arr_left = new Image();
                arr_left.Height = 8;
                arr_left.Width = 8;
                arr_left.VerticalAlignment = VerticalAlignment.Center;

                arr_left.Stretch = Stretch.Fill;
                BitmapImage bm = new BitmapImage(new Uri(@"/LANRORO;component/icons/submenu.png"
                    , UriKind.Relative));
                arr_left.Source = bm;

                wp.Children.Add(arr_left);
                wp.Children.Add(block);
                panelMenu.Children.Add(wp);
            }
        }

        /// <summary>
        /// Null or empty lists add nothing. Names are sorted case-insensitively under the current
        /// culture, and each Tag is 'rootPanel__extension', which menuExtItem_MouseLeftButtonDown
        /// splits again on '__'.
        /// </summary>
        private void addExtMenuItems(string header, List<string> arr, int pad)
        {
            if (arr == null || arr.Count == 0) return;

            string[] sortArr = arr.ToArray();
            if (sortArr.Length > 1)
            {
                Array.Sort<string>(sortArr, delegate(string x, string y) { return string.Compare(x, y, StringComparison.CurrentCultureIgnoreCase); });
            }

            for (int i = 0; i < sortArr.Length; i++)
            {
                WrapPanel wp = new WrapPanel();
                TextBlock block = new TextBlock();
                block.FontFamily = new FontFamily("Arial,Helvetica,sans-serif");
                block.FontSize = 10;
                block.TextDecorations = System.Windows.TextDecorations.Underline;
                block.VerticalAlignment = VerticalAlignment.Center;

                ToolTipService.SetToolTip(block, header + "/" + sortArr[i]);

                block.Text = sortArr[i];
                block.Tag = header + "__" + sortArr[i];

                Thickness th = new Thickness();
                th.Left = pad;
                wp.Margin = th;

                block.Cursor = Cursors.Hand;
                block.MouseLeftButtonDown += new MouseButtonEventHandler(menuExtItem_MouseLeftButtonDown);


                Image arr_left = new Image();
                arr_left.Height = 8;
                arr_left.Width = 8;
                arr_left.VerticalAlignment = VerticalAlignment.Center;

                arr_left.Stretch = Stretch.Fill;
                BitmapImage bm = new BitmapImage(new Uri(@"/LANRORO;component/icons/submenu.png"
                    , UriKind.Relative));
                arr_left.Source = bm;

                wp.Children.Add(arr_left);
                wp.Children.Add(block);
                extensionsMenu.Children.Add(wp);
            }
        }
        /// <summary>
        /// Set by loadPanel before the server request and cleared at the end of fillPanel; while
        /// set, menu clicks and refreshPanel do nothing.
        /// </summary>
        private bool InProgress = false;
        private void menuItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (InProgress) return;

            TextBlock block = sender as TextBlock;
            if (block != null)
            {
                string url = block.Tag as String;
                loadPanel(url, false);
            }
        } 

        /// <summary>
        /// Returns two items that menuExtItem_MouseLeftButtonDown takes as baseGroupName, then
        /// baseElement. For a root panel in the link map, the fifth colon-separated field of its
        /// link is cut: the text before the first '&amp;' comes first, and the value after the
        /// first '=' up to the next '&amp;' second, so
        /// 'G&amp;s_referenceObject=X&amp;schema=WelriLor-2-0' gives G and X. Any parse error, or
        /// an unknown root other than the three named below, yields the fixed pair "12", "34".
        /// </summary>
        public List<string> GetBaseGroupAndElementForExtByLink(string rootPanel, string panelName)
        {
            List<string> res = new List<string> { "12", "34" };
            if (addedLinksToWelriLorMenu.ContainsKey(rootPanel))
            {
                string url = addedLinksToWelriLorMenu[rootPanel];
                try
                {
                    string[] tArr = url.Split(new char[] { ':' });
                    string baseElem = tArr[4].Substring(0, tArr[4].IndexOf('&'));

                    int idx = tArr[4].IndexOf("=") + "=".Length;
                    string baseGr = tArr[4].Substring(idx, tArr[4].IndexOf('&', idx) - idx);
                    res = new List<string> { baseElem, baseGr };
                }
                catch
                {
                    res = new List<string> { "12", "34" };
                }
            }
            else
            {
                // Root panels missing from the map but named SMF, ReferenceObject or Reference
                // fall back to ReferenceTransaction, with the extension name second.
                if (rootPanel == "SMF" || rootPanel == "ReferenceObject" || rootPanel == "Reference")
                {
                    res = new List<string> { "ReferenceTransaction", panelName } ; 
                }
            }
            return res;
        }

        /// <summary>
        /// If the sender has no string Tag, the previous loadingExtRootPanel and loadingExt are
        /// reused, and the click is dropped only when one of them is empty.
        /// </summary>
        private void menuExtItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (InProgress) return;
            TextBlock block = sender as TextBlock;
            if (block != null)
            {
                string tag = block.Tag as String;
                if (tag != null)
                {
                    var tagTag = tag.Split(new string[] { "__" }, StringSplitOptions.None);
                    loadingExtRootPanel = tagTag[0];
                    loadingExt = tagTag[1];
                }
            }

            if (string.IsNullOrEmpty(loadingExtRootPanel) || string.IsNullOrEmpty(loadingExt)) return;

            List<string> resGr = GetBaseGroupAndElementForExtByLink(loadingExtRootPanel, loadingExt);

            // INDEX-20411 - for loading the extension I need baseElementName
            baseGroupName = null;
            try
            {
                baseGroupName = resGr[0];
            }
            catch
            {
                baseGroupName = null;
            }

            baseElement = null;
            try
            {
                baseElement = resGr[1];
            }
            catch
            {
                baseElement = null;
            }

            string refstr;
            // The group picks the request parameter that carries the extension name; unknown
            // groups, including the fixed fallback pair, use s_referenceObject.
            switch (baseGroupName)
            {
                case "ReferenceTransaction":
                    refstr = "s_referenceObject";
                    break;
                case "WarehouseTransaction":
                    refstr = "s_warehouseObject";
                    break;
                case "EntityTransaction":
                    refstr = "s_entityObject";
                    break;
                default: // is not a transaction, no extensions for this type
                    refstr = "s_referenceObject";
                    break;
            }

            // The link keeps a template entry's colon layout, so loadPanel reads baseElement as
            // the root panel and baseGroupName, the text after the last colon of the gettype
            // token, as the type.
            string url = "WelriLor-2-0:" + baseElement + ":gettype=http://www.elderen.com/2011/WelriLor-2-0:" + baseGroupName + "&" +  refstr + "=" + loadingExt + "&schema=WelriLor-2-0";
            loadPanel(url, true);
        }

        /// <summary>
        /// Validates the reply, rewrites its placeholder roots and stores it in formData. Both
        /// outcomes clear InProgress; only success raises doPreview and shows the loaded name,
        /// while failure blanks the name box and keeps the old formData.
        /// </summary>
        private void fillPanel(string data, bool isExt = false)
        {
            #region Check correcnes of XML data
            bool OK = false;
            try
            {
                XmlDocument doc = new XmlDocument();
                // The reply goes through Utils.ReplaceDOCTYPEinXML before parsing; the parsed
                // document is used only for this check and the error test.
                doc.LoadXml(SolmeNex.Core.Utils.ReplaceDOCTYPEinXML(data));
                OK = true;
                // A well-formed reply whose root is XRWError counts as a failure and is reported
                // with its description attribute, or "Server error" when that attribute is
                // missing.
                if (doc != null && doc.DocumentElement != null && doc.DocumentElement.Name == "XRWError")
                {
                    string description = "Server error";
                    try
                    {
                        description = doc.DocumentElement.Attributes["description"].Value;
                    }
                    catch
                    {
                    }
                    ErrorsManager.ReportException(new Exception(description), null);
                    OK = false;
                }
            }
            catch
            {
                OK = false;
            }
            #endregion

            if (OK)
            {
                #region It seems to be XML serialized
                // Without a panel name, extension loads use their root panel and template loads
                // the name XML.
                if (string.IsNullOrEmpty(loadingPanel))
                {
                    loadingPanel = (isExt) ? loadingExtRootPanel : "XML";
                }

                // For extensions, loadingPanel is also the name passed here and to fixExtNode.
                data = InsertWelriLorObjectType(data, loadingPanel);

                if (isExt)
                {
                    data = fixExtNode(data, loadingExt, loadingPanel); // INDEX-21765, INDEX-21785 Transform delete profital father element on object type between
                }

                // Order matters: after this rename no XRWRoot tags remain, so the WelriLor or
                // panel-root rename below changes nothing; only templates in message mode reach
                // that rename with XRWRoot still present.
                if (isExt || !messageModeCheck.IsChecked.Value)
                {
                    data = data.Replace("<XRWRoot", "<" + loadingType)
                               .Replace("</XRWRoot", "</" + loadingType);
                }

                // Without the reference transaction marker the root becomes WelriLor; with it, the
                // panel root.
                if (data.IndexOf("XRWObjectType=\"ReferenceTransactionMessage\"") == -1)
                {
                    formData = data.Replace("<XRWRoot", "<WelriLor")
                                   .Replace("</XRWRoot", "</WelriLor");
                }
                else
                {
                    formData = data.Replace("<XRWRoot", isExt ? ("<" + loadingExtRootPanel) : ("<" + loadingPanel))
                                   .Replace("</XRWRoot", isExt ? ("</" + loadingExtRootPanel) : ("</" + loadingPanel));
                }
                if (isExt)
                {
                    extensionsName.Text = loadingExt;
                }
                else
                {
                    panelName.Text = loadingPanel;
                }
                InProgress = false;
                PreviewPanel();
                #endregion
            }
            else
            {
                #region Seems to be text panel
                try
                {
                    if (isExt)
                    {
                        extensionsName.Text = "";
                    }
                    else
                    {
                        panelName.Text = "";
                    }
                }
                catch { }
                InProgress = false;
                #endregion
            }
        }

        /// <summary>
        /// Parses a menu link 'schema:name:request...' and fetches it. Fields after the second are
        /// rejoined with colons, since the gettype value contains colons, and the request is
        /// rebuilt from its '&amp;' tokens, each with a leading '&amp;'. For example, a template
        /// link whose gettype ends ':ReferenceObject', with message mode on, sends
        /// '&amp;gettype=...:ReferenceObjectMessage&amp;...' and sets loadingType to
        /// referenceObject.
        /// </summary>
        private void loadPanel(string url, bool isExt = false)
        {
            string expr = url;
            // Reset here so a link without a schema token leaves it empty.
            additionalSchema = "";

            string[] arr = expr.Split(new char[] { ':' });
            string welriLorRequest = "";

            if (isExt)
            {
                loadingExtRootPanel = arr[1];
            }
            else
            {
                loadingPanel = arr[1];
            }
            welriLorRequest = arr[2];
            for (int i = 3; i < arr.Length; i++)
                welriLorRequest += ":" + arr[i];
            string[] tArr = welriLorRequest.Split(new char[] { '&' });
            welriLorRequest = "";
            foreach (string t in tArr)
            {
                welriLorRequest += "&" + t;
                if (t.StartsWith("gettype"))
                {
                    loadingType = t;
                    // Message mode appends 'Message' only to template requests, and only when the
                    // gettype token has a colon past its first character.
                    if (loadingType.LastIndexOf(":") > 0)
                    {
                        loadingType = loadingType.Substring(loadingType.LastIndexOf(":") + 1);
                        if (!isExt)
                            if (messageModeCheck.IsChecked.Value)
                            {
                                welriLorRequest += "Message";
                            }
                    }
                    // The first letter is lowered whether or not a colon was found.
                    loadingType = char.ToLowerInvariant(loadingType[0]) + loadingType.Substring(1);
                }

                if (t.IndexOf("schema=") >= 0)
                {
                    additionalSchema = "&" + t;
                }
            }

            // Set before the request so clicks during it are ignored; fillPanel clears it.
            InProgress = true;

            FileManager fileManager = new FileManager();

            FileManager.FileInfo answer = fileManager.WelriLorRequest(welriLorRequest, isExt);

            // Marked loaded before the reply is checked, so a failed load still counts as loaded.
            _isPanelLoaded = true;

            fillPanel(answer.FileData, isExt);
        }

        /// <summary>
        /// Reloads the template whose name panelName shows by searching the template menu for a
        /// link with that second field; does nothing while a load runs, swallows any exception, and
        /// never reloads extensions.
        /// </summary>
        public void refreshPanel()
        {
            if (!InProgress)
            {
                try
                {
                    List<WrapPanel> childActivate = panelMenu.Children.OfType<WrapPanel>().ToList<WrapPanel>();
                    foreach (WrapPanel wp in childActivate)
                        if (wp != null)
                        {
                            foreach (var component in wp.Children)
                                if (component is TextBlock)
                                {
                                    string url = ((TextBlock)component).Tag as String;
                                    if (url != null)
                                    {
                                        string[] tArr = url.Split(new char[] { ':' });
                                        if ((tArr.Length > 2) && (tArr[1] == panelName.Text))
                                        {
                                            loadPanel(url);
                                            // The break only leaves this WrapPanel's children; the
                                            // outer loop continues, so each further menu entry
                                            // with the same name is loaded too.
                                            break;
                                        }
                                    }
                                }
                        }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Renames elements named after the extension to the panel name: opening tags match only
        /// when a space follows the name and closing tags only as '&lt;/name&gt;', so tags written
        /// '&lt;name&gt;' or '&lt;name/&gt;' keep their name.
        /// </summary>
        private string fixExtNode(string data, string _loadingExt, string _loadingPanel) // INDEX-21765, INDEX-21785 Transform delete profital father element on object type between
        {
            string res = data;
            res = res.Replace("<" + _loadingExt + " ", "<" + _loadingPanel + " ");
            res = res.Replace("</" + _loadingExt + ">", "</" + _loadingPanel + ">");
            return res;
        }

        /// <summary>
        /// Adds an XRWExpression attribute holding the capitalised type (quoted unless
        /// transformType is XML2WELRILOR) to the first self-closing objectType element. On any
        /// failure the input is returned unchanged.
        /// </summary>
        private string InsertWelriLorObjectType(string responseString, string type, string transformType = "UNDEFINED")
        {
            // It's a useful feature to mark object type in WelriLor panel.

            string res = responseString;

            try
            {
                // startId > 0 means an objectType at the very start is not marked. The attribute
                // goes before the first '/>' after it, so type 'referenceObject' gives
                // XRWExpression="'ReferenceObject'"; an empty type throws before res changes.
                int startId = res.IndexOf("<objectType");

                if (startId > 0 && startId + 1 < res.Length)
                {
                    int endId = res.IndexOf("/>", startId + 1);
                    if (endId > 0)
                    {
                        string XRWExpression = "";
                        if (transformType != null && transformType.Equals("XML2WELRILOR"))
                            XRWExpression = char.ToUpper(type[0]) + type.Substring(1);
                        else
                            XRWExpression = "'" + char.ToUpper(type[0]) + type.Substring(1) + "'";

                        res = res.Substring(0, endId) + " XRWExpression=\"" + XRWExpression + "\"/>" + res.Substring(endId + 2);

                        // The re-parse is only a check; if it throws, the catch still returns res
                        // with the attribute already inserted.
                        string test = SolmeNex.Core.Utils.ReplaceDOCTYPEinXML(res);
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(test);
                    }
                }
            }
            catch
            {
            }
            return res;
        }

        /// <summary>
        /// Turns a camel-case name into a spaced caption with a capital first letter. A character
        /// equal to its upper-case form (capitals, digits, '_') gets a space before it when the
        /// previous character is lower-case and it is not '_', or else when the next character is
        /// lower-case; 'referenceObject' gives 'Reference Object' and 'SMFData' gives 'SMF Data'.
        /// </summary>
        private string makeCaption(string capt)
        {
            string c = string.Copy(capt);
            string res = "";
            for (int i = 0; i < c.Length; i++)
            {
                if (i == 0)
                {
                    res += c[i].ToString().ToUpper();
                }
                else
                {
                    if (c[i].ToString().ToUpper() == c[i].ToString())
                    {
                        // it's capital
                        // look to previoes symbol
                        if ((c[i - 1].ToString().ToUpper() != c[i - 1].ToString()) && (c[i].ToString() != "_"))
                            res += " ";
                        else
                        // with the next symbol
                            if ((i + 1 < c.Length) && (c[i + 1].ToString().ToUpper() != c[i + 1].ToString()))
                            res += " ";
                        res += c[i].ToString();
                    }
                    else
                        res += c[i].ToString();
                }
            }
            return res;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            errMessage.Visibility = System.Windows.Visibility.Collapsed;
        }
        private void ButtonExt_Click(object sender, RoutedEventArgs e)
        {
            errMessageExt.Visibility = System.Windows.Visibility.Collapsed;
        }

        public void setRawText(string text)
        {
        }

        /// <summary>
        /// Marks the panel unloaded so the next getData or GetDataForPreview reloads it, because
        /// message mode changes both the request and the root rewriting.
        /// </summary>
        private void messageModeCheck_Click(object sender, RoutedEventArgs e)
        {
            _isPanelLoaded = false;
        }

        /// <summary>
        /// Passes true to XPanel through LoadExtensionMenu, where switching to the tab passes
        /// false.
        /// </summary>
        private void RefreshExtensionsList_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LoadExtensionMenu(true);
        }
    }
}
