/*
 * Defines a workflow canvas node for a data artifact: it stores a file mask and flags, serializes
 * them, builds a property panel for editing, and draws itself on the canvas. Both constructors
 * resolve the icon from the shape's type info and then create a private Drawer and the in/out slot
 * areas. draw() refreshes the icon, adds the comment text and optional vector header, and then
 * places the Drawer, whose OnRender reads the parent's icon, slots, flags and monitoring state.
 * Property editors write changes straight into the shape and call the canvas's SaveState. That
 * happens only when a value differs from the one captured when the panel was built.
 */
using MediaColor = System.Windows.Media.Color;
using MediaBrush = System.Windows.Media.Brush;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using CanvasLib.CanvasObject;
using CanvasLib.Controls.ScriptBar;
using Xceed.Wpf.Toolkit;
using SolmeNex.Core;
using SolmeNex.Serialization;

using SolmeNex.Interfaces;
using SolmeNex.Windows.WorkflowsPropertiesUniform.CustomActivityGrid;
using static SolmeNex.Windows.WorkflowsPropertiesUniform.CustomActivityGrid.ActivityGridItemWrkf;
using static SolmeNex.Interfaces.WorkflowPropsEnum;
using System.Windows.Media.Effects;

namespace CanvasLib
{
    public class ShapeArtifact : Shape, IShapeArtifact
    {
        /// <summary>
        /// Raw mask exactly as entered and serialized. The DataMask getter derives a
        /// wildcard-wrapped form from it on each read, and the property editor and GetObjectData
        /// both use this raw value.
        /// </summary>
        protected string _dataMask = null;

        /// <summary>
        /// Base64 image data. Each Drawer constructor passes it to BitmapFromBase to fill
        /// Drawer.img_bt, which is drawn only when BundleTrigger is set on a shape with no in
        /// slots.
        /// </summary>
        private const string bundleTriggerIcon = "iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAgY0hSTQAAeiYAAICEAAD6AAAAgOgAAHUwAADqYAAAOpgAABdwnLpRPAAAABh0RVh0U29mdHdhcmUAUGFpbnQuTkVUIHYzLjM2qefiJQAAAOtJREFUOE9jYBje4O6Zvv/PL3T+f3a+8//do03/T2yq+L9metZ/onz9/ETk/z9PNvz//6T+/7tDnf9fLK35/7C96X9EsDfxBvz7dPP/r4tl/1+uqgNrzkryIF4zyHaQ5lcb6sGaO6q8iNMM8h/I+SDbvx7IA2te0O1GmmaQv0H405kp/9/vnfD/5YJGsEFx7gaEDVo3PeH/9Obg/5U5bv97mmLA3gBpzvbXJKwZOXqO7ZgA19yToUSa5lP75sM1T82XJ00zyBUfjk0CO3t+hSzpmg/sXAIOuLVNCqRrhoXB8ikJ5GsmKp0jKQIAKJmvNqZ2KioAAAAASUVORK5CYII=";

        /// <summary>
        /// Data group masks for OUT data shape file as semicolon separated set.
        /// </summary>
        public string DataMask
        {
            // Example with in slots present and ExactFileName false: raw "abc" reads as "*abc*",
            // and "*abc" reads as "*abc*". Only the start and end of the whole string are checked,
            // so "a;b" becomes "*a;b*" rather than wrapping each part.
            get
            {
                // A shape with no in slots gets its raw mask back unchanged, including null or
                // empty.
                if (inSlots.Count == 0)
                {
                    return _dataMask;
                }
                else
                {
                    string d = this._dataMask;
                    // Null or empty masks are returned as is, so drawComment and the Drawer's
                    // "FileMask is required" check still see them as empty.
                    if (string.IsNullOrEmpty(d)) return d;
                    else if (ExactFileName) return d;
                    else
                    {
                        // Wildcards are added on the returned copy only; _dataMask keeps the text
                        // as typed.
                        if (!d.StartsWith("*")) d = "*" + d;
                        if (!d.EndsWith("*")) d += "*";
                        return d;
                    }
                }
            }
            // The setter stores the value without stripping wildcards. Assigning a value read from
            // DataMask would persist the wrapped form, which is why the editor reads _dataMask
            // directly.
            set
            {
                this._dataMask = value;
            }
        }

        /// <summary>
        /// When set, the mask of an input data shape is used as is, without surrounding wildcards "*".
        /// </summary>
        public bool ExactFileName { get; set; }

        /// <summary>
        /// Offered in the property panel, and drawn as a ring, only for a shape with no in slots
        /// whose single out slot connects to an xSubProcess workflow.
        /// </summary>
        public bool DontWaitFile { get; set; }

        /// <summary>
        /// The base InternalType entry is removed and re-added with the runtime type's full name,
        /// so the stored entry names this class or a subclass. The key names here must match the
        /// ones read by the deserialization constructor.
        /// </summary>
        public override void GetObjectData(CustomSerializationInfo info)
        {
            base.GetObjectData(info);
            info.Remove("InternalType");
            info.Add("InternalType", GetType().FullName);

            // The raw _dataMask is written, not the DataMask getter, so saving never bakes in the
            // added wildcards.
            info.Add("DataMask", _dataMask);
            info.Add("ExactFileName", ExactFileName);
            info.Add("DontWaitFile", DontWaitFile);
            info.Add("BundleTrigger", BundleTrigger);
            info.Add("AutoStart", AutoStart);
        }
        /// <summary>
        /// Backing field so the setter can trigger a redraw.
        /// </summary>
        private bool _bundleTrigger = false;
        [BindableProperty(1)]
        public bool BundleTrigger
        {
            get { return _bundleTrigger; }
            // The redraw makes the bundle trigger image appear or disappear at once. The cast
            // requires ctx to be a DrawingCanvas whenever this property is assigned, including
            // during deserialization.
            set { _bundleTrigger = value; ((DrawingCanvas)ctx).Refresh(); }
        }
        public bool AutoStart { get; set; }

        /// <summary>
        /// These hold the last icon strings used by CreateArtifactIcon, so repeated draw() calls
        /// skip rebuilding the icon while the type info string stays the same.
        /// </summary>
        protected string _cachedBase64String = null, _cachedPath64String = null;
        /// <summary>
        /// Restores a saved shape. The width is fixed, then the icon is built, the fields are read
        /// back under the keys written by GetObjectData, the Drawer is created, and the slots are
        /// rebuilt. Profile info is sent to the worksheet only when a mask was saved.
        /// </summary>
        [Obsolete("This constructor is needed only for DeSerialization!")]
        public ShapeArtifact(Canvas ctx, CustomSerializationInfo info)
            : base(ctx, info)
        {
            width = 44d;
            CreateArtifactIcon();

            _dataMask = info.GetString("DataMask");
            ExactFileName = info.GetBool("ExactFileName");
            DontWaitFile = info.GetBool("DontWaitFile");
            AutoStart = info.GetBool("AutoStart");
            // Assigned through the property rather than the field, so the setter's canvas Refresh
            // runs here too.
            BundleTrigger = info.GetBool("BundleTrigger");
            _drawer = new Drawer(this);

            // Slot areas are rebuilt after the fields are restored; the method clears any existing
            // areas first.
            CreateWorkflowSlots();
            // Only shapes with a non-empty raw mask register their profile info with the worksheet
            // on load.
            if (!string.IsNullOrEmpty(_dataMask)) UpdateProfileInfo();
        }

        public ShapeArtifact(Canvas ctx, double x, double y, EShapeTypes.SubType type, string shape_title = "")
            : base(ctx, x, y, "")
        {
            // type must be set before CreateArtifactIcon, which looks up the icon strings from the
            // type info.
            this.type = type;
            // The title always comes from the type info.
            title = EShapeTypes.GetTypeInfo(type).Title;
            ExactFileName = false;

            CreateArtifactIcon();
            _drawer = new Drawer(this);
            this.type = type;
            // New shapes start at 44 by 40 with a 17 header. The hit tests below and the Drawer's
            // slot dots at y 30 are laid out against these sizes.
            width = 44d; height = 40d; _head_height = 17d;

            CreateWorkflowSlots();
        }

        /// <summary>
        /// Two icon sources are possible. When the type supplies path data and IWSConfig.useOldIcon
        /// is false, a vector Path is built into header_vector_icon and icon is left as an empty
        /// Image. Otherwise the base64 string is decoded into icon's bitmap. Each branch rebuilds
        /// only when icon is null or its source string differs from the cached one.
        /// </summary>
        protected void CreateArtifactIcon()
        {
            string iconString = EShapeTypes.GetTypeInfo(type).Icon_base64String;
            string iconPathString = EShapeTypes.GetTypeInfo(type).Icon_pathString;

            if (!string.IsNullOrEmpty(iconPathString) && !IWSConfig.useOldIcon)

            {
                // Example: the first call has icon null and builds the icon. Later draw() calls
                // with the same path string skip this block and keep the existing objects.
                if (icon == null || iconPathString != _cachedPath64String)
                {
                    _cachedPath64String = iconPathString;
                    // An Image with no Source, so the Drawer's icon.Source null check skips the
                    // bitmap; the vector path is drawn by draw() instead.
                    icon = new System.Windows.Controls.Image();

                    // Uniform stretch fits the parsed geometry into a 20 by 20 box regardless of
                    // its original coordinates. Geometry.Parse throws on malformed path data.
                    this.header_vector_icon = new System.Windows.Shapes.Path()
                    {
                        Data = Geometry.Parse(iconPathString),
                        Fill = System.Windows.Media.Brushes.Black,
                        Stroke = System.Windows.Media.Brushes.Black,
                        StrokeThickness = 0.4,
                        Stretch = Stretch.Uniform,
                        Width = 20,
                        Height = 20
                    };
                }

            }
            else
            {
                // Bitmap branch, used when no path string exists or the old icon style is forced.
                if (icon == null || iconString != _cachedBase64String)
                {
                    _cachedBase64String = iconString;
                    icon = new System.Windows.Controls.Image();

                    // An empty base64 string leaves icon with a null Source, so the Drawer draws
                    // no header image.
                    if (!string.IsNullOrEmpty(iconString))
                    {
                        byte[] iconBytes = Convert.FromBase64String(iconString);
                        // BitmapCacheOption.OnLoad makes EndInit read the whole stream, so the
                        // bitmap stays usable after the MemoryStream is disposed at the end of the
                        // using block.
                        using (MemoryStream ms = new MemoryStream(iconBytes, 0, iconBytes.Length))
                        {
                            System.Windows.Media.Imaging.BitmapImage bmp = new System.Windows.Media.Imaging.BitmapImage();
                            bmp.BeginInit();
                            bmp.StreamSource = ms;
                            bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                            bmp.EndInit();
                            icon.Source = bmp;
                        }
                    }
                }
            }
            // external_icon is built once per shape and does not depend on the type. The Drawer
            // draws its Source unconditionally for shapes without in slots.
            if (external_icon == null)
            {
                external_icon = new System.Windows.Controls.Image();


                iconString = "iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAACqklEQVR4Xo1SS0sbURT+EmfGR2I0jQ9MIsXEagvZiEvFurLLgtiKLXXVVTelv6C61eKuFNJFiSuFIrrqwig+QMFAbUurEdGMNE3Mw0cSQzJJJrfnDjpg6KIf83Eud+75zrnfPWCMYX5+nhEXUYHNzc1nGxsbu0S2trbGVldX2crKikLxBQAtVwChXC5njUbj47m5uR+0riIqBoPBLYdCFhgMuD6D8fFxxGIxKRgMzpJIEEDACMLY2Fh/OBz2xuPxncPDw2mPx9MzMvLE0j/wEN0PPHB1dsHRfhfvP3hhaWiA2+1GqVSaAoEENHwzm81Zon109OmnTvc9/Nrfx1nynBpgkCQB1CGqRAFfd7/D6XSCOhwEQcA1JEnqdblcA+l0GrL6G6IgASLTWgd9gqCg2WbjlaGjUqCvrw+Li0vo6W3liTrBGNRLFfX1FogiT2G3Bcjl59Fo1HSVzaKx0YKzRAJ2hwOqqnJqIiW1CJvNCrPJhNPTmHYl3YNCofAyl8tRLKKr+z5OTmTU1NSiuloiVvP/qKszoZb22tudODo6AkHRBURRHIQWBVitVhjp6TKZFCXXoFgsaAItTS3UwR3EYzEoigJ6saUbAf2dk+T6n3AErW1t2N/bQzqVon2gubmJ7m8CK6u8utb+zMzMW9xMk9/vZ6TIMpksU5Q8I6eZ1+tlMdo7v7xkmasrFolEmH95WZtGn8/3kRenXF2gSAe0xHw+zwh8ZNnW1pa2Pj4+ZnRGG+eFhYUvAOw3xY3XM//m4OCAj6lmGkdHRwdCoRC2t7d55D4hehrH8PDwKwARInQPJicnZ9fX118HAoEdqgROWZbhcNhxcXHxMxFPfk5lsognkiCE/jVI6YmJCR8A3p4Ft5Gdmn7nejQ0NCLLJ6iE5sF/oI7Yy1mZ+xf+h4PDzzSiawAAAABJRU5ErkJggg==";
                byte[] iconBytes = Convert.FromBase64String(iconString);
                iconBytes = Convert.FromBase64String(iconString);
                if (!string.IsNullOrEmpty(iconString))
                {
                    using (MemoryStream ms = new MemoryStream(iconBytes, 0, iconBytes.Length))
                    {
                        System.Windows.Media.Imaging.BitmapImage bmp = new System.Windows.Media.Imaging.BitmapImage();
                        bmp.BeginInit();
                        bmp.StreamSource = ms;
                        bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                        bmp.EndInit();
                        external_icon.Source = bmp;
                    }
                }
            }
        }

        /// <summary>
        /// Exactly one in area and one out area are created, both with index -1. Clearing first
        /// keeps repeated calls, such as the one in the deserialization constructor, from stacking
        /// duplicate areas.
        /// </summary>
        protected virtual void CreateWorkflowSlots()
        {
            inSlotAreas.Clear(); outSlotAreas.Clear();
            inSlotAreas.Add(new DrawSlotAreaWorkflow(this, DrawSlotArea.slot_direction_e.IN, "in", -1));
            outSlotAreas.Add(new DrawSlotAreaWorkflow(this, DrawSlotArea.slot_direction_e.OUT, "out", -1));
        }

        #region Opening ShapePropery Form

        /// <summary>
        /// This image is read by the Drawer for shapes with no in slots.
        /// </summary>
        internal System.Windows.Controls.Image external_icon;

        /// <summary>
        /// Acts only when focus is gained. It rebuilds the whole property panel into the canvas's
        /// props window and installs a new ScriptEditorGasket. Losing focus leaves the panel in
        /// place until another shape replaces it.
        /// </summary>
        protected override void FocusSet(bool value)
        {
            if (!value) return;
            var form = getShapePropertyForm();
            (ctx as IDrawingCanvas).props_win_content.Content = form;
            (ctx as IDrawingCanvas).SetScriptGasket(new CanvasLib.Controls.ScriptBar.ScriptEditorGasket());
        }

        /// <summary>
        /// Convenience overload that discards the process type.
        /// </summary>
        public List<ArtifactProps> GetAvailableProperties()
        {
            ActivityGridItemWrkf.WrkfItemTypes pType;
            return GetAvailableProperties(out pType);
        }
        /// <summary>
        /// Takes a process type the caller already has, so getShapePropertyForm can reuse the value
        /// from GetAvailableProperties instead of asking the worksheet again.
        /// </summary>
        private void UpdateProfileInfo(ActivityGridItemWrkf.WrkfItemTypes processType)
        {
            IDrawingCanvas canvas = ctx as IDrawingCanvas;
            if (canvas == null) return;
            SolmeNex.Interfaces.IWorkSheet sheet = canvas.GetWorksheet();
            if (sheet != null) sheet.updateProfileIteminfo(this, processType);
        }
        /// <summary>
        /// Asks the worksheet for this shape's process type and then sends the update. It does
        /// nothing when ctx is not an IDrawingCanvas or no worksheet exists.
        /// </summary>
        public void UpdateProfileInfo()
        {
            IDrawingCanvas canvas = ctx as IDrawingCanvas;
            if (canvas == null) return;
            var processType = this.GetProcessType();
            SolmeNex.Interfaces.IWorkSheet sheet = canvas.GetWorksheet();
            if (sheet != null) sheet.updateProfileIteminfo(this, processType);
        }
        /// <summary>
        /// Counterpart of UpdateProfileInfo, with the same silent early returns when there is no
        /// canvas or worksheet.
        /// </summary>
        public void RemoveProfileInfo()
        {
            IDrawingCanvas canvas = ctx as IDrawingCanvas;
            if (canvas == null) return;
            SolmeNex.Interfaces.IWorkSheet sheet = canvas.GetWorksheet();
            if (sheet != null) sheet.RemoveProfileIteminfo(this);
        }
        /// <summary>
        /// Falls back to WrkfItemTypes.Item when there is no canvas or worksheet to ask.
        /// </summary>
        public ActivityGridItemWrkf.WrkfItemTypes GetProcessType()
        {
            var processType = ActivityGridItemWrkf.WrkfItemTypes.Item;
            var casedProps = new List<ArtifactProps>();
            IDrawingCanvas canvas = ctx as IDrawingCanvas;
            if (canvas == null) return processType;

            SolmeNex.Interfaces.IWorkSheet sheet = canvas.GetWorksheet();
            if (sheet == null) return processType;


            processType = sheet.getArtifactProcessType(this);

            return processType;
        }
        /// <summary>
        /// Maps the worksheet's process type to the list of editable properties, in the order the
        /// panel shows them. Example: Delay yields MISSING_FILES_ALERTS, WARNING_TIME, ERROR_TIME,
        /// then ErrorshandlingProps. ForEachObject yields three entries with timeouts and no error
        /// handling. Item and any unlisted type yield an empty list.
        /// </summary>
        public List<ArtifactProps> GetAvailableProperties(out ActivityGridItemWrkf.WrkfItemTypes processType)
        {
            // Set before the early returns, because an out parameter must be assigned on every
            // path.
            processType = ActivityGridItemWrkf.WrkfItemTypes.Item;
            var casedProps = new List<ArtifactProps>();
            IDrawingCanvas canvas = ctx as IDrawingCanvas;
            if (canvas == null) return casedProps;

            SolmeNex.Interfaces.IWorkSheet sheet = canvas.GetWorksheet();
            if (sheet == null) return casedProps;


            processType = sheet.getArtifactProcessType(this);
            switch (processType)
            {
                case ActivityGridItemWrkf.WrkfItemTypes.Delay:
                    casedProps.Add(ArtifactProps.MISSING_FILES_ALERTS);
                    casedProps.Add(ArtifactProps.WARNING_TIME);
                    casedProps.Add(ArtifactProps.ERROR_TIME);
                    break;
                case ActivityGridItemWrkf.WrkfItemTypes.Terminate:
                    casedProps.Add(ArtifactProps.MISSING_FILES_ALERTS);
                    break;
                case ActivityGridItemWrkf.WrkfItemTypes.IfElseObject:
                case ActivityGridItemWrkf.WrkfItemTypes.ForEachObject:
                    casedProps.Add(ArtifactProps.MISSING_FILES_ALERTS);
                    casedProps.Add(ArtifactProps.WARNINGTIMEOUT);
                    casedProps.Add(ArtifactProps.ERRORTIMEOUT);
                    break;
                case ActivityGridItemWrkf.WrkfItemTypes.StartOrigin:
                    casedProps.Add(ArtifactProps.MISSING_FILES_ALERTS);
                    casedProps.Add(ArtifactProps.WARNING_TIME);
                    casedProps.Add(ArtifactProps.ERROR_TIME);
                    break;
            }

            // Appended after the switch, so ErrorshandlingProps always comes last, for
            // IfElseObject, Delay and Terminate only.
            if (processType == ActivityGridItemWrkf.WrkfItemTypes.IfElseObject
                || processType == ActivityGridItemWrkf.WrkfItemTypes.Delay
                || processType == ActivityGridItemWrkf.WrkfItemTypes.Terminate)
                casedProps.Add(ArtifactProps.ErrorshandlingProps);
            return casedProps;

        }


        /// <summary>
        /// Builds the property panel as a header followed by a grid of rows. The Comment row is
        /// always present. Mask, ExactFileName and worksheet-driven rows appear only for xWFA_Data
        /// shapes, and the DontWaitFile and AutoStart rows only for a source feeding a subprocess.
        /// Text edits are written live and saved on focus loss when they differ from the value
        /// captured here at build time.
        /// </summary>
        public StackPanel getShapePropertyForm()
        {
            StackPanel st = new StackPanel();

            st.Children.Add(PropsHelper.GetHeader(EShapeTypes.GetTypeInfo(type).Title));
            List<List<FrameworkElement>> elements = new List<List<FrameworkElement>>();

            #region Comment

            // Captured once when the panel is built. Each focus loss compares against this value,
            // not against the last saved one.
            var comment_before = this.Comment;
            // The handlers cast e[1] to the concrete editor, so each PropsHelper row must hold its
            // input control at index 1.
            var e = PropsHelper.GetEditablePropMuliLine("Comment", this.Comment);
            ((TextBox)e[1]).TextChanged += (sender, e1) =>
            {
                Comment = ((TextBox)sender).Text;
            };
            ((TextBox)e[1]).LostKeyboardFocus += (sender, e1) =>
            {
                // SaveState records a state only when the comment changed since the panel was
                // built; Refresh redraws the comment text above the shape.
                if (Comment != comment_before)
                {
                    (ctx as IDrawingCanvas).SaveState();
                    (ctx as IDrawingCanvas).Refresh();
                };
            };
            elements.Add(e);

            #endregion

            #region Type specific parameters

            // Mask-related editing exists only for the xWFA_Data subtype, even though DataMask is
            // serialized for every artifact.
            if (type == EShapeTypes.SubType.xWFA_Data)
            {
                // Read from the raw stored mask, so the editor never shows added wildcards. The
                // comparison below also uses the raw mask, so both sides are formatted the same
                // way.
                var datamask_before = this._dataMask;
                e = PropsHelper.GetEditablePropMuliLine("FileMask", this._dataMask);
                ((TextBox)e[1]).TextChanged += (sender, e1) =>
                {
                    // Writes through the DataMask setter, which stores the text raw without adding
                    // wildcards.
                    this.DataMask = ((TextBox)sender).Text;
                };
                ((TextBox)e[1]).LostKeyboardFocus += (sender, e1) =>
                {
                    // Compares raw against raw; the getter's "*" wrapping would otherwise make an
                    // unchanged mask look edited.
                    if (this._dataMask != datamask_before)
                    {
                        (ctx as IDrawingCanvas).SaveState();
                        (ctx as IDrawingCanvas).Refresh();
                    };
                };
                elements.Add(e);

                var oldex = ExactFileName;
                // Each toggle saves state immediately, with no before/after comparison as the text
                // rows use.
                e = PropsHelper.GetEditableCheckBox("ExactFileName", ExactFileName);
                ((CheckBox)e[1]).Checked += (sender, e1) =>
                {
                    ExactFileName = true;
                    (ctx as IDrawingCanvas).SaveState();
                };
                ((CheckBox)e[1]).Unchecked += (sender, e1) =>
                {
                    ExactFileName = false;
                    (ctx as IDrawingCanvas).SaveState();
                };
                elements.Add(e);


                var dictionaryProps = new SortedDictionary<string, string>();
                var dictDescr = new Dictionary<string, string>();
                ActivityGridItemWrkf.WrkfItemTypes processType;
                // The properties and the process type come from a single worksheet query. The same
                // type is then pushed back as profile info, so the worksheet is refreshed every
                // time the panel is built.
                var casedProps = GetAvailableProperties(out processType);
                UpdateProfileInfo(processType);
                WorkflowProp wpCommon = SolmeNex.Interfaces.WorkflowPropsEnum.WorkflowProp.GetEnumProperties(ArtifactProps.MISSING_FILES_ALERTS);
                foreach (ArtifactProps item in casedProps)
                {
                    var wp = SolmeNex.Interfaces.WorkflowPropsEnum.WorkflowProp.GetEnumProperties(item);
                    // A missing enum description falls back to a blank WorkflowProp whose field
                    // name is the enum name. For example, WARNING_TIME is stored under
                    // "WARNING_TIME".
                    if (wp == null) wp = new WorkflowProp();
                    if (string.IsNullOrEmpty(wp.FieldName)) wp.FieldName = item.ToString();
                    var v = getShapeProperty(wp.storage, wp.FieldName);
                    // Stored values become editor text: true becomes "1", false becomes "",
                    // strings pass through, and any other type becomes null. The checkbox handlers
                    // and the "filealert" test use the same "1"/"" convention.
                    string curVal = v is bool
                        ? ((bool)v ? "1" : "")
                        : (v as string);
                    var prop_name = string.IsNullOrEmpty(wp.Caption) ? item.ToString() : wp.Caption;

                    // wp.Type picks the editor. Each editor keeps wp in its Tag, so the shared
                    // handlers read storage and FieldName from the sender.
                    switch (wp.Type)
                    {
                        // Times are stored as "HH:mm" strings; for example, 9:05 PM is saved as
                        // "21:05", and a cleared box as "".
                        case PropertyTypes.xTime:
                            e = PropsHelper.GetEditableTimeBox(prop_name, curVal);
                            var date_before = curVal;
                            ((DateTimeUpDown)e[1]).Tag = wp;
                            ((DateTimeUpDown)e[1]).ValueChanged += (sender, e1) =>
                            {
                                string swvalue = "";
                                if (((DateTimeUpDown)sender).Value.HasValue)
                                {
                                    swvalue = ((DateTimeUpDown)sender).Value.Value.ToString("HH:mm");
                                }
                                WorkflowProp _wp = ((FrameworkElement)sender).Tag as WorkflowProp;
                                setShapeProperty(_wp.storage, _wp.FieldName, swvalue);
                            };
                            ((DateTimeUpDown)e[1]).LostKeyboardFocus += (sender, e1) =>
                            {
                                string dtvalue = "";
                                if (((DateTimeUpDown)sender).Value.HasValue)
                                {
                                    dtvalue = ((DateTimeUpDown)sender).Value.Value.ToString("HH:mm");
                                }
                                WorkflowProp _wp = ((FrameworkElement)sender).Tag as WorkflowProp;
                                setShapeProperty(_wp.storage, _wp.FieldName, dtvalue);
                                // SaveState records a state only when the final text differs from
                                // the value shown when the panel was built.
                                if (dtvalue != date_before)
                                    (ctx as IDrawingCanvas).SaveState();
                            };
                            // ERROR_TIME and WARNING_TIME are editable only when DATASTORE
                            // "filealert" is "1" and read-only mode is off. The WSPropertyChanged
                            // handler recomputes this from "filealert" whenever that property
                            // changes.
                            if (item == ArtifactProps.ERROR_TIME)
                            {
                                var errortime_dt = (DateTimeUpDown)e[1];
                                if (ZenraRel.isReadOnlyModeEnabled) errortime_dt.IsEnabled = false;
                                else errortime_dt.IsEnabled = getShapeProperty(StorageTypes.DATASTORE, "filealert") as string == "1";
                                WSPropertyChanged += (sender, e1) =>
                                {
                                    if (e1.PropertyName == "filealert")
                                    {
                                        errortime_dt.IsEnabled = getShapeProperty(StorageTypes.DATASTORE, "filealert") as string == "1";
                                    };
                                };
                            }
                            if (item == ArtifactProps.WARNING_TIME)
                            {
                                var warningtime_dt = (DateTimeUpDown)e[1];
                                if (ZenraRel.isReadOnlyModeEnabled) warningtime_dt.IsEnabled = false;
                                else warningtime_dt.IsEnabled = getShapeProperty(StorageTypes.DATASTORE, "filealert") as string == "1";
                                WSPropertyChanged += (sender, e1) =>
                                {
                                    if (e1.PropertyName == "filealert")
                                    {
                                        warningtime_dt.IsEnabled = getShapeProperty(StorageTypes.DATASTORE, "filealert") as string == "1";
                                    };
                                };
                            }
                            break;
                        // Integer values are bounded by wp.MinValue and wp.MaxValue and stored as
                        // decimal text; for example, 15 is stored as "15", and an empty box as "".
                        case PropertyTypes.xNumber:
                            e = PropsHelper.GetEditableNumBox(prop_name, curVal, null, wp.MinValue, wp.MaxValue);
                            var num_before = curVal;
                            ((IntegerUpDown)e[1]).Tag = wp;
                            ((IntegerUpDown)e[1]).ValueChanged += (sender, e1) =>
                            {
                                string swvalue = "";
                                if (((IntegerUpDown)sender).Value.HasValue)
                                {
                                    swvalue = ((IntegerUpDown)sender).Value.ToString();
                                }
                                WorkflowProp _wp = ((FrameworkElement)sender).Tag as WorkflowProp;
                                setShapeProperty(_wp.storage, _wp.FieldName, swvalue);
                            };
                            ((IntegerUpDown)e[1]).LostKeyboardFocus += (sender, e1) =>
                            {
                                string swvalue = "";

                                if (((IntegerUpDown)sender).Value.HasValue)
                                {
                                    swvalue = swvalue = ((IntegerUpDown)sender).Value.ToString();
                                }
                                WorkflowProp _wp = ((FrameworkElement)sender).Tag as WorkflowProp;
                                setShapeProperty(_wp.storage, _wp.FieldName, swvalue);
                                if (swvalue != num_before)
                                    (ctx as IDrawingCanvas).SaveState();
                            };

                            // The timeout editors follow the same "filealert" gating as the time
                            // editors above.
                            if (item == ArtifactProps.WARNINGTIMEOUT)
                            {
                                var warningtimeout_dt = (IntegerUpDown)e[1];
                                if (ZenraRel.isReadOnlyModeEnabled) warningtimeout_dt.IsEnabled = false;
                                else warningtimeout_dt.IsEnabled = getShapeProperty(StorageTypes.DATASTORE, "filealert") as string == "1";

                                WSPropertyChanged += (sender, e1) =>
                                {
                                    if (e1.PropertyName == "filealert")
                                    {
                                        warningtimeout_dt.IsEnabled = getShapeProperty(StorageTypes.DATASTORE, "filealert") as string == "1";
                                    };
                                };
                            }
                            if (item == ArtifactProps.ERRORTIMEOUT)
                            {
                                var errortimeout_dt = (IntegerUpDown)e[1];
                                if (ZenraRel.isReadOnlyModeEnabled) errortimeout_dt.IsEnabled = false;
                                else errortimeout_dt.IsEnabled = getShapeProperty(StorageTypes.DATASTORE, "filealert") as string == "1";
                                WSPropertyChanged += (sender, e1) =>
                                {
                                    if (e1.PropertyName == "filealert")
                                    {
                                        errortimeout_dt.IsEnabled = getShapeProperty(StorageTypes.DATASTORE, "filealert") as string == "1";
                                    };
                                };
                            }
                            break;
                        // Checkbox values are stored as "1" or "", matching the conversion of
                        // curVal above, and every toggle saves state.
                        case PropertyTypes.xCheckbox:
                            e = PropsHelper.GetEditableCheckBox(prop_name, curVal);
                            ((CheckBox)e[1]).Tag = wp;
                            ((CheckBox)e[1]).Checked += (sender, e1) =>
                            {
                                WorkflowProp _wp = ((FrameworkElement)sender).Tag as WorkflowProp;
                                setShapeProperty(_wp.storage, _wp.FieldName, "1");
                                (ctx as IDrawingCanvas).SaveState();

                            };
                            ((CheckBox)e[1]).Unchecked += (sender, e1) =>
                            {
                                WorkflowProp _wp = ((FrameworkElement)sender).Tag as WorkflowProp;
                                setShapeProperty(_wp.storage, _wp.FieldName, "");
                                (ctx as IDrawingCanvas).SaveState();
                            };
                            break;
                        // Any other property type gets a single-line text box that writes on every
                        // keystroke and saves on focus loss if changed.
                        default:
                            e = PropsHelper.GetEditablePropLine(prop_name, curVal);
                            ((TextBox)e[1]).Tag = wp;
                            var before = curVal;
                            ((TextBox)e[1]).TextChanged += (sender, e8) =>
                            {
                                WorkflowProp _wp = ((FrameworkElement)sender).Tag as WorkflowProp;
                                setShapeProperty(_wp.storage, _wp.FieldName, ((TextBox)sender).Text);
                            };
                            ((TextBox)e[1]).LostKeyboardFocus += (sender, e8) =>
                            {
                                if (((TextBox)sender).Text != before)
                                    (ctx as IDrawingCanvas).SaveState();
                            };
                            break;
                    }
                    elements.Add(e);
                }
            }

            // Applies to a pure source shape, with no in slots and exactly one out slot, whose
            // connection leads to an xSubProcess ShapeWorkflow.
            if (inSlots.Count == 0 && outSlots.Count == 1)
            {
                var to = (ctx as IDrawingCanvas).getConnection(outSlots[0]).toObj;
                if (to is ShapeWorkflow && ((ShapeWorkflow)to).type == EShapeTypes.SubType.xSubProcess)
                {
                    e = PropsHelper.GetEditableCheckBox("Don't Wait File", DontWaitFile);
                    ((CheckBox)e[1]).Checked += (sender, e1) =>
                    {
                        DontWaitFile = true;
                        (ctx as IDrawingCanvas).SaveState();
                    };
                    ((CheckBox)e[1]).Unchecked += (sender, e1) =>
                    {
                        DontWaitFile = false;
                        (ctx as IDrawingCanvas).SaveState();
                    };
                    elements.Add(e);

                    e = PropsHelper.GetEditableCheckBox("AutoStart", AutoStart);
                    ((CheckBox)e[1]).Checked += (sender, e1) =>
                    {
                        AutoStart = true;
                        (ctx as IDrawingCanvas).SaveState();
                    };
                    ((CheckBox)e[1]).Unchecked += (sender, e1) =>
                    {
                        AutoStart = false;
                        (ctx as IDrawingCanvas).SaveState();
                    };
                    elements.Add(e);
                }
            }

            #endregion

            // All rows collected above go into one grid, in the order they were added.
            st.Children.Add(PropsHelper.GetPropGrid(elements, false));
            return st;
        }
        #endregion

        #region Drawing

        /// <summary>
        /// Order matters. The icon is refreshed before the vector header is placed, and the Drawer
        /// is added last so its slot dots, title and badges stack over the background polygon.
        /// </summary>
        public override void draw()
        {
            drawComment();

            CreateArtifactIcon();

            if (header_vector_icon != null)
            {
                // Light gray fill for the page-shaped background drawn behind the vector icon.
                SolidColorBrush notSolidGrayBrush = new SolidColorBrush(MediaColor.FromRgb(240, 240, 240));
                Polygon poly = new Polygon();
                poly.FillRule = FillRule.Nonzero;
                poly.Fill = notSolidGrayBrush;
                poly.Stroke = System.Windows.Media.Brushes.Gray;
                poly.StrokeThickness = 0.5;
                // Trace: the outline goes from (0,0) to (20,0) and diagonally to (28,8). It
                // retraces the small triangle (20,8), (20,0), (28,8) that forms the folded corner,
                // then down to (28,40), across to (0,40) and back to (0,0). The result is a 28 by
                // 40 sheet.
                poly.Points = new PointCollection()
                    {
                        new Point(0,0),
                        new Point(20,0),
                        new Point(28,8),
                        new Point(20,8),
                        new Point(20,0),
                        new Point(28,8),
                        new Point(28,40),
                        new Point(0,40),
                        new Point(0,0)
                    };
                Canvas.SetTop(poly, y + 1);
                Canvas.SetLeft(poly, x + 7);
                DrawHelper.AddToCanvas(ctx, poly);

                // Not hit-testable, so mouse hits pass through to the canvas logic that uses the
                // Contain methods.
                header_vector_icon.IsHitTestVisible = false;
                Canvas.SetTop(header_vector_icon, y + 13);
                Canvas.SetLeft(header_vector_icon, x + 10.5);
                DrawHelper.AddToCanvas(ctx, header_vector_icon);
            }

            // The Drawer draws in shape-local coordinates, so it is anchored at x and y.
            System.Windows.Controls.Canvas.SetLeft(_drawer, x);
            System.Windows.Controls.Canvas.SetTop(_drawer, y);
            DrawHelper.AddToCanvas(ctx, _drawer);


        }

        /// <summary>
        /// Shows Comment or, when it is empty, the DataMask as read through the getter with any
        /// wildcards added; nothing is drawn when both are empty. Example: with width 44 and x 100,
        /// the text box is 132 wide from 56 to 188. Its center, 122, equals x + width / 2.
        /// </summary>
        protected override void drawComment()
        {
            var comment = this.Comment;
            // The DataMask getter is used here, so a mask on a shape with in slots can show "*"
            // wrapping.
            if (string.IsNullOrEmpty(comment)) comment = this.DataMask;
            if (string.IsNullOrEmpty(comment)) return;

            Point pt = new Point(x + width / 2, y);

            TextBlock l_Title = new TextBlock() { Text = comment, FontSize = 10.0, FontFamily = new FontFamily("Segoe UI, sans-serif") };

            l_Title.Width = width * 3d;
            l_Title.TextAlignment = TextAlignment.Center;
            l_Title.VerticalAlignment = VerticalAlignment.Center;
            l_Title.TextWrapping = TextWrapping.Wrap;

            DrawHelper.AddToCanvas(ctx, l_Title);
            // Math.Max keeps the left edge from going negative near the canvas edge. SetBottom
            // puts the text's bottom 8 above y, measured from the canvas height.
            System.Windows.Controls.Canvas.SetLeft(l_Title, Math.Max(0, x - width)); System.Windows.Controls.Canvas.SetBottom(l_Title, (ctx.Height - y) + 8);

            System.Windows.Controls.Image img = new System.Windows.Controls.Image();
            var iconString = "iVBORw0KGgoAAAANSUhEUgAAAAcAAAAICAYAAAA1BOUGAAAAGUlEQVR42mNgIAH8ZyAX/CdLBzrGqYCwnQAn6wr2W1VkMQAAAABJRU5ErkJggg==";
            byte[] iconBytes = Convert.FromBase64String(iconString);
            using (MemoryStream ms = new MemoryStream(iconBytes, 0, iconBytes.Length))
            {
                System.Windows.Media.Imaging.BitmapImage bmp = new System.Windows.Media.Imaging.BitmapImage();
                bmp.BeginInit();
                bmp.StreamSource = ms;
                bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bmp.EndInit();
                img.Source = bmp;
            }
            img.RenderTransform = null;
            // The small image is centered horizontally on the shape at x + width / 2 - 3, with its
            // top 8 above y.
            System.Windows.Controls.Canvas.SetLeft(img, pt.X - 3);
            System.Windows.Controls.Canvas.SetTop(img, pt.Y - 8);
            DrawHelper.AddToCanvas(ctx, img);
        }

        #endregion

        #region Slots calculation
        /// <summary>
        /// With a single in area, a hit always maps to index 0 and a miss to -1; collapsed parents
        /// never hit.
        /// </summary>
        public override int GetInSlotIdx(double mx, double my)
        {
            if (isParentCollapsed()) return -1;
            return containsInSlotArea(mx, my) ? 0 : -1;
        }

        public override int GetOutSlotIdx(double mx, double my)
        {
            if (isParentCollapsed()) return -1;
            return containsOutSlotArea(mx, my) ? 0 : -1;
        }

        /// <summary>
        /// The in area spans from 15 left of x to _slotAreasMiddle and strictly within y to y +
        /// height. All bounds are exclusive, so a point exactly on _slotAreasMiddle falls in
        /// neither area.
        /// </summary>
        public override bool containsInSlotArea(double mx, double my)
        {
            if (isParentCollapsed()) return false;
            if (mx > x - 15 && mx < _slotAreasMiddle)
                if (my > y && my < y + height) return true;
            return false;
        }
        /// <summary>
        /// Mirror of the in area. With x 100 and width 44, it runs from _slotAreasMiddle to 159.
        /// </summary>
        public override bool containsOutSlotArea(double mx, double my)
        {
            if (isParentCollapsed()) return false;
            if (mx > _slotAreasMiddle && mx < x + width + 15)
                if (my > y && my < y + height) return true;
            return false;
        }
        /// <summary>
        /// The head excludes 10 on each side so clicks near the slots are not taken as head clicks.
        /// With x 100 and width 44, that band is 110 to 134.
        /// </summary>
        public override bool ContainHead(double mx, double my)
        {
            if (isParentCollapsed()) return false;
            if (mx > x + 10 && mx < x + width - 10) if (my > y && my < y + height) return true;
            return false;
        }
        /// <summary>
        /// Top-right box 8 wide and 15 tall. It covers the cross that the Drawer draws at width -
        /// 3.5, 3.5 when the shape has focus.
        /// </summary>
        public override bool ContainDeliter(double mx, double my)
        {
            if (isParentCollapsed()) return false;
            if (mx > x + width - 8 && mx < x + width)
                if (my > y && my < y + 15) return true;
            return false;
        }
        #endregion


        #region Rendering
        /// <summary>
        /// Renders the shape's own visuals in local coordinates. It reads everything from the
        /// parent shape, so parent state must be set before a render pass.
        /// </summary>
        private class Drawer : BaseDrawer
        {
            /// <summary>
            /// Static, so every Drawer shares it, and each new Drawer re-decodes and replaces it.
            /// </summary>
            public static BitmapImage img_bt;
            public Drawer(Shape sh)
                : base(sh)
            {
                img_bt = BitmapFromBase(ShapeArtifact.bundleTriggerIcon);
            }



            /// <summary>
            /// Everything is composed into a DrawingVisual and drawn shifted by half a pixel. The
            /// ClearType and Display text settings apply to the titles and warnings drawn inside.
            /// </summary>
            protected override void OnRender(DrawingContext drawingContext)
            {
                base.OnRender(drawingContext);

                DrawingVisual drawingVisual = new DrawingVisual();
                TextOptions.SetTextFormattingMode(drawingVisual, System.Windows.Media.TextFormattingMode.Display);
                TextOptions.SetTextRenderingMode(drawingVisual, System.Windows.Media.TextRenderingMode.ClearType);
                using (DrawingContext dc = drawingVisual.RenderOpen())
                {
                    ShapeWorkflow pWorkflow = parent as ShapeWorkflow;


                    // icon.Source is null in the vector-icon case, so no header bitmap is drawn
                    // there.
                    if ((parent as ShapeArtifact).icon.Source != null)
                    {
                        dc.DrawImage((parent as ShapeArtifact).icon.Source, new Rect(new Point(6.5, -.5), new Point((parent as ShapeArtifact).icon.Source.Width + 4.5, (parent as ShapeArtifact).icon.Source.Height - 0.5)));
                    }
                    int dia = 3;
                    // Source shapes with no in slots get a left dot at y 30, the external icon,
                    // the optional subprocess ring, and the missing-mask warning.
                    if (parent.inSlots.Count == 0)
                    {

                        dc.DrawEllipse(Brushes.WhiteSmoke, pen_border, new Point(1, 30), dia, dia);

                        if (parent.outSlots.Count == 1 && ((parent as ShapeArtifact).DontWaitFile))
                            if (parent.ctx != null)
                            {
                                var toObj = (parent.ctx as IDrawingCanvas).getConnection(parent.outSlots[0]).toObj as ShapeWorkflow;
                                if (toObj is ShapeWorkflow && toObj.type == EShapeTypes.SubType.xSubProcess)
                                {
                                    // Larger ring behind the external icon, drawn only when
                                    // DontWaitFile is set and the single out slot leads to an
                                    // xSubProcess.
                                    dc.DrawEllipse(Brushes.WhiteSmoke, pen_border, new Point(5, -2), 11, 11);
                                }
                            }
                        // Drawn at its natural pixel size with its top-left corner at (-2.5,
                        // -8.5), above and left of the shape.
                        dc.DrawImage((parent as ShapeArtifact).external_icon.Source, new Rect(new Point(-2.5, -8.5), new Size((parent as ShapeArtifact).external_icon.Source.Width, (parent as ShapeArtifact).external_icon.Source.Height)));
                        //дополнительные надписи
                        if (string.IsNullOrEmpty(parent.MonitoringState))
                            if ((parent as ShapeArtifact).type == EShapeTypes.SubType.xWFA_Data && parent.outSlots.Count > 0)
                            {
                                // DataMask is empty exactly when the raw mask is empty. The
                                // warning therefore tracks _dataMask and is hidden while any
                                // monitoring state is shown.
                                if (string.IsNullOrEmpty((parent as ShapeArtifact).DataMask))
                                    dc.DrawText(new FormattedText("FileMask is required\n  for external data", System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Verdana"), 9, Brushes.Red), new Point(-25, -39.5));
                            }

                    }
                    // Shapes with no out slots get a matching dot on the right edge at the same
                    // height.
                    if (parent.outSlots.Count == 0) dc.DrawEllipse(Brushes.WhiteSmoke, pen_border, new Point(parent.width - 3, 30), dia, dia);

                    // The title text is built on the first render and reused afterwards. With
                    // width 44, MaxTextWidth is 64, and drawing at -10 centers it on 22, the
                    // shape's middle.
                    if (this.titleFormattedText == null)
                    {
                        this.titleFormattedText = new FormattedText(parent.title, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, titleTypeFace, 10, brush_title_out_of_focus);


                        this.titleFormattedText.TextAlignment = System.Windows.TextAlignment.Center;
                        this.titleFormattedText.MaxTextWidth = base.parent.width + 20;
                        this.titleFormattedText.SetFontWeight(FontWeights.Normal);
                    }
                    dc.DrawText(this.titleFormattedText, new Point(-10, parent.height));

                    // The close cross is shown only on a focused shape outside monitoring mode;
                    // ContainDeliter hit-tests the same corner.
                    if (parent.InFocus && !parent.GetDrawingCanvas().IsMonitoringMode)
                    {
                        var cx = parent.width - 3.5;
                        var cy = 3.5;
                        DrawingVisual v = CreateCross(cx, cy);
                        dc.DrawDrawing(v.Drawing);
                    }
                    // Arrows at y 30 mark each side that has slots, at the left edge for in slots
                    // and at the right edge for out slots.
                    if (parent.inSlots.Count > 0)
                    {

                        DrawingVisual v = CreateArrow(3, 30);
                        dc.DrawDrawing(v.Drawing);
                    }
                    if (parent.outSlots.Count > 0)
                    {
                        DrawingVisual v = CreateArrow(parent.width, 30);
                        dc.DrawDrawing(v.Drawing);
                    }

                    if ((parent as ShapeArtifact).BundleTrigger && parent.inSlots.Count == 0)
                    {
                        // The 16 by 16 image is centered. With width 44 and height 40, its
                        // top-left is (14, 12).
                        dc.DrawImage(img_bt, new Rect(new Point(parent.width / 2d - 8d, parent.height / 2d - 8d), new Size(16, 16)));
                    }

                    // Only "SUCCESS", "FAILED" and "ACK" draw a badge. Any other non-empty state
                    // draws nothing here but still hides the mask warning.
                    if (!string.IsNullOrEmpty(parent.MonitoringState))
                    {
                        if (parent.MonitoringState == "SUCCESS")
                            dc.DrawImage(img_monitor_success, new Rect(new Point(-5.5, -12.5), new Size(24, 24)));
                        else if (parent.MonitoringState == "FAILED")
                            dc.DrawImage(img_monitor_failed, new Rect(new Point(-5.5, -12.5), new Size(24, 24)));
                        else if (parent.MonitoringState == "ACK")
                        {
                            dc.DrawImage(img_monitor_wait, new Rect(new Point(-7.5, -12.5), new Size(24, 24)));
                        }
                    }
                    dc.Close();
                }
                // The half-pixel translate aligns strokes to the pixel grid so thin lines render
                // crisply.
                drawingContext.PushTransform(new TranslateTransform(0.5, 0.5));
                drawingContext.DrawDrawing(drawingVisual.Drawing);
                drawingContext.Pop();
            }
        }
        private Drawer _drawer;

        #endregion

    }


}
