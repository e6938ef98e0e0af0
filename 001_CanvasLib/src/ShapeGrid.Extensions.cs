/*
 * Gives the grid shape its hit-testing, resizing, panel refresh and settings write-back. Hit tests
 * turn canvas coordinates into slot indexes or help and delete button hits. SetSize clamps the new
 * size, resizes the content and realigns the slots. RefreshPanel finds a panel entry through
 * WelriLorManager, fetches it with loadPanel and hands the response to makeRefresh, which renames
 * its root elements and passes it to SetSource. UpdateTaskSettingsByGrid writes the grid back into
 * the task settings, a dictionary serialized through WorksheetSerializer whose keys (panelName,
 * formId, xmlResult and others) the refresh code reads.
 */
using SolmeNex.Core;
using SolmeNex.DataExchange;
using SolmeNex.Interfaces;
using SolmeNex.Serialization;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using XPanels;
using TaskDialogInterop;
using XSpreadSheet;
using XSpreadSheet.Tests;
using System.Windows.Documents;
using CanvasLib.CanvasObject;
using FileInfo = SolmeNex.DataExchange.FileManager.FileInfo;
using XSpreadSheet.Grid;

namespace CanvasLib
{
  public partial class ShapeGrid : Shape, IDataSourceFormSource
  {
		#region shape's props
    /// <summary>
    /// Gives an output slot only when row numbers sit on the right and the point lies between
    /// _slotAreasMiddle and the right edge. The result is the index of the first slot area that
    /// contains my, or -1 for no hit. For xInParams, a slot whose cell (0, i) is blank does not
    /// count.
    /// </summary>
    public override int GetOutSlotIdx(double mx, double my)
    {
      if (isParentCollapsed()) return -1;
      if (this.GetSpreadSheetCtrl().SpreadSheet.RowNumbersOrientation != XSpreadSheet.SpreadSheetOrientation.Right) return -1;

      if (mx > _slotAreasMiddle && mx < x + width)
      {
        for (int i = 0; i < outSlotAreas.Count; i++)
          if (outSlotAreas[i].ContainFull(my))
          {
            if (type == EShapeTypes.SubType.xInParams)
            { //проверка, есть ли имя параметра
              if (string.IsNullOrWhiteSpace(this.GetSpreadSheetCtrl().SpreadSheet.GetCellFromMatrix(0, i).Text)) return -1;
            }
            return i;
          }
      }
      return -1;
    }

    /// <summary>
    /// Mirrors GetOutSlotIdx for inputs. It needs row numbers on the left and a point between x and
    /// _slotAreasMiddle, and returns the first matching slot index or -1.
    /// </summary>
    public override int GetInSlotIdx(double mx, double my)
    {
      if (isParentCollapsed()) return -1;
      if (this.GetSpreadSheetCtrl().SpreadSheet.RowNumbersOrientation != XSpreadSheet.SpreadSheetOrientation.Left) return -1;

      if (mx > x && mx < _slotAreasMiddle)
      {
        for (int i = 0; i < inSlotAreas.Count; i++)
          if (inSlotAreas[i].ContainFull(my)) return i;
      }
      return -1;
    }

    /// <summary>
    /// These minimums apply only along the axis being dragged; SetSize checks the resize cursor
    /// before using them.
    /// </summary>
    protected override double minHeight => 100;
    protected override double minWidth => 180;

    public override bool SetSize(double w, double h)
    {
      // new_h and new_w hold the size before this call and are compared at the end to decide
      // whether any layout work is needed.
      double new_h = height, new_w = width;

      if (w < 0) w = 0;
      if (h < 0) h = 0;

      #region check min size
      // minHeight is forced only for the SizeNWSE or SizeNS cursors and minWidth only for SizeNWSE
      // or SizeWE. Otherwise the size from CheckSize is used as is.
      var newSize = CheckSize(new Size(w, h));
      if (resizeDirections == Cursors.SizeNWSE
        || resizeDirections == Cursors.SizeNS)
      {
        height = newSize.Height < minHeight ? minHeight : newSize.Height;
      }
      else height = newSize.Height;

      // The content gets the height left after the header and footer, truncated to an int, and the
      // width less one border on each side. With width 180 and resizeBorderSize 3, visible_w is
      // 174 and the alternative content gets 172.
      int visible_h = (int)(height - _head_height - _footer_height);

      if (resizeDirections == Cursors.SizeNWSE
          || resizeDirections == Cursors.SizeWE)
      {
        width = newSize.Width < minWidth ? minWidth : newSize.Width;
      }
      else width = newSize.Width;

      double visible_w = width - 2 * resizeBorderSize;
      #endregion
      if (new_h != height || new_w != width)
      {
        // For a minimizable shape that is collapsed, the content height and the stored expanded
        // size are left as they were; only the width is updated.
        if (isShapeCanMinimize() && IsVisibile == Visibility.Collapsed)
        {
        }
        else
        {
          content.Height = visible_h;
          expanded_height = height;
          expanded_width = width;
        }

        content.SetWidth(visible_w);
        if (hasAlternativeContent && alternative_content != null)
        {
          if (!isShapeCanMinimize()) alternative_content.Height = visible_h;
          alternative_content.Width = visible_w - 2;
        }
        // Slots are realigned only when the size changed, because slot positions follow the
        // shape's bounds; true tells the caller a change happened.
        AlignSlots();
        return true;
      }
      return false;
    }

    /// <summary>
    /// Gives a 15-by-15 hit area at the top right. Its right edge sits 10 plus margin inside the
    /// border, and margin is 0 for the two XSLT params types. With x 0, width 200, border 3 and
    /// margin 10, mx must fall between 162 and 177 and my in the top 15 units. There is no hit when
    /// the shape has no help link.
    /// </summary>
    public override bool ContainHelpBtn(double mx, double my)
    {
      if (isParentCollapsed()) return false;
      if (string.IsNullOrEmpty(EShapeTypes.GetHelpLink(this))) return false;

      int margin = type == EShapeTypes.SubType.xXSLTGeneralParams || type == EShapeTypes.SubType.xXSLTExternalParams ? 0 : 10;

      if (mx > x + width - 25 - resizeBorderSize - margin && mx < x + width - resizeBorderSize - 10 - margin)
        if (my > y && my < y + 15) return true;
      return false;
    }

    /// <summary>
    /// Gives an 8-unit-wide hit area right of the help button. With width 200 and border 3 it spans
    /// mx 186 to 194 and the top 15 units, so it does not overlap the help area.
    /// </summary>
    public override bool ContainDeliter(double mx, double my)
    {
      if (isParentCollapsed()) return false;
      if (!AllowDelete) return false;

      if (mx > x + width - 11 - resizeBorderSize && mx < x + width - resizeBorderSize - 3)
        if (my > y && my < y + 15) return true;
      return false;
    }

    #endregion

    
    #region Draw extentions
    /// <summary>
    /// Rebuilds live shapes from serialized entries. Each InternalType string is renamed to the
    /// current type names and written back into the entry before GetAsType resolves it. Types
    /// without a (Canvas, CustomSerializationInfo) constructor are skipped. An unknown type throws,
    /// and the catch shows a message box and returns null, so the whole list is dropped.
    /// </summary>
    private System.Collections.Generic.List<Shape> GetShapeList(WorksheetObject wsObj)
    {
      SerializationObjectsList soblist = wsObj.shapes;
      try
      {
        List<Shape> list = new List<Shape>();
        foreach (CustomSerializationInfo csi in soblist)
        {
          string type = csi.GetString("InternalType");
          type = type.Replace("WPFMappingCenter", "EJM");
          type = type.Replace("ShapeFormater", "ShapeExpression");
          type = type.Replace("ShapeWorkflowRouterCase", "ShapeRouterChoice");
          // The qualified "EJM.CanvasLib" is replaced before the bare "EJM". That way
          // "WPFMappingCenter.CanvasLib.X" becomes "EJM.CanvasLib.X" and then "CanvasLib.X"
          // instead of "CanvasLib.CanvasLib.X".
          if (type.IndexOf("EJM.CanvasLib") > -1)
          {
            type = type.Replace("EJM.CanvasLib", "CanvasLib");
            type = type.Replace("EJM", "CanvasLib");
          }
          csi["InternalType"] = type;

          Type tp = csi.GetAsType("InternalType");
          if (tp == null) throw new SimpleException("Unknown InternalType");
          else
          {
            var ci = tp.GetConstructor(new Type[] { typeof(Canvas), typeof(CustomSerializationInfo) });
            if (ci != null) list.Add(ci.Invoke(new object[] { ctx, csi }) as Shape);
          }
        }
        return list;
      }
      catch (Exception _e)
      {
        MessageBox.Show(_e.Message);
        return null;
      }
    }
    
    private string GetWSData(string data)
    {
      int i = data.LastIndexOf("<eisdata>");
      if (i >= 0)
      {
        // Skipping Length + 2 steps past both "<" and ">" of the opening tag. Only the last
        // eisdata block is decoded; without one the data is returned as is.
        string str = data.Substring(i + "eisdata".Length + 2);
        // Example: for "a<eisdata>XYZ</eisdata>", i is 1, the substring starts at 10, and "XYZ" is
        // CDATA-decoded and returned.
        str = Utils.CDATADecode(str.Substring(0, str.IndexOf("</eisdata>")));
        return str;
      }
      else return data;
    }

    /// <summary>
    /// Loads the worksheet file this one extends and returns its first shape of the given subtype,
    /// or null. It throws SimpleException when FileManager returns no file. Older
    /// SerializationDrawAreaInfo payloads are converted into a WorksheetObject before the shapes
    /// are built.
    /// </summary>
    private Shape GetShapeRecevierFromFile(EShapeTypes.SubType typeShape)
    {
      // Every "_ext" in the name is removed, so "order_ext.xml" is read as "order.xml".
      string file_name = (ctx as DrawingCanvas).myws.fileName.Replace("_ext", "");

      FileManager fm = new FileManager();
      var file_list = fm.ReadByList(new List<FileInfo>() {
          new FileInfo() { FileName = file_name }
        }, FileManager.ProcessMode.AUTO, false);

      if (file_list.Count == 0) throw new SimpleException("File not found - " + file_name);
      FileInfo fi = file_list[0];

      string sData = GetWSData(fi.FileData);
      object deserResult = WorksheetSerializer.Deserialize(sData);
      WorksheetObject wsObj = null;
      if (deserResult is SerializationDrawAreaInfo)
        wsObj = WorksheetSerializer.ConvertCanvasObject(deserResult as SerializationDrawAreaInfo);
      else wsObj = deserResult as WorksheetObject;

      List<Shape> list = GetShapeList(wsObj);
      if (list != null)
        return list.FirstOrDefault((x) => x.type == typeShape);
      else
        return null;
    }

    /// <summary>
    /// The entry must have at least three ':'-separated parts. parts[1] is the section, and
    /// parts[2] onward are joined back with ':' so colons inside the URL survive. For example,
    /// "x:Orders:host?a=1&amp;gettype:Order" yields the URL "host?a=1&amp;gettype:Order".
    /// </summary>
    private FileInfo loadPanel(string url, string mode)
    {
      string val = url;
      string schema = "";
      string section = "";
      string extendedRoot = "";
      var parts = val.Split(':');
      string temp_url = "";
      section = parts[1];
      temp_url = parts[2];
      for (int i = 3; i < parts.Length; ++i)
        temp_url = temp_url + ":" + parts[i];
      // Each '&' piece is appended with a leading '&', so the request string always starts with
      // '&'. When mode is "True", "Message" is appended right after a gettype piece that holds a
      // ':' past its start, so "&host?a=1&gettype:Order" becomes "&host?a=1&gettype:OrderMessage".
      var parName = temp_url.Split('&');
      temp_url = "";
      foreach (var par in parName)
      {
        temp_url = temp_url + "&" + par;
        if (par.StartsWith("gettype"))
        {
          extendedRoot = par;
          if (extendedRoot.LastIndexOf(":") > 0)
          {
            extendedRoot = extendedRoot.Substring(extendedRoot.LastIndexOf(":") + 1);
            if (mode.Equals(bool.TrueString))
            {
              temp_url += "Message";
            }
          }

          extendedRoot = char.ToLowerInvariant(extendedRoot[0]) + extendedRoot.Substring(1);
        }
        if (par.IndexOf("schema=") >= 0)
        {
          schema = "&" + par;
        }
      }

      FileManager fm = new FileManager();
      return fm.WelriLorRequest(temp_url, false, "GET", "");
    }

    /// <summary>
    /// Turns a fetched panel response into this shape's data source. When isRefreshdone is true
    /// after SetSource, the updated settings are stored, the shape is reset and a confirmation
    /// dialog is shown. Any exception, including a missing panelName key, goes to
    /// Utils.ReportException instead of propagating.
    /// </summary>
    private void makeRefresh(FileInfo fi, string schema, string dataSettings, bool isXSLT = false)
    {
      try
      {
        Dictionary<string, string> dataSetting = new Dictionary<string, string>();
        string ds = dataSettings;
        if (!string.IsNullOrEmpty(ds))
        {
          dataSetting = WorksheetSerializer.DeserializeObject<Dictionary<string, string>>(ds);
        }
        

        // An empty settings string leaves an empty dictionary, which passes this check; only a
        // null result from deserialization stops here.
        if ( dataSetting == null)
        {
          return;
        }
        string ds_copy = fi.FileData;

        string typeRoot = dataSetting["panelName"];

        ds_copy = InsertWelriLorObjectType(ds_copy, typeRoot);

        // The panelType rename runs first, unless messageModeCheck is "True". Once it has run no
        // XRWRoot tags remain, so the generic rename below changes nothing.
        if (dataSetting.ContainsKey("panelType")
            && dataSetting.GetDefaultedValue("messageModeCheck", bool.FalseString) != bool.TrueString)
        {
          string panelT = dataSetting["panelType"];
          ds_copy = ds_copy.Replace("<XRWRoot", "<" + panelT).Replace("</XRWRoot", "</" + panelT);
        }

        // Remaining XRWRoot tags become WelriLor. Only when the data carries the
        // ReferenceTransactionMessage object type are they renamed to the panel name instead.
        if (ds_copy.IndexOf("XRWObjectType=\"ReferenceTransactionMessage\"").Equals(-1))
        {
          ds_copy = ds_copy.Replace("<XRWRoot", "<WelriLor").Replace("</XRWRoot", "</WelriLor");
        }
        else
        {
          ds_copy = ds_copy.Replace("<XRWRoot", "<" + typeRoot).Replace("</XRWRoot", "</" + typeRoot);
        }
        

        string schemaAdditional = schema;

        var doc = XDocument.Parse(ds_copy);

        SetSource(doc, "", schemaAdditional,  dataSetting);
        if (isRefreshdone)
        {
          // xmlResult is rewritten only when the settings already hold that key, so the refresh
          // never adds it.
          if (dataSetting.ContainsKey("xmlResult"))
          {
            dataSetting["xmlResult"] = WorksheetSerializer.PackString(doc.ToString());
          }
          SetDataSettings(WorksheetSerializer.SerializeObject(dataSetting));

          Reset();
          var result = TaskDialogInterop.TaskDialog.Show(new TaskDialogInterop.TaskDialogOptions()
          {
            Owner = Utils.ActiveWindow,
            MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Information,
            Title = "Refresh complete",
            Content = "\"" + typeRoot + "\" panel was successfully refreshed",
            CustomButtons = new string[] { "&OK" },
            AllowDialogCancellation = false
          });
          Keyboard.Focus(header_icon);
          this.InFocus = true;
          isRefreshdone = true;
        }
      }
      catch (Exception e)
      {
        Utils.ReportException(e);
      }
    }

    /// <summary>
    /// Adds an XRWExpression attribute to the first "&lt;objectType" element found past index 0,
    /// just before its "/&gt;". For type "order", '&lt;objectType a="1"/&gt;' becomes
    /// '&lt;objectType a="1" XRWExpression="\'Order\'"/&gt;'. The result is then loaded as XML. Any
    /// exception is swallowed: failing before the assignment returns the input unchanged, failing
    /// in LoadXml returns the edited string.
    /// </summary>
    private string InsertWelriLorObjectType(string responseString, string type)
    {
      string result = responseString;
      try
      {
        int ind = result.IndexOf("<objectType");
        if (ind > 0 && (ind + 1) < result.Length)
        {
          int endInd = result.IndexOf("/>", ind + 1);
          if (endInd > 0)
          {
            string expression = "'" + char.ToUpper(type[0]) + type.Substring(1) + "'";
            result = result.Substring(0, endInd) + " XRWExpression=\"" + expression + "\"/>" + result.Substring(endInd + 2);

            var doc = new System.Xml.XmlDocument();
            doc.LoadXml(Utils.ReplaceDOCTYPEinXML(result));
          }
        }
      }
      catch (Exception e)
      {

      }
      

      return result;
    }

    /// <summary>
    /// Draws the extension links along the bottom edge, 17 units above it. It draws nothing for a
    /// collapsed minimizable shape or when IsXPanelsAPI is false, and acts only for receiver shapes
    /// whose content IsWelriLor. When IsReadOnly is set the links are still drawn but get no click
    /// handler.
    /// </summary>
    private void DrawExtensionButton()
    {
      if (isShapeCanMinimize() && IsVisibile != Visibility.Visible)
      { //этот функционал разрешен только для обычных шейпов
      }
      else if ((this.type == EShapeTypes.SubType.xReceiver || this.type == EShapeTypes.SubType.xXSLTReceiver) && content.IsWelriLor)
      {
        if (!ZenraRel.IsXPanelsAPI) return;
        if (!content.IsWelriLorExt)
        { // 3. edit mode 

          if (!ExtensionMayBeCreated()) return;

          TextBlock tb1 = new TextBlock { FontFamily = new FontFamily("Arial,Helvetica,sans-serif"), Text = "add extension", FontSize = 10, FontWeight = FontWeights.Bold, TextDecorations = TextDecorations.Underline, Cursor = Cursors.Hand, Background = Brushes.Transparent };
          if (!IsReadOnly) tb1.MouseLeftButtonUp += AddExtension;
          Canvas.SetTop(tb1, y + height - 17);
          Canvas.SetLeft(tb1, x + width - 100);
          DrawHelper.AddToCanvas(ctx, tb1);
          
        }
        else
        { //1. read mode
          if (content.Extension != null)
          {
            TextBlock tb1 = new TextBlock { FontFamily = new FontFamily("Arial,Helvetica,sans-serif"), Text = "send to api", FontSize = 10, FontWeight = FontWeights.Bold, TextDecorations = TextDecorations.Underline, Cursor = Cursors.Hand, Background = Brushes.Transparent };
            if (!IsReadOnly)  tb1.MouseLeftButtonUp += send_to_api_click;
            Canvas.SetTop(tb1, y + height - 17);
            Canvas.SetLeft(tb1, x + width - 180);
            DrawHelper.AddToCanvas(ctx, tb1);
            
            TextBlock tb1ext = new TextBlock { FontFamily = new FontFamily("Arial,Helvetica,sans-serif"), Text = "change extension", FontSize = 10, FontWeight = FontWeights.Bold, TextDecorations = TextDecorations.Underline, Cursor = Cursors.Hand, Background = Brushes.Transparent };
            if (!IsReadOnly)  tb1ext.MouseLeftButtonUp += ChangeExtension;
            Canvas.SetTop(tb1ext, y + height - 17);
            Canvas.SetLeft(tb1ext, x + width - 100);
            DrawHelper.AddToCanvas(ctx, tb1ext);
          }
        }
      }
    }
        
    /// <summary>
    /// Refreshes this shape from its panel source. The grid is first recomposed from its own base
    /// data; the flag passed to ComposeByCells is true when the panelName values match. XSLT
    /// sources stop after that step. Otherwise the panel lists for each WelriLorBase value are
    /// searched.
    /// </summary>
    private void RefreshPanel()
    {
      string panelName;

      string dataBufferTypeChoice = "";
      string messageSchema = "";

      dataBufferTypeChoice = GetDataSettings();
      messageSchema = getAdditionalSchema("settingsFromTask");
      var drawing = this;
      if (drawing != null)
      {
        dataBufferTypeChoice = drawing.GetDataSettings();
        messageSchema = drawing.getAdditionalSchema("settingsFromTask");

        Dictionary<string, string> curShDs = new Dictionary<string, string>();
        Dictionary<string, string> ds = new Dictionary<string, string>();
        if (!string.IsNullOrEmpty(GetDataSettings())) curShDs = WorksheetSerializer.DeserializeObject<Dictionary<string, string>>(GetDataSettings());
        if (!string.IsNullOrEmpty(dataBufferTypeChoice)) ds = WorksheetSerializer.DeserializeObject<Dictionary<string, string>>(dataBufferTypeChoice);
        if (type != EShapeTypes.SubType.xXSLTSource)
        {
          if (curShDs["panelName"] == ds["panelName"])
            content.ComposeByCells(drawing.content.GetBaseData(-1, false, true), true);
          else
            content.ComposeByCells(drawing.content.GetBaseData(-1, false, true), false);
        }
        else {
          content.ComposeByCells(drawing.content.GetBaseData(-1, false, true), true); 
          return;
        }
      }
      // Settings that deserialize to null end the refresh. When panelName is absent, the lookup
      // below throws out of this method.
      Dictionary<string, string> dataBuferTypeChoiceDecoded = new Dictionary<string, string>();
      if (!string.IsNullOrEmpty(dataBufferTypeChoice))
      {
        dataBuferTypeChoiceDecoded = WorksheetSerializer.DeserializeObject<Dictionary<string, string>>(dataBufferTypeChoice);
      }
      if ( dataBuferTypeChoiceDecoded == null)
      {
        return;
      }
      panelName = dataBuferTypeChoiceDecoded["panelName"];

      // Matching on parts[1] ignores case, and the substring filter only narrows the candidates.
      // The break leaves only the inner loop, so each WelriLorBase value can still trigger its own
      // fetch and refresh.
      foreach (object obj in Enum.GetValues(typeof(WelriLorManager.WelriLorBase)))
      {
        string[] tbe = WelriLorManager.getPanelList((WelriLorManager.WelriLorBase)obj).
          Where((m) => m.Contains(panelName)).ToArray();

        foreach (var val in tbe)
        {
          string[] parts = val.Split(':');
          
          if (panelName.ToLower() == parts[1].ToLower())
          {
            // When messageModeCheck is missing, the mode defaults to "True", which makes loadPanel
            // add "Message" to the gettype piece.
            string mode = "";
            if (dataBuferTypeChoiceDecoded.ContainsKey("messageModeCheck")) mode = dataBuferTypeChoiceDecoded["messageModeCheck"];
            else {
              mode = bool.TrueString;
            }
            FileInfo fi = loadPanel(val, mode);
            if (!string.IsNullOrEmpty(fi.FileData))
            {
                makeRefresh(fi, messageSchema, dataBufferTypeChoice, type == EShapeTypes.SubType.xXSLTReceiver);
            }
            break;
          }
        }
      }
    }
    #endregion
    
    #region export config
    /// <summary>
    /// Opens the canvas export wizard for this shape; this requires ctx to implement
    /// IDrawingCanvas.
    /// </summary>
    private void setconfiguration_Click(object sender, MouseButtonEventArgs e)
    {
      (ctx as IDrawingCanvas).ShowExportWizard(this);
    }

    /// <summary>
    /// Picks the wizard title and initial settings. Include-interface shapes get "Source Format"
    /// with empty settings. Otherwise the title is "Output Format" for streaming output, follows
    /// direction for IN and OUT, and falls back to "Data Format".
    /// </summary>
    private void setsource_Click(object sender, MouseButtonEventArgs e)
    {
      string source_title = "Data Format";
      if (type == EShapeTypes.SubType.xIncludeInterfaceIn || type == EShapeTypes.SubType.xIncludeInterfaceOut)
      {
        source_title = "Source Format";
        (ctx as IDrawingCanvas).ShowTranslatorWizard(this, source_title, "", false);
      }
      else
      {
        if (type == EShapeTypes.SubType.xStreamingOutput) source_title = "Output Format";
        else
        {
          if (direction == x_content_direction.IN) source_title = "Destination Format";
          else if (direction == x_content_direction.OUT) source_title = "Source Format";
        }
        // The grid is written into the task settings first, so TryToGetSettingsFromTask returns
        // settings that match what the grid currently shows.
        this.UpdateTaskSettingsByGrid();
        string settings = "";
        bool setSource = TryToGetSettingsFromTask(out settings);
        if (setSource)
        {
          source_title += " (by settings of the current Task)";
        }
        else
        {
          // Without task settings, source and receiver shapes in an IBOBuilder worksheet still
          // open the wizard with setSource true.
          if ((type == EShapeTypes.SubType.xSource || type == EShapeTypes.SubType.xReceiver) && (ctx as IDrawingCanvas).GetWorksheet() != null && GetDrawingCanvas().GetWorksheet().xtype == WorkSheetType.IBOBuilder)
          {
            setSource = true;
          }
        }

        // For shapes other than source and receiver, the settings saved in dataStore take
        // precedence over the task settings when present.
        if (type != EShapeTypes.SubType.xSource && type != EShapeTypes.SubType.xReceiver)
        {
          if (dataStore.ContainsKey("settings"))
          {
            settings = dataStore["settings"];
          }
        }

        (ctx as IDrawingCanvas).ShowTranslatorWizard(this, source_title, settings, setSource);
      }
    }

   

    /// <summary>
    /// Writes the grid back into the task settings for the four source and receiver subtypes. It
    /// needs a formId in the settings and handles only "Fixed" and "XMLForm"; other formIds and any
    /// exception leave the settings unchanged.
    /// </summary>
    public void UpdateTaskSettingsByGrid(string settings = null)
    {
      if (settings == null) TryToGetSettingsFromTask(out settings);
      if (type == EShapeTypes.SubType.xSource || type == EShapeTypes.SubType.xReceiver 
        || type == EShapeTypes.SubType.xXSLTSource || type == EShapeTypes.SubType.xXSLTReceiver)
      {
        Dictionary<string, string> dataSetting = WorksheetSerializer.DeserializeObject<Dictionary<string, string>>(settings);
        List<List<DataCell>> matrix = null;
        var valColIdx = this.GetSpreadSheetCtrl().SpreadSheet.GetColIdxByName("Value");
        if (dataSetting == null || !dataSetting.ContainsKey("formId")) 
          return;

        try
        {
          matrix = this.GetSpreadSheetCtrl().GetCellsMatrix();
          switch (dataSetting["formId"])
          {
            #region FIXED
            case "Fixed":
              if (dataSetting.ContainsKey("sizesGrid"))
              {
                var widthColIdx = this.GetSpreadSheetCtrl().SpreadSheet.GetColIdxByName("Width");
                List<string[]> sizesGrid = new List<string[]>();
                // Parsed row i lines up with grid row i + 1, because grid row 0 is skipped here. A
                // non-blank Width cell replaces field 3 of the parsed row.
                var fixed_sizesGrid = ParseSizesGrid_ForFIXED(dataSetting["sizesGrid"]);
                if (widthColIdx != -1)
                {
                  for (int i = 0; i < fixed_sizesGrid.Count; i++)
                  {
                    if (matrix.Count > i + 1 && matrix[i + 1].Count > widthColIdx && !string.IsNullOrWhiteSpace(matrix[i + 1][widthColIdx].Text))
                      fixed_sizesGrid[i][3].Text = matrix[i + 1][widthColIdx].Text;
                  }
                }

                foreach (var row in matrix)
                {
                  // Rows headed FIXED or IN_MESSAGE are skipped. Each other row yields five fields
                  // with its name in field 1, filled from the first parsed row with the same
                  // non-empty name. The row's own Width cell wins over the parsed width.
                  if (row[0].Text == "FIXED" || row[0].Text == "IN_MESSAGE") continue;

                  sizesGrid.Add(new string[] { "", "", "", "", "" });
                  sizesGrid.Last()[1] = row[0].Text ?? "";
                  var row1 = row;
                  foreach (var dc in fixed_sizesGrid.Where((parsedRow) => !string.IsNullOrEmpty(row1[0].Text) && row1[0].Text == parsedRow[1].Text))
                  {
                    if (dc.Count > 0) sizesGrid.Last()[0] = dc[0].Text ?? "";
                    if (dc.Count > 1) sizesGrid.Last()[1] = dc[1].Text ?? "";
                    if (dc.Count > 2) sizesGrid.Last()[2] = dc[2].Text ?? "";
                    if (dc.Count > 3) sizesGrid.Last()[3] = widthColIdx == -1 || row.Count <= widthColIdx || string.IsNullOrEmpty(row[widthColIdx].Text) ? dc[3].Text : row[widthColIdx].Text;
                    if (dc.Count > 4) sizesGrid.Last()[4] = dc[4].Text ?? "";
                    break;
                  }
                }

                // Fields are joined with '~' and each row ends with '\n'; for example
                // ["1","Name","A","10",""] becomes "1~Name~A~10~\n".
                StringBuilder sb_sizesGrid = new StringBuilder();

                foreach (var row in sizesGrid)
                {
                  sb_sizesGrid.Append(row[0]);
                  sb_sizesGrid.Append("~");
                  sb_sizesGrid.Append(row[1]);
                  sb_sizesGrid.Append("~");
                  sb_sizesGrid.Append(row[2]);
                  sb_sizesGrid.Append("~");
                  sb_sizesGrid.Append(row[3]);
                  sb_sizesGrid.Append("~");
                  sb_sizesGrid.Append(row[4]);
                  sb_sizesGrid.Append("\n");
                }

                dataSetting["sizesGrid"] = sb_sizesGrid.ToString();

                // ------- xml ---------

                var fixed_xml = new StringBuilder("<FIXED>");
                // Every grid row after row 0 becomes one XRWElement. The name attribute is
                // XML-encoded and the value text is inserted as is, so ("Code", "42") gives
                // <XRWElement XRWNodename='Code'>42</XRWElement>.
                for (int i = 1; i < matrix.Count(); i++) //каждая строка  
                  fixed_xml.AppendFormat("<XRWElement XRWNodename='{0}'>{1}</XRWElement>",
                    Utils.XMLEncode(matrix[i][0].Text ?? ""), matrix[i][valColIdx].Text ?? "");
                fixed_xml.Append("</FIXED>");
                dataSetting["xmlResult"] = WorksheetSerializer.PackString(fixed_xml.ToString());

                // -------- save settings -------
                settings = WorksheetSerializer.SerializeObject(dataSetting);

                // Reached only when sizesGrid exists; a Fixed form without it leaves the task
                // settings untouched.
                TryToUpdateTaskSettings(settings);
              }
              break;
            #endregion

            #region custom XML
            // The XML is built twice: with expressions for xmlResult, and without them for both
            // sampleData and originText. XDocument.Parse reformats each one. A parse failure, or
            // the exception GetXMLByMatrix throws for schema fragments, is caught and no update is
            // written.
            case "XMLForm":
              try
              {
                var xml_sb = new StringBuilder();
                string result = "";
                xml_sb = GetXMLByMatrix(matrix);
                result = WorksheetSerializer.PackString(XDocument.Parse(xml_sb.ToString()).ToString());
                dataSetting["xmlResult"] = result;

                xml_sb = GetXMLByMatrix(matrix, true);
                result = WorksheetSerializer.PackString(XDocument.Parse(xml_sb.ToString()).ToString());
                dataSetting["sampleData"] = result;
                dataSetting["originText"] = result;
                settings = WorksheetSerializer.SerializeObject(dataSetting);

                TryToUpdateTaskSettings(settings, true);
              }
              catch { }
              break;
              #endregion
          }
        }
        catch { }
      }
    }

    /// <summary>
    /// Builds nested XML from grid rows by their Deep value, using a stack of closing tags. Element
    /// content comes from the Expression column, or column 1 when there is none, and is
    /// CDATA-encoded unless withoutExpr is set.
    /// </summary>
    private StringBuilder GetXMLByMatrix(List<List<DataCell>> matrix, bool withoutExpr = false)
    {
      StringBuilder result = new StringBuilder();

      int colIdx = GetSpreadSheetCtrl().SpreadSheet.GetColIdxByName("Expression");
      colIdx = colIdx == -1? 1: colIdx;

      Stack<string> tags = new Stack<string>();

      int prevDeep = matrix[0][0].Deep;
      for (int i = 0; i < matrix.Count; i++)
      {
        // Blank rows are skipped without updating prevDeep, so depth is compared with the last row
        // that was written.
        if (string.IsNullOrWhiteSpace(matrix[i][0].Text)) continue;

        var nextType = i + 1 < matrix.Count && matrix[i + 1][0].xsd_element != null ? matrix[i + 1][0].xsd_element.Type : NodeElement.NodeType.UNKNOWN;
        int nextI = 0;
        string attr = "";
        // Consecutive ATTRIBUTE rows after an element become its attributes. Each name drops its
        // first character and each value is taken unescaped from column 1. nextI records the last
        // attribute row so the outer loop jumps past them.
        if (nextType == NodeElement.NodeType.ATTRIBUTE)
        {
          string tempAttr = "";
          List<string> attrs = new List<string>();
          nextI = i + 1;
          tempAttr = matrix[nextI][0].Text.Substring(1) + "=\"" + matrix[nextI][1].Text + "\"";
          attrs.Add(tempAttr);
          for (int _i = i + 2; _i < matrix.Count; _i++)
          {
            nextType = matrix[_i][0].xsd_element != null ? matrix[_i][0].xsd_element.Type : NodeElement.NodeType.UNKNOWN;
            if (nextType == NodeElement.NodeType.ATTRIBUTE)
            {
              nextI = _i;
              tempAttr = matrix[nextI][0].Text.Substring(1) + "=\"" + matrix[nextI][1].Text + "\"";
              attrs.Add(tempAttr);
            }
            else
            {
              break;
            }
          }
          attr = " " + string.Join(" ", attrs);
        }
        else if (nextType == NodeElement.NodeType.SCHEMA_FRAGMENT)
        {
          throw new Exception();
        }

        // For a diff of 0 or less, -diff + 1 tags are closed: the sibling and any finished
        // ancestors. Rows A(0), B(1), C(1), D(0) give <A><B></B><C></C></A><D></D>. The first
        // row's diff is 0, but the empty stack means nothing is popped.
        int deepDiff = matrix[i][0].Deep - prevDeep;
        prevDeep = matrix[i][0].Deep;
        if (deepDiff <= 0)
        {
          for (int t = 0; t < -deepDiff + 1; t++)
            if (tags.Count > 0) result.Append(tags.Pop());
        }

        result.AppendFormat("<{0}{1}>{2}", 
          matrix[i][0].Text, 
          string.IsNullOrWhiteSpace(attr) ? "" : attr, 
          withoutExpr || matrix[i].Count <= colIdx? "" : Utils.CDATAEncode(matrix[i][colIdx].Text) ?? "");
        tags.Push("</" + matrix[i][0].Text + ">");

        if (nextI > i) i = nextI;
      }

      while (tags.Count > 0) result.Append(tags.Pop());

      return result;
    }

    /// <summary>
    /// Removes from fromGrid, bottom-up, every row whose name and xsd path, compared through
    /// CompareXPaths with the replacement, match a row of grid. An unmatched row is kept and
    /// records its depth in complexDeep. A matched complex row shallower than that depth is kept as
    /// the parent of kept rows. For Parent(0) and an unmatched Child(1) both stay; if Child matches
    /// too, both are removed.
    /// </summary>
    public void substractGrids(ref List<List<DataCell>> fromGrid, List<List<DataCell>> grid, string replaceStr, string replaceToStr)
    {
      int complexDeep = -1;
      for (int i = fromGrid.Count - 1; i >= 0; --i)
      {
        var fromCell = fromGrid[i][0];
        string cpath = fromCell.xsdPath, cname = fromCell.Text;
        int deep = fromCell.Deep;
        var searchRes = grid.Where((_r) => _r[0].Text == cname 
          && Utils.CompareXPaths(cpath, _r[0].xsdPath, replaceStr, replaceToStr) ).ToList();
        if (searchRes.Count == 0)
        {
          complexDeep = fromCell.Deep;
          continue;
        }
        else
        {
          if (fromCell.IsComplex)
          {
            if (fromCell.Deep < complexDeep)
            {
              complexDeep = fromCell.Deep;
              continue;
            }
          }
          fromGrid.RemoveAt(i);
        }
      }
    }

    /// <summary>
    /// Returns an empty list when the content has no Extension. Otherwise the extension content is
    /// refreshed from the base data starting at its rowPos before the files are built. The
    /// separator between schema and table name depends on boxBDType, compared case-insensitively
    /// with "oracle".
    /// </summary>
    public List<FileManager.FileInfo> TryToGetExtensionFiles()
    {
      List<FileManager.FileInfo> file_list = new List<FileManager.FileInfo>();
      if (this.content.Extension != null)
      {
        var newExtGrid = content.GetBaseData(content.Extension.rowPos);
        content.Extension.SetContent(newExtGrid);

        string table_name = content.Extension.GetSchamaName() + (ZenraRel.boxBDType.ToLower() == "oracle" ? "DBO." : ".dbo.") + content.Extension.TableName;
        file_list = XPanel.GetExtensionFiles(this.content.Extension.RecordName, this.content.Extension.Name,
          this.content.Extension.MessageName, 
          table_name, 
          this.content.Extension.Content);
      }
      return file_list;
    }

    // doesn't work for fixed messages
    public void GetPanelTypeAndName(out string pType, out string pName)
    {
      // Both values stay empty unless the content is WelriLor or its extension.
      pType = "";
      pName = "";
      if (content.IsWelriLor || content.IsWelriLorExt)
      {
        pName = this.TryGetWelriLorName();
        pType = content.GetPanelType();
      }
    }

    /// <summary>
    /// Returns "Undefine type" when the content is neither WelriLor nor its extension, or when no
    /// settings are found. extensionRootPanel is preferred; without it, panelName must be present
    /// or the lookup throws.
    /// </summary>
    public string TryGetWelriLorName(Dictionary<string, string> ds = null)
    {
      string panelName = "Undefine type";
      if (content.IsWelriLor || content.IsWelriLorExt)
      {
        if (ds == null) ds = this.GetDeserializedDataSettings();

        if (ds != null)
        {
          if (ds.ContainsKey("extensionRootPanel"))
            panelName = ds["extensionRootPanel"];
          else panelName = ds["panelName"];
        }
      }
      return panelName;
    }
    #endregion
  }
}
