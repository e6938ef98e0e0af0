/*
 * Saves extension definitions and manages the list of saved profiles for an XPanel.
 * SaveSelectedExtension takes the selected tab's header as the extension name and writes the
 * extension's .ext and .xsd files through one FileManager list save. For warehouse groups that
 * save also includes panel files. It then merges the schema fragment into welrilor-custom-2-0.xsd
 * for large payloads, or sends it as a server POST for small ones. Profile files named like
 * "profile_FEEDTYPE_name.txt" are listed through the static cacheProfileList, grouped by panel
 * through NameFeedTypes, and shown as rows whose label and delete icon carry the full file name in
 * their tooltips. Clicking a label stores that name in nameOfSelectedProfile and loads the file
 * into the spreadsheet, and SaveSelectedPanel later uses the same field together with
 * getMainDBMapping's header-to-description map.
 */
namespace XPanels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Xml.Linq;

    using SolmeNex.Core;
    using SolmeNex.DataExchange;

    using TaskDialogInterop;

    using XSpreadSheet.Tests;

    using XPanels.Controls;

    /// <summary>
    /// Interaction logic for XPanel.xaml
    /// </summary>
    public partial class XPanel : UserControl, IWindowCanPopupGlobalChildWindow
    {
        #region 'extension_Editor'

        /// <summary>
        /// Save the selected extension.
        /// </summary>
        public bool SaveSelectedExtension()
        {
            // Saving needs the parent control and its panelMenu object, which supply the base group, base
            // element and category used to build every file name and wrapper below.
            if (ParentControl == null || ParentControl.panelMenu == null)
            {
                // Returns without any dialog, unlike the failures further down.
                return false;
            }

            // name must be non-empty because baseElement below is built from its first character.
            if (string.IsNullOrEmpty(this.name)) // check name of TabHeader
            {
                return false;
            }

            try
            {
                // Collects the files for the single SaveByList call further down. An .ext entry is
                // added only when its data is non-empty, while the .xsd wrapper is always added.
                List<SolmeNex.DataExchange.FileManager.FileInfo> ll = new List<SolmeNex.DataExchange.FileManager.FileInfo>();

                // determine extension file name
                string extension = string.Empty;

                try
                {
                    // The selected tab's header is the extension name; if no tab is selected
                    // GetSelectedItem yields null and the resulting exception is reported as a wrong
                    // extension name.
                    extension = this.tabControl.GetSelectedItem().Header.ToString();
                    // An empty header is rejected without a message, unlike the exception path
                    // below.
                    if (string.IsNullOrEmpty(extension))
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                    // The original exception is dropped and replaced by this fixed message.
                    ErrorsManager.ReportException(new Exception("Wrong extension name!"), Utils.SubActiveWindow);
                    extension = string.Empty;
                    return false;
                }

                // The tab whose header equals the panel's own name holds no extension. Selecting
                // it counts as success and nothing is written.
                if (extension == this.name)
                {
                    return true;
                }

                // determine baseGroup
                string baseGroup = "ReferenceTransaction";
                // Each value falls back when panelMenu leaves it empty: baseGroup to
                // "ReferenceTransaction", baseElement to the panel name with its first letter
                // lowered (for "Trade", "trade"), and categoryName to empty.
                if (ParentControl.panelMenu != null && !string.IsNullOrEmpty(ParentControl.panelMenu.baseGroupName))
                {
                    baseGroup = ParentControl.panelMenu.baseGroupName;
                }

                // determine baseElement
                string baseElement = this.name[0].ToString().ToLower() + this.name.Substring(1);
                if (ParentControl.panelMenu != null && !string.IsNullOrEmpty(ParentControl.panelMenu.baseElement))
                {
                    baseElement = ParentControl.panelMenu.baseElement;
                }

                // determine categoryName
                string categoryName = "";
                if (ParentControl.panelMenu != null && !string.IsNullOrEmpty(ParentControl.panelMenu.categoryName))
                {
                    categoryName = ParentControl.panelMenu.categoryName;
                }

                // A non-empty category switches both the .ext and the .xsd file names below to
                // their category-based forms.
                bool includeCategoryName = false;
                if (!string.IsNullOrEmpty(categoryName))
                {
                    includeCategoryName = true;
                }

                this.IncludeIsCreated = false;

                // extract data from exgen
                string data = this.getSelectedExtension(baseElement, extension, baseGroup, true, includeCategoryName);

                // extionsion data for different base group
                string dataOfPanelExtension = string.Empty;
                // Warehouse groups save the panel files produced by
                // GetFileDataForSavePanelExtension_WarehouseCase and build the .ext file from
                // mapForWrhs. Other groups build the .ext file straight from data, which
                // getSelectedExtension returned with its fourth argument true.
                if (isWarehouseProcessing(baseGroup))
                {
                    // save FormPanel/[BaseElement]
                    List<SolmeNex.DataExchange.FileManager.FileInfo> fl = this.GetFileDataForSavePanelExtension_WarehouseCase(data, this.name, baseElement, extension, baseGroup);
                    dataOfPanelExtension = PATH_TO_PANEL_SAVE_WAREHOUSE + this.name[0].ToString().ToLower() + this.name.Substring(1) + ".xsl";
                    ll.AddRange(fl);

                    // save ext/[BaseElement]
                    string extData = this.GetFileDataForSavePanelExtension(extension, extension, this.mapForWrhs.ToString()); // ext for Element
                    // With a category the .ext file is named after the extension. Without one it
                    // is named after the panel name (PanelName) with its first letter
                    // lowered, for example "Trade" gives "trade.ext".
                    if (includeCategoryName)
                    {
                        dataOfPanelExtension = PATH_TO_BOX_EXT + extension + ".ext";
                    }
                    else
                    {
                        dataOfPanelExtension = PATH_TO_BOX_EXT + this.PanelName[0].ToString().ToLower() + this.PanelName.Substring(1) + ".ext";
                    }

                    // An empty .ext payload adds no file to the list.
                    if (!string.IsNullOrEmpty(extData))
                    {
                        ll.Add(new SolmeNex.DataExchange.FileManager.FileInfo { FileData = extData, FileName = dataOfPanelExtension });
                    }
                }
                else
                {
                    // other group ext/[Extension]
                    string extData = this.GetFileDataForSavePanelExtension(extension, extension, data); // ext for Element
                    if (includeCategoryName)
                    {
                        dataOfPanelExtension = PATH_TO_BOX_EXT + extension + ".ext";
                    }
                    else
                    {
                        dataOfPanelExtension = PATH_TO_BOX_EXT + this.PanelName[0].ToString().ToLower() + this.PanelName.Substring(1) + ".ext";
                    }

                    if (!string.IsNullOrEmpty(extData))
                    {
                        ll.Add(new SolmeNex.DataExchange.FileManager.FileInfo { FileData = extData, FileName = dataOfPanelExtension });
                    }
                }

                // extract data from exgen
                string data1 = this.getSelectedExtension(baseElement, extension, baseGroup, false, includeCategoryName);

                // wrap schema data with the extension info
                string extFileData = "<xpanel xmlns:xsd=\"http\" extElement=\"" + extension + "\" baseElement=\"" + baseElement + "\" baseGroup=\"" + baseGroup + "\">" + data1 + "</xpanel>";

                // save ext/System/[panelName].xsd
                if (includeCategoryName)
                {
                    // The .xsd name joins its parts with single and double underscores. Category
                    // "Cat", panel "Trade" and extension "myExt" give "Cat_Trade__myExt.xsd", or
                    // "Trade__myExt.xsd" without a category. Its content is data1, from the second
                    // getSelectedExtension call (fourth argument false), wrapped in an xpanel
                    // element recording extension, base element and base group.
                    dataOfPanelExtension = categoryName + "_" + this.PanelName + "__" + extension + ".xsd";
                }
                else
                {
                    dataOfPanelExtension = this.PanelName + "__" + extension + ".xsd";
                }

                // The .xsd goes under PATH_TO_EXT_SAVE, while the .ext files above use
                // PATH_TO_BOX_EXT.
                ll.Add(new SolmeNex.DataExchange.FileManager.FileInfo { FileData = extFileData, FileName = PATH_TO_EXT_SAVE + dataOfPanelExtension });
                SolmeNex.DataExchange.FileManager fm = new SolmeNex.DataExchange.FileManager { CustomErrorPopupOwner = Utils.SubActiveWindow };
                // All collected files are written in this one call before any schema work below
                // begins.
                fm.SaveByList(ll);

                #region [Save welrilor]

                // The extension files are already written here. An empty data1 skips only the
                // schema update and makes the call report false.
                if (string.IsNullOrEmpty(data1))
                {
                    return false;
                }

                // The UTF-8 bytes of data1 are Base64-encoded both to measure the payload and to
                // send it in the small-payload request.
                byte[] bytes = Encoding.UTF8.GetBytes(data1);
                string str = Convert.ToBase64String(bytes);

                // Base64 length is 4 × ceil(bytes / 3). So 75,000 bytes of UTF-8 give exactly
                // 100,000 characters and take the file-merge path, while 74,997 bytes give 99,996
                // and go to the server request.
                bool isBigFile = str.Length >= 100000;
                if (isBigFile)
                {
                    // data1 holds several top-level schema elements. Wrapping them in one root
                    // that declares the xsd prefix lets them parse as a single document whose
                    // children are those elements.
                    XDocument exgenDom = XDocument.Parse("<test xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" + data1 + "</test>");
                    IEnumerable<XElement> domExtElements = exgenDom.Root.Elements();

                    // Read welrilor-custom-2-0.xsd from /../welrilor/schema/
                    List<SolmeNex.DataExchange.FileManager.FileInfo> fl = fm.ReadByList(
                        new List<SolmeNex.DataExchange.FileManager.FileInfo>
                        {
                            new SolmeNex.DataExchange.FileManager.FileInfo { FileName = "/../welrilor/schema/welrilor-custom-2-0.xsd" }
                        },
                        SolmeNex.DataExchange.FileManager.ProcessMode.AUTO,
                        false,
                        false,
                        false,
                        false);
                    // If the schema file cannot be read, only an information dialog appears.
                    // Nothing is merged, and the method still reaches its final return true.
                    if (fl.Count == 0)
                    {
                        TaskDialogOptions tdo = new TaskDialogOptions
                        {
                            MainIcon = VistaTaskDialogIcon.Information,
                            Owner = Utils.SubActiveWindow,
                            Title = "Failed",
                            MainInstruction = "Can't download welrilor-custom-2-0.xsd file.",
                            CustomButtons = new[] { "&OK" },
                            AllowDialogCancellation = false
                        };
                        TaskDialogResult result = TaskDialog.Show(tdo);
                    }
                    else
                    {
                        // read xsd elements from welrilor-custom-2-0.xsd.
                        List<XElement> newWelriLorelements = new List<XElement>();
                        // The schema file is used twice. Parsed, it is searched for existing
                        // definitions. As raw text with its closing schema tag removed, it
                        // receives replaced and appended definitions before the tag is put back.
                        XDocument welriLordom = XDocument.Parse(fl[0].FileData);
                        string s = fl[0].FileData;
                        s = s.Replace("</xsd:schema>", "");
                        IEnumerable<XElement> elms = welriLordom.Root.Elements();

                        // Each new definition is matched to a child of the schema root by element
                        // local name and name attribute. On a match, that child's serialized text
                        // is replaced by the new element's text; otherwise the new text is
                        // appended.
                        foreach (XElement xElement in domExtElements)
                        {
                            // A definition without a name attribute throws here. The outer catch
                            // then reports it and returns false, and the schema file stays
                            // unsaved.
                            string elementName = xElement.Attribute("name").Value;
                            string elementType = xElement.Name.LocalName;
                            XElement existEl = elms.Where(el => el.Name.LocalName == elementType && (string)el.Attribute("name") == elementName).FirstOrDefault();
                            if (existEl != null)
                            {
                                string oldelements = existEl.ToString();
                                string newElements = xElement.ToString();
                                s = s.Replace(oldelements, newElements);
                            }
                            else // add new data if not find element else insert new data
                            {
                                s += xElement.ToString();
                            }
                        }

                        string addD = s + "</xsd:schema>";
                        // Parsing the merged text checks that it is well-formed before saving. A
                        // parse error reaches the outer catch, and nothing is written to the
                        // schema file.
                        XDocument exgenNew = XDocument.Parse(addD);
                        // The parsed document's serialization is what gets saved, and
                        // XDocument.ToString leaves out any XML declaration.
                        List<SolmeNex.DataExchange.FileManager.FileInfo> ll1 = fm.SaveByList(
                            new List<SolmeNex.DataExchange.FileManager.FileInfo>
                            {
                                new SolmeNex.DataExchange.FileManager.FileInfo
                                {
                                    FileName =
                                        "/../welrilor/schema/welrilor-custom-2-0.xsd", 
                                    FileData = exgenNew.ToString()
                                }
                            });
                        // Success needs at least one result entry, with the first one not marked
                        // isNegative.
                        if (ll1.Count > 0 && !ll1[0].isNegative)
                        {
                            TaskDialogOptions tdo = new TaskDialogOptions
                            {
                                MainIcon = VistaTaskDialogIcon.Information,
                                Owner = Utils.SubActiveWindow,
                                Title = "Success",
                                MainInstruction = "Extension successfully saved.",
                                CustomButtons = new[] { "&OK" },
                                AllowDialogCancellation = false
                            };
                            TaskDialogResult result = TaskDialog.Show(tdo);
                        }
                        else
                        {
                            TaskDialogOptions tdo = new TaskDialogOptions
                            {
                                MainIcon = VistaTaskDialogIcon.Information,
                                Owner = Utils.SubActiveWindow,
                                Title = "Failed",
                                MainInstruction = "Some errors occured.",
                                Content = "Can't save welrilor-custom-2-0.xsd.",
                                CustomButtons = new[] { "&OK" },
                                AllowDialogCancellation = false
                            };
                            TaskDialogResult result = TaskDialog.Show(tdo);
                        }
                    }
                }
                else
                {
                    // Small payloads are sent to the server as a Base64 POST that updates
                    // EXTENSION_FILENAME in the WelriLor-2-0 schema. The string is concatenated as
                    // is, without URL encoding.
                    string req = "&schema=WelriLor-2-0&updatefile="
                                 + EXTENSION_FILENAME
                                 + "&updatefiledata=" + str;
                    // The response body decides the outcome. After trimming CR and LF and
                    // lowercasing it must equal "ok", so "OK\r\n" counts as success.
                    SolmeNex.DataExchange.FileManager.FileInfo fi = fm.WelriLorRequest(req, true, "POST");

                    // old version support
                    if (ZenraRel.xpanels_schema_version < 1.22 && !string.IsNullOrEmpty(fi.FileData) && fi.FileData.Trim("\r\n".ToCharArray()).ToLower() == "ok")
                    {
                        // For schema versions below 1.22, once the first POST answered ok, the
                        // same Base64 data is also posted under OLD_EXTENSION_FILENAME. fi is
                        // replaced, so the dialog below reflects only this second answer.
                        req = "&schema=WelriLor-2-0&updatefile="
                                    + OLD_EXTENSION_FILENAME
                                    + "&updatefiledata=" + str;

                        fi = fm.WelriLorRequest(req, true, "POST");
                    }

                    if (!string.IsNullOrEmpty(fi.FileData) && fi.FileData.Trim("\r\n".ToCharArray()).ToLower() == "ok")
                    {
                        TaskDialogOptions tdo = new TaskDialogOptions
                        {
                            MainIcon = VistaTaskDialogIcon.Information,
                            Owner = Utils.SubActiveWindow,
                            Title = "Success",
                            MainInstruction = "Extension successfully saved.",
                            CustomButtons = new[] { "&OK" },
                            AllowDialogCancellation = false
                        };
                        TaskDialogResult result = TaskDialog.Show(tdo);
                    }
                    else
                    {
                        // On failure the server's response text becomes the dialog content.
                        TaskDialogOptions tdo = new TaskDialogOptions
                        {
                            MainIcon = VistaTaskDialogIcon.Information,
                            Owner = Utils.SubActiveWindow,
                            Title = "Failed",
                            MainInstruction = "Some errors occured.",
                            Content = fi.FileData,
                            CustomButtons = new[] { "&OK" },
                            AllowDialogCancellation = false
                        };
                        TaskDialogResult result = TaskDialog.Show(tdo);
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Any exception in the steps above, XML parse errors included, is reported with
                // its message and turns into false.
                ErrorsManager.ReportException(new Exception("Some errors occured during save operation!\n" + ex.Message), Utils.SubActiveWindow);
                return false;
            }

            // This true is returned also when a dialog above reported a failed schema read or
            // save. false comes only from the early exits and exceptions.
            return true;
        }

        public bool SaveAllExtensions()
        {
            return false;
        }

        /// <summary>
        /// Opens a text-entry popup for a new extension name. tw_OnFinish receives the entered text
        /// and creates the tab.
        /// </summary>
        public void AddNewExtension()
        {
            TextWindow tw = new TextWindow(false);
            tw.OnFinish += this.tw_OnFinish;

            popup.GlobalWindow.Show("   Enter Extension Name", tw, 400, 120, -1, -1, false, true, false, "");
        }

        /// <summary>
        /// Opens stored extension data as a new, selected tab whose Header and Uid are both the
        /// given name. SaveSelectedExtension later reads that Header as the extension name.
        /// </summary>
        public void OpenExtension(string name, string data)
        {
            string sPky = string.Empty;
            if (!string.IsNullOrEmpty(this.currentLink))
            {
                string[] pr = this.currentLink.Split(':');
                if (pr.Length > 1)
                    sPky = pr[1];
            }

            XSpreadSheet.XSpreadSheetCtrl newSpreadSheet = this._x_getExtSpreadSheet(name, data);
            newSpreadSheet.HideUnhideFilterBar(Visibility.Collapsed);

            TabItem tabItem = new TabItem();
            tabItem.Content = newSpreadSheet;

            tabItem.Header = name; 
            tabItem.Uid = name;
            this.tabControl.AddItem(tabItem);
            tabItem.IsSelected = true;
        }

        /// <summary>
        /// Handles the end of AddNewExtension's text window. The entered text arrives as the
        /// sender, not in the event data.
        /// </summary>
        private void tw_OnFinish(object sender, RoutedEventArgs e)
        {
            string name = sender as string;

            // The popup is closed first, so it goes away even when the name is rejected below.
            this.ParentControl.subWindow.Close();

            if (string.IsNullOrEmpty(name)) // check name of TabHeader
            {
                return;
            }

            // The name is normalised before use as tab header and extension name: spaces are
            // removed, names shorter than two characters are dropped, and the first letter is
            // lowered. For example, " My Ext" becomes "myExt".
            name = name.Replace(" ", "");

            if (name.Length < 2) // check name of TabHeader
            {
                return;
            }

            name = char.ToLower(name[0]) + name.Substring(1);

            // Unlike OpenExtension, no stored data is passed for the new tab.
            XSpreadSheet.XSpreadSheetCtrl newSpreadSheet = this._x_getExtSpreadSheet(name, null);
            newSpreadSheet.HideUnhideFilterBar(Visibility.Collapsed);

            TabItem tabItem = new TabItem();
            tabItem.Content = newSpreadSheet;

            tabItem.Header = name;
            tabItem.Uid = name;
            this.tabControl.AddItem(tabItem);
            tabItem.IsSelected = true;
        }

        /// <summary>
        /// Loads a profile file into the main spreadsheet. As an async void method it returns to
        /// the click handler at its first await, and the load continues on a worker thread. The
        /// selected tab and the parent's Disabler overlay lock the UI until that work ends.
        /// </summary>
        private async void HandleDataFile(string fullName)
        {
            
                // GetProfileData turns read failures into text beginning "[ERROR]: ", which the
                // second check catches. Empty data is rejected separately.
                string value = GetProfileData(fullName, fullName);
                if (string.IsNullOrEmpty(value))
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                        TaskDialog.ShowMessage(Utils.SubActiveWindow, "Data is empty", "Error", TaskDialogCommonButtons.Close, VistaTaskDialogIcon.Error)));
                    return;
                }

                if (value.Contains("[ERROR]:"))
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                        TaskDialog.ShowMessage(Utils.SubActiveWindow, value, "Error", TaskDialogCommonButtons.Close, VistaTaskDialogIcon.Error)));
                    return;
                }

                // UI changes go through the dispatcher, while AddProfileData runs on the worker
                // thread.
                await System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // After setPanel closed the extension tabs none may be selected.
                        if (this.tabControl.GetSelectedItem() != null) this.tabControl.GetSelectedItem().IsEnabled = false;
                        // lock usage the number. 
                        if (this.ParentControl != null)
                        {
                            this.ParentControl.Disabler.Visibility = Visibility.Visible;
                            // uses_n is set only while NeedFix is visible, and it is cleared again
                            // on both unlock paths below.
                            if(NeedFix.Visibility == Visibility.Visible)
                                this.spreadSheet.uses_n = true;
                        }
                    }));

                    // On failure the warning is shown with Invoke, which blocks the worker until
                    // the dialog closes. Only then is the unlock queued.
                    if (!this.spreadSheet.AddProfileData(value))
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                            TaskDialog.ShowMessage(
                                Utils.SubActiveWindow,
                                "Can't add profile. Data is incorrect!",
                                "Error",
                                TaskDialogCommonButtons.Close,
                                VistaTaskDialogIcon.Warning)));

                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                            if (this.tabControl.GetSelectedItem() != null) this.tabControl.GetSelectedItem().IsEnabled = true;
                                        // lock usage the number. 
                            this.ParentControl.Disabler.Visibility = Visibility.Hidden;
                                this.spreadSheet.uses_n = false;
                        }));
                        return;
                    }

                    bool needRefreshContext = false;
                    // Invoke makes the worker wait for the tab index before deciding. Only the
                    // first tab, index 0, gets the detector result.
                    Application.Current.Dispatcher.Invoke(new Action(() => needRefreshContext = this.tabControl.SelectedIndex == 0));
                    if (needRefreshContext)
                    {
                        // show popup context menu only on first tab item
                        List<XSpreadSheet.Tests.DataCell> col = null;
                        // Only the first detector with this fixed GuidUID is run, and its cells go
                        // to the result table under Consts.TABL_NAME. When none matches or Run
                        // returns null, nothing is added.
                        if (this.spreadSheet != null && this.spreadSheet.SharedLib != null)
                        {
                            // find event for the new rows
                            foreach (XSpreadSheet.Tests.ResultBase detector in this.spreadSheet.SharedLib.Detectors)
                            {
                                if (detector.GuidUID != "9d0c52d1-714e-683b-81c6-39aec2640803")
                                {
                                    continue;
                                }

                                col = detector.Run(null, false);
                                break;
                            }
                        }

                        if (col != null)
                        {
                            Dictionary<string, List<XSpreadSheet.Tests.DataCell>> colRr = new Dictionary<string, List<XSpreadSheet.Tests.DataCell>>();
                            colRr.Add(XSpreadSheet.Tests.Consts.TABL_NAME, col);
                            if (this.spreadSheet != null)
                            {
                                this.spreadSheet.AddEntityToResultTable(colRr);
                            }
                        }
                    }

                    // Refresh and the unlock are queued with BeginInvoke at the same priority, so
                    // the dispatcher runs them in this order, after the lock queued at the start.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.spreadSheet.Refresh();
                    }));

                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // A panel that lost its parent meanwhile leaves the tab and overlay as
                        // they are.
                        if (this.ParentControl == null)
                        {
                            return;
                        }

                        if (this.tabControl.GetSelectedItem() != null) this.tabControl.GetSelectedItem().IsEnabled = true;
                        this.ParentControl.Disabler.Visibility = Visibility.Hidden;
                        this.spreadSheet.uses_n = false;

                    }));
                });

        }

        /// <summary>
        /// Reads one profile file from the profile extracts folder, given as an EXPR# expression
        /// string, and returns its text. Failures, whether flagged by isNegative or thrown, come
        /// back as text starting "[ERROR]: " instead of an exception, so callers must test the
        /// returned string.
        /// </summary>
        public static string GetProfileData(string panelName, string profileName)
        {
            string pr = profileName;
            try
            {
                FileManager fm = new FileManager { CustomErrorPopupOwner = Utils.SubActiveWindow };
                SolmeNex.DataExchange.FileManager.FileInfo fi;

                    SolmeNex.DataExchange.FileManager.FileInfo fi1 = new SolmeNex.DataExchange.FileManager.FileInfo
                    {
                        FileFolder = "EXPR#GetDirRoot()+'dynamic/msgcenter/profile/extracts/'",
                        FileName = pr
                    };
                    fi = fm.GetDataFromFile(fi1);


                if (fi.isNegative)
                {
                    return "[ERROR]: " + fi.message;
                }

                return fi.FileData;
            }
            catch (Exception ex)
            {
                return "[ERROR]: " + ex.Message;
            }
        }

        /// <summary>
        /// Runs when a profile label is clicked. The handler is attached by _x_setProfileList and
        /// AddSingleProfileToList.
        /// </summary>
        private void lblProfile_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is TextBlock))
            {
                return;
            }

            // The profile is identified by the full file name kept in the tooltip; its short name
            // goes to the caption, where Save and Save As read it.
            string selProfName = (sender as TextBlock).Text.ToString();

            // save selected profile name for Save/SaveAs Tools
            this.nameOfSelectedProfile = (string)(sender as TextBlock).ToolTip;
            panelName.Text = "Profile name : " + selProfName;
            // A selected profile makes Save As available on the parent.
            ParentControl.rBtnSaveAsPanel.IsEnabled = true;

            // isResultTab is cleared before loading. HandleDataFile returns at its first await, so
            // this handler finishes before the data is in.
            this.Dispatcher.Invoke(new Action(()=> 
                this.spreadSheet.isResultTab = false));

            this.HandleDataFile(this.nameOfSelectedProfile);
        }

        /// <summary>
        /// Deletes PATH_TO_PROFILE plus the given file name. Any exception gives false, otherwise
        /// true.
        /// </summary>
        public static bool DeleteProfile(string prFile)
        {
            try
            {
                FileManager fm = new FileManager { CustomErrorPopupOwner = Utils.SubActiveWindow };
                fm.DeleteFile(PATH_TO_PROFILE + prFile);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Delete icon handler. The icon's ToolTip carries the profile's full file name and its Tag
        /// the row StackPanel, both set when the row is built.
        /// </summary>
        private void imProf_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Image))
            {
                return;
            }

            string uid = (sender as Image).Uid.ToString();
            string namePr = (sender as Image).ToolTip.ToString();
            if(string.IsNullOrEmpty(namePr))
            {
                return;
            }

            // Without the row in Tag there is nothing to remove from the list, so no confirmation
            // is asked.
            StackPanel stPanel = (sender as Image).Tag as StackPanel;
            if(stPanel == null)
            {
                return;
            }

            TaskDialogSimpleResult res = TaskDialog.ShowMessage(Utils.SubActiveWindow, 
                "Profile \"" + namePr + "\" will be removed. To delete it, click YES. To quit, click NO.", "Delete?", 
                TaskDialogCommonButtons.YesNo, 
                VistaTaskDialogIcon.Warning);

            // The cache entry and the row are removed only after the user confirms and
            // DeleteProfile returns true, so a failed delete leaves the list unchanged.
            if (res == TaskDialogSimpleResult.Yes)
            {
                if (DeleteProfile(namePr))
                {
                    if (cacheProfileList.ContainsKey(namePr))
                        cacheProfileList.Remove(namePr);

                    this.profilesList.Children.Remove(stPanel);
                }
            }
        }

        /// <summary>
        /// Lets the user choose a .txt target, suggesting fileName, and writes data there;
        /// cancelling writes nothing. The StreamWriter path constructor overwrites an existing file
        /// and writes UTF-8 without a byte order mark.
        /// </summary>
        public void DownloadProfile(string fileName, string data)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog
            {
                FileName = fileName,
                Filter = string.Format("txt|*.txt"), 
                DefaultExt = "txt" 
            };

            string filepath = null;
            // Show save file dialog box
            bool? result = dlg.ShowDialog();
            // Process save file dialog box results
            if (result.GetValueOrDefault())
            { 
                filepath = dlg.FileName;
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(filepath))
                {
                    sw.Write(data);
                    sw.Close();
                }
            }
        }

        /// <summary>
        /// Right-click on a profile label opens a one-item context menu. Its Click handler uses the
        /// outer sender, the right-clicked TextBlock, not the menu item, to read the full file name
        /// from the tooltip. The profile text is fetched at click time and offered for saving under
        /// that name.
        /// </summary>
        private void imgRight_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            string typeFeed = getFeedTypeForPanel(this.name);
            ContextMenu cm = new ContextMenu();

            MenuItem mi = new MenuItem();
            mi.Header = "Download profile";
            mi.Click += (s, args) =>
            {
                TextBlock tb = sender as TextBlock;
                if (tb == null)
                {
                    return;
                }

                string fullName = tb.ToolTip as string;
                this.DownloadProfile(fullName, GetProfileData(fullName, fullName));
            };
            cm.Items.Add(mi);

            cm.IsOpen = true;
        }
        #endregion

        #region
        /// <summary>
        /// Builds one row per entry: a file icon, a label showing the value (display name) with the
        /// key (full file name) as tooltip, and a delete icon. Unlike AddSingleProfileToList, it
        /// neither updates cacheProfileList nor skips profiles already shown.
        /// </summary>
        private void _x_setProfileList(Dictionary<string, string> prfList)
        {
            if (prfList == null || prfList.Count == 0)
            {
                return;
            }

            foreach (KeyValuePair<string,string> elem in prfList)
            {
                TextBlock tb = new TextBlock();

                StackPanel st = new StackPanel();
                st.Orientation = Orientation.Horizontal;

                Image imFl = new Image();
                imFl.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/XPanels;component/icons/tree_file.png", UriKind.RelativeOrAbsolute));
                imFl.Width = 16;
                imFl.Height = 16;

                st.Children.Add(imFl);

                tb.Text = elem.Value;
                tb.ToolTip = elem.Key;
                tb.Height = 18;
                tb.Padding = new Thickness(0, 0, 0, 0);

                tb.MouseLeftButtonUp += this.lblProfile_MouseLeftButtonUp;
                tb.MouseRightButtonUp += this.imgRight_MouseRightButtonUp;
                tb.Cursor = System.Windows.Input.Cursors.Hand;
                tb.VerticalAlignment = VerticalAlignment.Top;
                tb.HorizontalAlignment = HorizontalAlignment.Stretch;

                Image im = new Image();
                im.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/XPanels;component/icons/Delete_MIn.png", UriKind.RelativeOrAbsolute));
                im.Width = 16;
                im.Margin = new Thickness(5, 0, 0, 0);
                im.Height = 16;
                im.Cursor = System.Windows.Input.Cursors.Hand;
                im.ToolTip = "Delete profile";
                im.Uid = elem.Value;
                // This second assignment replaces the "Delete profile" tooltip set above.
                // imProf_MouseLeftButtonUp reads the full file name from it.
                im.ToolTip = elem.Key;
                // The delete handler removes this row through the Tag.
                im.Tag = st;
                im.MouseLeftButtonUp += this.imProf_MouseLeftButtonUp;

                st.Children.Add(tb);
                st.Children.Add(im);

                this.profilesList.Children.Add(st);
            }
        }

        /// <summary>
        /// Add a single profile to the list.
        /// </summary>
        /// <param name="nameProfile">name of profile to label</param>
        /// <param name="fullName">full path to file</param>
        /// <param name="wordCase">case of the profile name</param>
        public void AddSingleProfileToList(string nameProfile, string fullName, string wordCase)
        {
            // The cache, keyed by full file name, stops the same profile from being listed twice.
            // wordCase is stored as its value, in the same place where GetAllProfilesForAllPanels
            // stores UPPER or LOWER.
            if (cacheProfileList.ContainsKey(fullName))
                return;

            cacheProfileList.Add(fullName, wordCase);

            StackPanel stackPanel = new StackPanel { Orientation = Orientation.Horizontal };

            Image icon = new Image
            {
                Source = new System.Windows.Media.Imaging.BitmapImage(
                    new Uri(
                        "pack://application:,,,/XPanels;component/icons/tree_file.png", UriKind.RelativeOrAbsolute)), 
                        Width = 16, 
                        Height = 16
            };
            stackPanel.Children.Add(icon);
            
            TextBlock tb = new TextBlock
            {
                Text = nameProfile,
                ToolTip = fullName,
                Height = 18,
                Padding = new Thickness(0, 0, 0, 0),
                Cursor = System.Windows.Input.Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            tb.MouseLeftButtonUp += this.lblProfile_MouseLeftButtonUp;
            tb.MouseRightButtonUp += this.imgRight_MouseRightButtonUp;

            // The delete icon's ToolTip holds only the full file name, which the delete handler
            // reads. Tag links the icon to this row.
            Image im = new Image
            {
                Source =
                    new System.Windows.Media.Imaging.BitmapImage(
                        new Uri(
                        "pack://application:,,,/XPanels;component/icons/Delete_MIn.png", UriKind.RelativeOrAbsolute)),
                        Width = 16,
                        Margin = new Thickness(5, 0, 0, 0),
                        Height = 16,
                        Cursor = System.Windows.Input.Cursors.Hand,
                        ToolTip = fullName,
                        Uid = nameProfile,
                        Tag = stackPanel
            };
            im.MouseLeftButtonUp += this.imProf_MouseLeftButtonUp;

            stackPanel.Children.Add(tb);
            stackPanel.Children.Add(im);

            this.profilesList.Children.Add(stackPanel);
        }
        
        /// <summary>
        /// Returns profile files grouped by panel. The outer key is the panel name from
        /// NameFeedTypes, the inner key the full file name, and the inner value the display name.
        /// The static cacheProfileList is reloaded when empty or when refreshAllList is set;
        /// otherwise its keys serve as the file list.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> GetAllProfilesForAllPanels(bool refreshAllList = false)
        {
            Dictionary<string, Dictionary<string, string>> allRes = new Dictionary<string, Dictionary<string, string>>();
           
            FileManager fm = new FileManager { CustomErrorPopupOwner = Utils.SubActiveWindow };
            string req = "";
            
            try
            {
                if (cacheProfileList.Count == 0 || refreshAllList)
                {
                    // Online, the list comes from FileManager. Offline, it comes from the local
                    // profile folder, with that folder's path stripped so entries are bare file
                    // names; a missing folder gives an empty list.
                    if (!ZenraRel.isOfflineModeEnabled)
                        req = fm.GetListFiles(PATH_TO_PROFILE, true);
                    else
                    {
                        req = System.IO.Directory.Exists(Config.LOCAL_PATH_TO_PROFILE)
                            ? string.Join("\n", System.IO.Directory.GetFiles(Config.LOCAL_PATH_TO_PROFILE))
                            : "";
                        req = req.Replace(Config.LOCAL_PATH_TO_PROFILE, "");
                    }

                    if (req != null)
                    {
                        // Only names containing .txt are cached, marked by the case of the first
                        // character after "profile_". For example, "profile_TRADE_q1.txt" becomes
                        // "TRADE_q1.txt", and its "T" gives UPPER.
                        cacheProfileList.Clear();

                        foreach (string p in req.Split(new[] { "\n" }, StringSplitOptions.None).Where(f => f.Contains(".txt")))
                        {
                            string s = p.Replace("profile_", "");
                            if (char.IsUpper(s[0]))
                            {
                                if (!cacheProfileList.ContainsKey(p)) // panel startWith uppercase suffix
                                    cacheProfileList.Add(p, "UPPER");
                            }
                            else if (!cacheProfileList.ContainsKey(p))
                                cacheProfileList.Add(p, "LOWER");
                        }
                    }

                }
                else
                    req = string.Join("\n", cacheProfileList.Keys.ToList());
            }
            catch
            {
                // Any failure while listing yields an empty result, so the panel shows no
                // profiles.
                return allRes;
            }

            if (req == null)
                req = "";

            string nP = "profile_";

            string [] arreq = req.Split(new [] { "\n" }, StringSplitOptions.None);
            for (int i = 0; i < arreq.Length; i++)
            {
                try
                {
                    if (string.IsNullOrEmpty(arreq[i]))
                    {
                        continue;
                    }

                    // Entries are expected to begin with "profile_". The feed type runs from there
                    // to the next underscore, searched from one character later.
                    if (arreq[i].IndexOf(nP) < 0)
                    {
                        continue;
                    }

                    // For "profile_TRADE_q1.txt", nP.Length is 8 and the next "_" from index 9 is
                    // at 13, so the feed type is "TRADE" and the display name "q1". An entry with
                    // no second underscore gives a negative length, throws, and is skipped by the
                    // empty catch.
                    string feedT = arreq[i].Substring(nP.Length, arreq[i].IndexOf("_", nP.Length + 1) - nP.Length);
                    // A feed type missing from NameFeedTypes maps to an empty panel name, which
                    // still becomes a group key.
                    string namePnl = getPanelByFeedType(feedT);

                    string nameOfProf = arreq[i].Replace(feedT + "_", "").Replace(nP, "").Replace(".txt", "");
                    if (allRes.ContainsKey(namePnl))
                        allRes[namePnl].Add(arreq[i], nameOfProf);
                    else
                        allRes.Add(namePnl, new Dictionary<string, string> { { arreq[i], nameOfProf } });
                }
                catch
                {
                }
            }

            return allRes;
        }

        /// <summary>
        /// Removes every row from the shown list. cacheProfileList is left as it is.
        /// </summary>
        public bool clearProfilesList()
        {
            this.profilesList.Children.Clear();
            return true;
        }

        /// <summary>
        /// Fills the list from a worker thread. Both the clear and the new rows are queued with
        /// BeginInvoke, so the clear runs first.
        /// </summary>
        public async void FillAllProfileToThisPanel(string namePanel, bool refreshAllList = false)
        {
            await System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                // The list shown is replaced, so a refresh or another panel lists no profile twice;
                // the cache (every file name) keeps AddSingleProfileToList from adding a listed one.
                this.Dispatcher.BeginInvoke((Action)(() => clearProfilesList()));
                Dictionary<string, Dictionary<string, string>> allProfiles = GetAllProfilesForAllPanels(refreshAllList);
                Dictionary<string, string> mapProfiles;
                // When there are no profiles, or none for this panel, the list stays cleared.
                if (allProfiles.Count == 0)
                {
                    return;
                }
            

                // Profiles are grouped under the NameFeedTypes name ("Generic Entity"), found here
                // from the panel's name ("GenericEntity") through its feed type.
                namePanel = getPanelByFeedType(getFeedTypeForPanel(namePanel));
                if (!allProfiles.ContainsKey(namePanel))
                {
                    return;
                }
                mapProfiles = allProfiles[namePanel];

                // intersect takes the first entries in the order the inner dictionary enumerates
                // them.
                Dictionary<string, string> intersect = new Dictionary<string, string>();
                int cntr = 0;
            
                foreach (KeyValuePair <string, string> currElem in mapProfiles)
                {
                    // At most 15 entries are listed for each call.
                    if(cntr++ == 15)
                    {
                        break;
                    }

                    intersect.Add(currElem.Key, currElem.Value);
                }
                this.Dispatcher.BeginInvoke(() => this._x_setProfileList(intersect));
            });
        }

        /// <summary>
        /// Determine feed type by panalName
        /// </summary>
        /// <param name="pnlName">Panel name</param>
        /// <returns>Feed type name</returns>
        private static string getFeedTypeForPanel(string pnlName)
        {
            // The panel name is matched to a NameFeedTypes key ignoring spaces and case, so
            // "GenericEntity" matches "Generic Entity". Without a match the upper-cased name is
            // returned, for example "trade" gives "TRADE".
            string typeFeed = pnlName.ToUpper();
            foreach (KeyValuePair<string, string> keyValuePair in NameFeedTypes)
            {
                if (keyValuePair.Key.Replace(" ", "").ToLower() == pnlName.Replace(" ", "").ToLower())
                {
                    typeFeed = keyValuePair.Value;
                    break;
                }
            }

            return typeFeed;
        }

        /// <summary>
        /// Get the panel by the feed type
        /// </summary>
        /// <param name="namePanel">feed type name</param>
        /// <returns>found panel name</returns>
        public static string getPanelByFeedType(string namePanel)
        {
            // Reverse lookup: returns the first NameFeedTypes key whose value equals the feed type
            // ignoring case, or an empty string when none does.
            string pk = string.Empty;
            foreach (KeyValuePair<string, string> keyValuePair in NameFeedTypes)
            {
                if (keyValuePair.Value.ToLower() == namePanel.ToLower())
                {
                    pk = keyValuePair.Key;
                    break;
                }
            }
            return pk;
        }

        /// <summary>
        /// Save profile by selected panel
        /// </summary>
        /// <param name="fileName">name of the download profile</param>
        /// <param name="isSaveAs">is SaveAs operation</param>
        /// <returns>is successfull</returns>
        public bool SaveSelectedPanel(string fileName = null, bool isSaveAs = false)
        {
            try
            {
                // removeExpr starts as this panel's feed type. When the selected profile's name
                // contains it, compared upper-case, removeExpr becomes that profile's segment
                // before the first underscore, keeping its case: "profile_Trade_q1.txt" gives
                // "Trade". A name without that underscore throws, and the empty catch ends the
                // call.
                string removeExpr = getFeedTypeForPanel(this.name);
                if (!string.IsNullOrEmpty(this.nameOfSelectedProfile))
                {
                    if (this.nameOfSelectedProfile.ToUpper().Contains(removeExpr))
                    {
                        removeExpr = this.nameOfSelectedProfile.Replace("profile_", "").Substring(0, this.nameOfSelectedProfile.Replace("profile_", "").IndexOf("_", 0));
                    }
                }

                Dictionary<string, string> dic = this.getMainDBMapping();

                // An empty mapping shows a warning and opens no window.
                if (dic.Count == 0)
                {
                    TaskDialog.ShowMessage(Utils.SubActiveWindow, "Not selected elements. Please, select elements for the profile!", "Save porfile", TaskDialogCommonButtons.Close, VistaTaskDialogIcon.Warning);

                    return false;
                }

                SaveProfileWindow spw = new SaveProfileWindow(dic, removeExpr, this, fileName, isSaveAs);
                popup.GlobalWindow.Show("  " + (isSaveAs ? "Save As" : "Save"), spw, 660, 400, -1, -1, false, true, false, "");
            }
            catch
            {
            }

            // Every path returns false, including the one that opened the save window.
            return false;
        }

        /// <summary>
        /// Get fields with descriptors
        /// </summary>
        /// <returns>
        /// Key - link to the field (href)
        /// Value - field description
        /// </returns>
        public Dictionary<string, string> getMainDBMapping()
        {
            // Scans the rows of spreadsheet matrix 0. A row is kept when its fields column holds
            // the marker text (five spaces and a dot) and its description is non-empty.
            Dictionary<string, string> result = new Dictionary<string, string>();

            List<List<DataCell>> all = this.spreadSheet.GetCellsMatrix(0);
            for (int currentRow = 0; currentRow < all.Count; currentRow++ ) 
            {
                List<DataCell> col = all[currentRow];
                if (col[XMLPanel.COL_FIELDS].Text == "     .")
                {
                    if (!string.IsNullOrEmpty(col[XMLPanel.COL_DESCRIPTION].Text))
                    {
                        // Each kind of xref field collapses into one entry, however many rows
                        // match. "Entity Xrefs" (header matched ignoring case and spaces, or
                        // listed in entityXrefsFields) maps to XREFACCOUTIDENTIFIERS, and headers
                        // in securityXrefsFields give "Xref Identifiers" mapped to
                        // XREFIDENTIFIERS.
                        if (col[XMLPanel.COL_HEADERS].Text.ToLower().Replace(" ","") == "entityxrefs" || this.entityXrefsFields.Contains(col[XMLPanel.COL_HEADERS].Text))
                        {
                            if (!result.ContainsKey("Entity Xrefs"))
                                result.Add("Entity Xrefs", "XREFACCOUTIDENTIFIERS");
                        }
                        else if (this.securityXrefsFields.Contains(col[XMLPanel.COL_HEADERS].Text))
                        {
                            if (!result.ContainsKey("Xref Identifiers"))
                                result.Add("Xref Identifiers", "XREFIDENTIFIERS");
                        }
                        else if (!result.ContainsKey(col[XMLPanel.COL_HEADERS].Text))
                        {
                            // Other headers map to their trimmed description. A repeated header
                            // gets its row index appended after "?", so a second "Price" at row 7
                            // is keyed "Price?7".
                            result.Add(col[XMLPanel.COL_HEADERS].Text, col[XMLPanel.COL_DESCRIPTION].Text.Trim());
                        }
                        else 
                            result.Add(col[XMLPanel.COL_HEADERS].Text + "?" + currentRow, col[XMLPanel.COL_DESCRIPTION].Text.Trim());
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Save button handler. With a panel name it opens the Save window with no file name and no
        /// Save As; otherwise it shows a warning.
        /// </summary>
        private void b_setNameToProfile_click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.name))
                this.SaveSelectedPanel();
            else
                TaskDialog.ShowMessage(Utils.SubActiveWindow, "The panel is not selected!", "Error to set name profile", TaskDialogCommonButtons.Close, VistaTaskDialogIcon.Warning);
        }

        /// <summary>
        /// Opens a profile-name text window, and the entered name goes to twRed_OnFinish.
        /// </summary>
        public void SetNameToProfile()
        {
            TextWindow tw = new TextWindow(true);
            tw.OnFinish += this.twRed_OnFinish;
            popup.GlobalWindow.Show("   Enter profile name", tw, 400, 120, -1, -1, false, true, false, "");
        }
        #endregion
    }
}
