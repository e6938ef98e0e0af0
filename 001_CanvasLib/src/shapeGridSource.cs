/*
 * Manages a data extension attached to a ShapeGrid destination panel, stored as keys in the
 * serialized data settings together with content.Extension. SetExtDataSetting and RemoveExtension
 * add and remove those setting keys, and the mouse handlers open the extension wizard in create or
 * edit mode. AutoMapToExtension appends expressions for unmapped source aliases below the
 * extension's rows. send_to_api_click shows the JSON request and can hand it to SendToApi.
 * SendToApi posts the request and records each published request per table name in
 * Extension.CreatedTables, so an identical request is not sent twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Windows.Input;
using System.IO;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using static SolmeNex.DataExchange.WelriLorManager;
using XSpreadSheet;
using XSpreadSheet.Tests;
using TaskDialogInterop;
namespace CanvasLib
{
    public partial class ShapeGrid : Shape, SolmeNex.Interfaces.IDataSourceFormSource
    {
        /// <summary>
        /// Marks this grid as an extension by writing isExtension, extensionRootPanel and
        /// extensionName into the data settings, overwriting any earlier values. The root panel
        /// name is read from the settings as they stood before these keys change.
        /// </summary>
        public void SetExtDataSetting(string extName)
        {
            Dictionary<string, string> Settings = GetDeserializedDataSettings();
            string destinationName = TryGetWelriLorName(Settings);
            if (!Settings.ContainsKey("isExtension")) Settings.Add("isExtension", bool.TrueString); else Settings["isExtension"] = bool.TrueString;
            if (!Settings.ContainsKey("extensionRootPanel")) Settings.Add("extensionRootPanel", destinationName); else Settings["extensionRootPanel"] = destinationName;
            if (!Settings.ContainsKey("extensionName")) Settings.Add("extensionName", extName);else Settings["extensionName"] = extName;
            SetDataSettings(Settings);
        }

        /// <summary>
        /// Reports whether the current destination panel's name matches a panel in the list for its
        /// transaction type. A referenceTransaction searches both the REFERENCE and SMF lists, an
        /// entityTransaction the ENTITY list, and a warehouseTransaction the WAREHOUSE list. Any
        /// other type, an empty type or a grid whose content is not IsWelriLor yields false.
        /// </summary>
        private bool ExtensionMayBeCreated()
        {
            if (content.IsWelriLor)
            {
                string mlType = content.GetPanelType(false);
                string destinationName = TryGetWelriLorName();
                if(string.IsNullOrEmpty(mlType)) return false;
                
                if (mlType == "referenceTransaction")
                {
                    List<string> panels = getPanelList(WelriLorBase.REFERENCE, true).ToList();
                    foreach (string panel in panels)
                    {
                        // The match is a case-insensitive substring test, so a destination "Item"
                        // matches a panel named "ItemMaster".
                        if (panel.ToLower().Contains(destinationName.ToLower())) return true;
                    }
                    panels = getPanelList(WelriLorBase.SMF, true).ToList();
                    foreach (string panel in panels)
                    {
                        if (panel.ToLower().Contains(destinationName.ToLower())) return true;
                    }
                }

                if (mlType == "entityTransaction")
                {
                    List<string> panels = getPanelList(WelriLorBase.ENTITY, true).ToList();
                    foreach (string panel in panels)
                    {
                        if (panel.ToLower().Contains(destinationName.ToLower())) return true;
                    }
                }

                if (mlType == "warehouseTransaction")
                {
                    List<string> panels = getPanelList(WelriLorBase.WAREHOUSE, true).ToList();
                    foreach (string panel in panels)
                    {
                        if (panel.ToLower().Contains(destinationName.ToLower())) return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false for aliases naming a raw input format and true for all others. Pipe
        /// characters are stripped before the case-insensitive, trimmed compare, so "|CSV |"
        /// becomes "csv" and returns false.
        /// </summary>
        private bool IsSourceRow(string alias)
        {
            string cleared_alias = alias.Replace("|", "");
            switch(cleared_alias.ToLower().Trim())
            {
                case "raw":
                case "csv":
                case "fixed":
                case "star":
                case "tagvalue":
                case "in_message":
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Adds one expression row to the extension for each source alias not yet mapped on the
        /// drawing canvas. Format aliases, as judged by IsSourceRow, are skipped, as are names the
        /// extension already holds. Does nothing when no extension is attached.
        /// </summary>
        public void AutoMapToExtension()
        {
            if(content.Extension != null)
            {
                List<string> nonMapped = GetDrawingCanvas().GetNotMappedSourceAlias();
                // Starts at the extension's last existing row. With rowPos 10 and 5 content rows
                // this gives 14, so the first new expression is set at row 14, the next at 15, and
                // so on.
                int lastRow = content.Extension.rowPos + content.Extension.Content.Count - 1;
                foreach(string alias in nonMapped)
                {
                    if (IsSourceRow(alias))
                    {
                        string name = "", type = "";
                        content.TryGetNameAndType(alias, out name, out type);
                        // Skipping an alias whose name is already present keeps a second run from
                        // adding duplicate fields.
                        if (content.Extension.AlreadyExistsInExtension(name)) continue;
                        SetExpression(alias, lastRow);
                        lastRow++;
                    }
                }
                // Scrolls to the row after the last one written, or to the starting row if nothing
                // was added.
                content.ScrollToRow(lastRow);
            }
        }

        /// <summary>
        /// Handles the send-to-API click on the extension. Fewer than five content rows, or none,
        /// shows an error dialog and nothing is built. Otherwise the extension content is refreshed
        /// from the grid, the JSON request is built and shown with copy, send and cancel buttons.
        /// </summary>
        private void send_to_api_click(object sender, MouseButtonEventArgs e)
        {
            if(content.Extension.Content == null || content.Extension.Content.Count < 5)
            {
                TaskDialog.ShowMessage(Utils.ActiveWindow, "The extension\"" + content.Extension.Name + "\" has no fields!", "Extension", TaskDialogCommonButtons.Close, VistaTaskDialogIcon.Error);
            }
            else
            {
                // Reloads the extension's content from the grid rows starting at rowPos, so the
                // request reflects current edits.
                List<List<DataCell>> fields = content.GetBaseData(content.Extension.rowPos, false, true);
                content.Extension.SetContent(fields);
                string json_request = content.Extension.GetJSONRequest();
                var optResult = new TaskDialogOptions();
                // GetJSONRequest returns its error text in place of the request, marked with
                // "[ERROR] ". That marker switches the dialog to an error icon and an OK button
                // instead of Send.
                if (json_request.Contains("[ERROR] "))
                {
                    optResult.MainIcon = VistaTaskDialogIcon.Error;
                }
                else
                {
                    optResult.MainIcon = VistaTaskDialogIcon.Information;
                }
                optResult.Owner = Utils.ActiveWindow;
                optResult.Title = "Send to api";
                optResult.MainInstruction = "JSON Request";
                optResult.Content = json_request;
                if(json_request.Contains("[ERROR] "))
                    optResult.CustomButtons = new[] { "&Copy to clipboard", "&OK", "&Cancel" };
                else
                    optResult.CustomButtons = new[] { "&Copy to clipboard", "&Send", "&Cancel" };
                optResult.AllowDialogCancellation = false;
                var result = TaskDialog.Show(optResult);
                string _error;
                // CustomButtonResult is the zero-based index into CustomButtons: 0 copies, 1 is
                // Send or OK, and Cancel falls through without action.
                switch (result.CustomButtonResult)
                {
                    case 1: //Send
                        // The marker is checked again because index 1 is the OK button when the
                        // request holds an error, and that must not send anything.
                        if(!json_request.Contains("[ERROR] "))SendToApi(out _error, json_request, false); //Do not show the response

                        break;
                    case 0: //Copy to clipboard
                        Clipboard.SetText(json_request);
                        break;
                }
            }
        }


        /// <summary>
        /// Sends the extension request to the API and fills the CreatedTables dictionary.
        /// </summary>
        /// <param name="_error">If extension created then empty string. Else contains error message.</param>
        /// <param name="_json_request">If exists then send this message else build it.</param>
        /// <param name="_showResponse">Show the response on a dialog window.</param>
        public void SendToApi(out string _error,string _json_request = "",bool _showResponse = false)
        {
            // Callers read an empty _error as success. An empty response body leaves _error empty
            // and CreatedTables untouched.
            _error = "";
            string json_request = _json_request;
            if (content.Extension != null)
            {
                if(string.IsNullOrEmpty(json_request))
                    json_request = content.Extension.GetJSONRequest();//Create new message.
                if (json_request.Contains("[ERROR] "))
                {
                    _error = json_request;
                }
                else
                {
                    //Avoid to send the same message to API again.
                    if (content.Extension.CreatedTables.ContainsKey(content.Extension.TableName) && content.Extension.CreatedTables[content.Extension.TableName] == json_request)
                    {
                        _error = "Extension is already published";
                    }
                    else
                    {
                        try
                        {
                            FileManager fManager = new FileManager();
                            FileManager.FileInfo fInfo = fManager.SendJsonRequestToAPI(json_request);
                            if (!string.IsNullOrEmpty(fInfo.FileData))
                            {
                                // An HTML body means the endpoint answered with a web error page
                                // rather than JSON; only a 404 gets a specific message, any other
                                // page is appended in full.
                                if (fInfo.FileData.StartsWith("<html>"))
                                {
                                    _error = "Could not send the request to API (/ext/rest).";
                                    if (fInfo.FileData.Contains("HTTP 404"))
                                    {
                                        _error += "Error: HTTP 404. The resource you are looking for (or one of its dependencies) could have been removed, had its name changed, or is temporarily unavailable.";
                                    }
                                    else
                                    {
                                        _error += "Undefine error: " + fInfo.FileData;
                                    }
                                }
                                else
                                {
                                    JObject o = new JObject();
                                    o = JObject.Parse(fInfo.FileData);
                                    if (o != null)
                                    {
                                        if (o["Errors"] != null)
                                        {
                                            List<string> collection = o["Errors"].ToObject<List<string>>();
                                            // An empty Errors list counts as success, and the
                                            // request is stored as published for this table name.
                                            if (collection.Count == 0)
                                            {
                                                //No error came back from API then we can consider that the extension table created.
                                                if (content.Extension.CreatedTables.ContainsKey(content.Extension.TableName))
                                                    content.Extension.CreatedTables[content.Extension.TableName] = json_request;
                                                else content.Extension.CreatedTables.Add(content.Extension.TableName, json_request);

                                                if (o["Informations"] != null)
                                                {
                                                    List<string> collection2 = o["Informations"].ToObject<List<string>>();
                                                    // An empty Informations list is reported as already
                                                    // published and returns before the optional response
                                                    // dialog is shown.
                                                    if (collection2.Count == 0)
                                                    {
                                                        _error = "Extension is already published";
                                                        return;
                                                    }

                                                }
                                            }  
                                            else //There are error messages. at this situation the extension must be readded to API so clear it in the CreatedTables
                                            {
                                                // Blanking the stored request lets the same JSON be
                                                // sent again after a failure, because the duplicate
                                                // check in SendToApi compares against this value.
                                                _error = "Could not create the extension table \"" + content.Extension.TableName + "\".Errors: " + string.Join("\n", collection);
                                                if (content.Extension.CreatedTables.ContainsKey(content.Extension.TableName))
                                                    content.Extension.CreatedTables[content.Extension.TableName] = "";
                                                else content.Extension.CreatedTables.Add(content.Extension.TableName, "");
                                            }

                                            if (_showResponse)
                                            {
                                                TaskDialog.ShowMessage(Utils.ActiveWindow, o.ToString(), "Response", TaskDialogCommonButtons.Close, VistaTaskDialogIcon.Information);
                                            }
                                        }
                                        else
                                        {
                                            // A response without an Errors key is treated as
                                            // success and recorded the same way.
                                            if (content.Extension.CreatedTables.ContainsKey(content.Extension.TableName))
                                                content.Extension.CreatedTables[content.Extension.TableName] = json_request;
                                            else content.Extension.CreatedTables.Add(content.Extension.TableName, json_request);
                                        }

                                    }
                                    else
                                    {
                                        _error = "Could not create the extension \"" + content.Extension.Name + "\". Error: The response from API is NULL";
                                    }
                                }
                            }

                        }
                        catch (Exception e)
                        {
                            // Any exception during the send or the parse sets _error and also
                            // shows an error dialog, whatever _showResponse is.
                            _error = "Could not create an extension \"" + content.Extension.Name + "\". Occur an error at handling request to API.\nError: " +  e.Message;
                            var result = TaskDialog.ShowMessage(Utils.ActiveWindow, "Occur an error at handling request to API." + "Error: " +
                                string.Join("\n", e.Message), "JSON Request", TaskDialogCommonButtons.Close, VistaTaskDialogIcon.Error);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the extension wizard with no preset values, which creates a new extension for this
        /// grid.
        /// </summary>
        private void AddExtension(object sender, MouseButtonEventArgs e)
        {
            (ctx as IDrawingCanvas).ShowNewExtensionWizard(this, null);
        }

        /// <summary>
        /// Opens the same wizard prefilled with the current extension's name, table name,
        /// description and automap flag. Does nothing when no extension is attached.
        /// </summary>
        private void ChangeExtension(object sender,MouseButtonEventArgs e)
        {
            if(content.Extension != null)
            {
                (ctx as IDrawingCanvas).ShowNewExtensionWizard(this, new Dictionary<string, string>
                {
                    { "Name",content.Extension.Name},
                    { "TableName",content.Extension.TableName},
                    { "Description",content.Extension.Description},
                    { "Automap",content.Extension.isUsedAutomap?bool.TrueString:bool.FalseString},
                });
            }            
        }

        /// <summary>
        /// Detaches the extension: removes the three extension keys written by SetExtDataSetting,
        /// clears content.Extension and redraws the panel. The title is reset to the destination
        /// name.
        /// </summary>
        private void RemoveExtension(object sender,MouseButtonEventArgs e)
        {
            string panel = TryGetWelriLorName();
            title = "Destination: " + panel;
            List<List<DataCell>> data = content.GetExtensionFields(false);
            Dictionary<string, string> Settings = GetDeserializedDataSettings();
            if (Settings.ContainsKey("isExtension")) Settings.Remove("isExtension");
            if (Settings.ContainsKey("extensionRootPanel")) Settings.Remove("extensionRootPanel");
            if (Settings.ContainsKey("extensionName")) Settings.Remove("extensionName");
            // An existing panelName is kept; the destination name is only added when the key is
            // missing.
            if (!Settings.ContainsKey("panelName")) Settings.Add("panelName", panel);
            SetDataSettings(Settings);
            content.Extension = null;
            RefreshPanel();
        }

    }
}
