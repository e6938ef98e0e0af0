/*
 * Defines a canvas node that lays out input and output slot rows, answers mouse hit tests, draws
 * itself onto a WPF canvas and keeps the end points of its connection lines in place. Its fields
 * are written to a CustomSerializationInfo by GetObjectData and read back by the matching
 * constructor; Clone uses the same round trip. Height comes from slot counts through
 * AlignHeightBySlots, and move clamps the position, snaps it to the grid and then calls AlignSlots
 * to re-anchor lines. A shape can sit inside a ShapeContainer: attaching enlarges the ancestors,
 * and a collapsed parent takes over hit tests and connection points. Named properties are read and
 * written through reflection, the dataStore map, a serialized map nested in dataStore, or a
 * profile model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using SolmeNex.Interfaces;

using System.Windows.Media.Imaging;
using Point = System.Windows.Point;
using Path = System.Windows.Shapes.Path;
using System.Runtime.CompilerServices;
using SolmeNex.Core;
using System.ComponentModel;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using SolmeNex.Serialization;
using System.Text.RegularExpressions;
using SolmeNex.Profile;
using Color = System.Windows.Media.Color;
using Vector = System.Windows.Vector;
using System.Windows.Input;
using System.Xaml;

using static SolmeNex.Interfaces.WorkflowPropsEnum;

namespace CanvasLib
{
	/// <summary>
	/// Relies on inherited members such as x, y, ctx, title, UID, HL, InFocus and the
	/// inSlots/outSlots line lists. ICloneable is met by serializing and then constructing a new
	/// instance of the runtime type.
	/// </summary>
	public class Shape : DrawObject, IShape, ICloneable
	{
		#region Declarations

		// BASE / ABSTRACT FIELDS
		public Dictionary<string, string> dataStore = new Dictionary<string, string>();

		/// <summary>
		/// Returns the live dictionary rather than a copy, so any change a caller makes alters this
		/// shape's stored data.
		/// </summary>
		public Dictionary<string, string> GetDataStore()
		{
			return this.dataStore;
		}

		#region KEEP UNTOUCHED
		/// <summary>
		/// Stays null until the first draw. drawValidationIcon builds a new label through
		/// addOrderField on each draw while executionOrder is zero or more, and this field keeps
		/// only the latest one.
		/// </summary>
		private TextBlock orderField = null;
		bool _hideOrder = false;

		/// <summary>
		/// The setter applies the new visibility to any existing order label at once.
		/// drawValidationIcon applies it again after creating a fresh label.
		/// </summary>
		public bool hideOrder
		{
			get { return this._hideOrder; }
			set
			{
				this._hideOrder = value;
				if (this.orderField != null)
					this.orderField.Visibility = this._hideOrder ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
			}
		}


		public Cursor resizeDirections = Cursors.SizeNWSE; // this means from top-left to bottom right and backwords, thus the visul cursor indication is distorted
		/// <summary>
		/// Right-hand inset used to place the hit boxes of the delete and help buttons in the
		/// header.
		/// </summary>
		public readonly double resizeBorderSize = 7;

		/// <summary>
		/// Overwritten by AlignHeightBySlots from the slot counts, including just after
		/// deserialization. Width starts at 120 in the coordinate constructor.
		/// </summary>
		public double height;
		public double width;

		/// <summary>
		/// Serialized as an int and cast back to the enum when loading.
		/// </summary>
		public EShapeTypes.SubType type;
		/// <summary>
		/// The slot region starts at y + _head_height + _toolbar_height, and each slot row takes
		/// _slot_height. AlignHeightBySlots, GetInPoint and the hit tests all depend on this.
		/// </summary>
		public double _head_height = 20;
		public double _slot_height = 24;
		public double _toolbar_height = 0;
		/// <summary>
		/// These three only narrow the slot-area hit tests (top band and footer). They stay zero
		/// here and are not serialized.
		/// </summary>
		public double _tab_panel_height = 0;
		public double _slotareas_top_offset = 0;
		public double _footer_height = 0;

		/// <summary>
		/// A slot's position in these lists is the index that DrawLine.toIDX and fromIDX refer to.
		/// Only the counts are serialized, so slot titles are rebuilt with defaults when loading.
		/// </summary>
		public List<DrawSlotArea> inSlotAreas = new List<DrawSlotArea>();
		public List<DrawSlotArea> outSlotAreas = new List<DrawSlotArea>();
		

		/// <summary>
		/// draw passes true to each slot area's draw only while the count is above this minimum.
		/// </summary>
		protected int out_slots_min = 1;
		/// <summary>
		/// Gates both the drawing of inserter buttons and the ContainSlotInserter hit test on that
		/// side.
		/// </summary>
		protected bool insertable_out_slots = false;

		protected int in_slots_min = 1;
		protected bool insertable_in_slots = false;

		public bool fullsized = false;
		internal bool _isReadOnly = false;
		internal bool _allowDelete = true;
		internal bool _isVisible = true;

		public Image header_icon;
		public Image icon_settings;

		public Path header_vector_icon;
		public Image icon;

		public double _icon_pixel_height;
		public double _icon_pixel_weight;

		/// <summary>
		/// Set by AttachToContainer and cleared by DetachFromContainer. Only its UID is serialized.
		/// The loading constructor uses that key only to decide whether to read preserved_size and
		/// does not reattach.
		/// </summary>
		public ShapeContainer parentContainer = null;
		/// <summary>
		/// Size and offset relative to the container, captured on the first attach while width is
		/// still zero.
		/// </summary>
		public preserved_size_t preserved_size = new preserved_size_t();

		/// <summary>
		/// One Image reused on every draw. Its bitmap is set by CreateValidationIcon, which both
		/// constructors call.
		/// </summary>
		protected Image validation_icon = new Image();
		/// <summary>
		/// Cleared to a new empty map when validation throws. getValidationErrors turns it into
		/// text.
		/// </summary>
		public Dictionary<string, string> ValidationCache = new Dictionary<string, string>();

		/// <summary>
		/// Set only by EnableConditionSlot. It turns on the rhomb drawing and the containsCondition
		/// hit test.
		/// </summary>
		public bool IsConditionAllowed = false;
		/// <summary>
		/// drawValidationIcon shows this number in a label beside the shape whenever it is zero or
		/// more. Because it defaults to 0, the label appears unless a negative value is set.
		/// </summary>
		public int executionOrder = 0;
		public bool IsLibraryItem = false;

		#endregion 

		// GET AND SET
		public virtual bool IsReadOnly { get { return this._isReadOnly; } set { this._isReadOnly = value;  } }
		/// <summary>
		/// When false, ContainDeliter never reports a hit. It is serialized only when false, so a
		/// missing key loads as the default true.
		/// </summary>
		public virtual bool AllowDelete { get { return this._allowDelete; } set { this._allowDelete = value; } }

		public virtual bool IsVisible { get { return this._isVisible; } set { this._isVisible = value; } }
		#region validation property and result
		public string Expression { get; set; }
		public string ValidationError { get; set; }
		/// <summary>
		/// Asks the worksheet to validate a list that holds only this shape. Any exception,
		/// including one from a null canvas or worksheet, clears the cache and error text, and the
		/// canvas is then refreshed if one exists.
		/// </summary>
		public virtual void Validate()
		{
			try
			{
				GetDrawingCanvas()
				.GetWorksheet().Validate(new List<IShape>() { this },true);
			}
			catch
			{
				this.ValidationCache = new Dictionary<string, string>();
				this.ValidationError = null;
				if (GetDrawingCanvas() != null)
					GetDrawingCanvas().Refresh();
			}
		}
		#endregion
		#region conditional execution string
		public string ConditionExpression { get; set; }
		/// <summary>
		/// The value comes only from _conditionObject, which EnableConditionSlot creates. The
		/// setter stores nothing.
		/// </summary>
		public DrawObject ConditionObject { get { return _conditionObject; } set { } }
		/// <summary>
		/// Wraps the inherited description field. The property row labelled "Comment" in
		/// GetDefaultFocusSetProperties edits this value; the separate Comment property below is
		/// the one serialized under "comment".
		/// </summary>
		public string Description
		{
			get
			{
				return this.description;
			}

			set
			{
				this.description = value;
			}
		}

		public string Comment { get; set; }
		public string ExecuteOn { get; set; }

		// For Actions
		public string ContentType { get; set; }
		public string Scope { get; set; }
		public string MonitoringState { get; set; }

		// Modifier
		public string ELEMENTTYPE { get; set; }
		public string XMLPATH { get; set; }
		public string CONCATENATE { get; set; }
		public string ROWSTOINCLUDE { get; set; }
		public string CONDTOINCLUDE { get; set; }

		#endregion

		public ContextMenu ContextMenu { get; set; }

		#region serialization

		/// <summary>
		/// Keys written here must match the reads in the deserializing constructor. Optional
		/// strings are written only when non-empty, allowDelete only when false, and slot areas
		/// only as counts.
		/// </summary>
		public override void GetObjectData(CustomSerializationInfo info)
		{
			base.GetObjectData(info);
			// Removed before being added again so the stored type name is the concrete subclass.
			// Clone and loading code can then rebuild the right type.
			info.Remove("InternalType");
			info.Add("InternalType", GetType().FullName);

			info.Add("type", this.type);
			info.Add("height", this.height);
			info.Add("width", this.width);


			info.Add("_head_height", this._head_height);
			info.Add("_slot_height", this._slot_height);

			info.Add("out_slots_min", this.out_slots_min);
			info.Add("in_slots_min", this.in_slots_min);

			info.Add("insertable_out_slots", this.insertable_out_slots);
			info.Add("insertable_in_slots", this.insertable_in_slots);

			info.Add("fullsized", this.fullsized);

			// Only the counts are stored. The constructor recreates the same number of default
			// slot areas without their titles or any subclass type.
			info.Add("inSlotAreas", inSlotAreas.Count);
			info.Add("outSlotAreas", outSlotAreas.Count);


			if (this.parentContainer != null)
				info.Add("parentContainer", this.parentContainer.UID);



			// Always written, but the constructor reads these keys only when "parentContainer" is
			// present.
			info.Add("preserved_size_x", this.preserved_size.offsetX);
			info.Add("preserved_size_y", this.preserved_size.offsetY);
			info.Add("preserved_size_w", this.preserved_size.width);
			info.Add("preserved_size_h", this.preserved_size.height);


			info.Add("expression", this.Expression);
			info.Add("condition_expression", this.ConditionExpression);
			info.Add("shape_datastore", this.dataStore);

			if (!String.IsNullOrEmpty(this.Comment))
				info.Add("comment", this.Comment);

			if (!String.IsNullOrEmpty(this.ExecuteOn))
				info.Add("execute_on", this.ExecuteOn);

			if (!String.IsNullOrEmpty(this.ELEMENTTYPE))
				info.Add("ELEMENTTYPE", this.ELEMENTTYPE);

			if (!String.IsNullOrEmpty(this.XMLPATH))
				info.Add("XMLPATH", this.XMLPATH);

			if (!String.IsNullOrEmpty(this.CONCATENATE))
				info.Add("CONCATENATE", this.CONCATENATE);

			if (!String.IsNullOrEmpty(this.ROWSTOINCLUDE))
				info.Add("ROWSTOINCLUDE", this.ROWSTOINCLUDE);

			if (!String.IsNullOrEmpty(this.CONDTOINCLUDE))
				info.Add("CONDTOINCLUDE", this.CONDTOINCLUDE);

			if (!String.IsNullOrEmpty(this.Scope))
				info.Add("Scope", this.Scope);

			if (!String.IsNullOrEmpty(this.ContentType))
				info.Add("ContentType", this.ContentType);

			info.Add("is_library_item", this.IsLibraryItem);

			info.Add("isReadOnly", this.IsReadOnly);
			// Written only when false, which keeps the key absent for the default case.
			if (this.AllowDelete == false)
				info.Add("allowDelete", this.AllowDelete);
		}

		#endregion

		#endregion
		// CONSTRUCTORS

		public Shape(Canvas ctx, CustomSerializationInfo info)
			: base(ctx, info)
		{
			// Required numeric and boolean keys are read directly; optional ones are guarded by
			// ContainsKey. The order of the final calls matters: height is derived from the
			// rebuilt slot lists before the icons are created.
			this.type = (EShapeTypes.SubType)info.GetInt32("type");
			this.height = info.GetDouble("height");
			this.width = info.GetDouble("width");
			this._head_height = info.GetDouble("_head_height");
			this._slot_height = info.GetDouble("_slot_height");
			this.out_slots_min = info.GetInt32("out_slots_min");
			this.in_slots_min = info.GetInt32("in_slots_min");
			this.insertable_out_slots = info.GetBool("insertable_out_slots");
			this.insertable_in_slots = info.GetBool("insertable_in_slots");
			this.fullsized = info.GetBool("fullsized");

			// Rebuilt in-slot areas all get the title "value" and the extra argument -1. Out areas
			// use the constructor defaults.
			int inSlotsCount = info.GetInt32("inSlotAreas");
			
			for (int i = 0; i < inSlotsCount; i++)
				inSlotAreas.Add(new DrawSlotArea(this, DrawSlotArea.slot_direction_e.IN, "value", -1));

			int outSlotsCount = info.GetInt32("outSlotAreas");

			for (int i = 0; i < outSlotsCount; i++)
				outSlotAreas.Add(new DrawSlotArea(this, DrawSlotArea.slot_direction_e.OUT));


			// Without a parent container, preserved_size is reset, so a later attach captures it
			// afresh because its width is 0.
			if (info.ContainsKey("parentContainer"))
			{
				this.preserved_size = new preserved_size_t()
				{
					offsetX = info.GetDouble("preserved_size_x"),
					offsetY = info.GetDouble("preserved_size_y"),
					width = info.GetDouble("preserved_size_w"),
					height = info.GetDouble("preserved_size_h")
				};
			}
			else this.preserved_size = new preserved_size_t();

			this.Expression = info.GetString("expression");
			this.ConditionExpression = info.GetString("condition_expression");

			if (info.ContainsKey("shape_datastore"))
			{
				this.dataStore = info.GetObject<Dictionary<string, string>>("shape_datastore");
			}

			// GetObjectData leaves these keys out when they were empty, so these reads depend on
			// how GetString handles absent keys.
			this.Comment = info.GetString("comment");
			this.ExecuteOn = info.GetString("execute_on");

			this.ContentType = info.GetString("ContentType");
			this.Scope = info.GetString("Scope");
			this.ELEMENTTYPE = info.GetString("ELEMENTTYPE");
			this.XMLPATH = info.GetString("XMLPATH");
			this.CONCATENATE = info.GetString("CONCATENATE");
			this.ROWSTOINCLUDE = info.GetString("ROWSTOINCLUDE");
			this.CONDTOINCLUDE = info.GetString("CONDTOINCLUDE");

			if (info.ContainsKey("is_library_item"))
				IsLibraryItem = info.GetBool("is_library_item");

			this.IsReadOnly = info.GetBool("isReadOnly");

			if (info.ContainsKey("allowDelete"))
				AllowDelete = info.GetBool("allowDelete");
			// Visibility is not serialized, so every loaded shape starts visible.
			this._isVisible = true;

			// AlignHeightBySlots is virtual. The base version replaces the height read above with
			// one derived from the slot counts.
			AlignHeightBySlots();
			CreateValidationIcon();
			CreateHeaderIcon();
		}

		/// <summary>
		/// New shapes start 120 wide with one "value" input and one "result" output. With the
		/// default heights, AlignHeightBySlots gives 20 + 0 + 4 + 24 × 1 + 2 = 50. No header icon
		/// is created here.
		/// </summary>
		public Shape(Canvas ctx, double x, double y, string uid = "") :
			base(ctx, x, y, uid)
		{
			width = 120;
			this.Expression = "";

			inSlotAreas.Add(new DrawSlotArea(this, DrawSlotArea.slot_direction_e.IN, "value"));
			outSlotAreas.Add(new DrawSlotArea(this, DrawSlotArea.slot_direction_e.OUT, "result"));

			AlignHeightBySlots();
			CreateValidationIcon();
		}



		#region clone

		/// <summary>
		/// Serializes into a fresh info and constructs the runtime type with the same canvas. A
		/// subclass needs a public (Canvas, CustomSerializationInfo) constructor, or
		/// Activator.CreateInstance throws MissingMethodException.
		/// </summary>
		public object Clone()
		{
			CustomSerializationInfo info = new CustomSerializationInfo();
			this.GetObjectData(info);
			return Activator.CreateInstance(this.GetType(), this.ctx, info);
		}
		#endregion
		#region conditional execution string
		/// <summary>
		/// Places the condition anchor 7 px left of the shape's top-left corner. move keeps it at
		/// that offset afterwards.
		/// </summary>
		protected virtual void EnableConditionSlot()
		{
			IsConditionAllowed = true;
			_conditionObject = new DrawObject(ctx, x - 7, y, "");
		}
		#endregion

		protected DrawObject _conditionObject = null;

		/// <summary>
		/// Decodes an embedded base64 image into the shared validation icon. OnLoad caching reads
		/// the whole bitmap during EndInit, so disposing the stream at the end of the using block
		/// does not break the image.
		/// </summary>
		protected virtual void CreateValidationIcon()
		{
			string b64 = "";
			b64 = "iVBORw0KGgoAAAANSUhEUgAAABQAAAAUCAYAAACNiR0NAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAgY0hSTQAAeiYAAICEAAD6AAAAgOgAAHUwAADqYAAAOpgAABdwnLpRPAAAABl0RVh0U29mdHdhcmUAQWRvYmUgSW1hZ2VSZWFkeXHJZTwAAAKeSURBVDhPY2CgNzhgJ2UIs3O/taTNKi0GNorc8K5V//9JX7mFByzEdN91GPw/4SFdQLKBdzJU/19LUX150El60rcOvf+/+w3/v6zW/v+pXff/jQSV/2dCFVe9qdf9v91WTpIowy/HKP1/16j9/0Or7v/X9dr/X9VrwfHnVh2wwSCxVcZK/DgNvBKqxXY7Wfn/vWy1/y8K1P8/r9CA419Pr/0Hge9Xd8PFPgMNvAK0+Eai8v/D7tLpWA0+Gyz39nGRyn90/PvNI7CBPx9fxpC7m6X8f6+VrDJWA/c5SK1+lK34/wEa/vnsFtjAH/fOYMidDZS9uc1DhR3FwH12kk1PUhX+v8tW+H83Re7/HTT848ElsIFfzm7HkHsN1POuUPn/URepnXBDQTYcdpFaciNa+v/NGEz89fpxsIHvd83HKn/GX/r/XkcJeRRX7reXiXwYLvX/aogEBv50chvYwBdLmjDkboVK/j/sJLUMxbC99mKRN3zF/l/2Ffl/0QcTv948G2zg/dZ4rPIPgsX+H7CXmAI3dL+9PMd+e4nOo45i/8+6CmLgC/5y/1+snPj/nJc4htwpF2GgYZL3djtLqWHE9BE7sTPnHPj+n7JDxRdCtf7fqY/7f85XEUXuNFDdGQeR/7fQYxlk8v//DIzHrXj/H7PgwsDfHt4Ge/njxWMYcqcsuf/vs5VMxpoO91qLa880NmY9aC7w/4gRBxy/2LTo/6+3L/8/mt2GEDfm+g9SD9ODN0/vN+H9f8CA8/9+C6H/B3TZUPB+Y6CcETdY7IwxAytRhcM+K7G63TZiSvutpAz2aTD/32ciADRceCeIvcdKdM8hGwnRvVZiE1eFMjATZSCyon3mwkePWkrIX9HSYttrIXJiv724AsmGUKIBAH/NFJKv4W2pAAAAAElFTkSuQmCC";
			byte[] bitmapData = Convert.FromBase64String(b64);

			using (var streamBitmap = new MemoryStream(bitmapData, 0, bitmapData.Length))
			{
				BitmapImage tmp = new BitmapImage();
				tmp.BeginInit();
				tmp.StreamSource = streamBitmap;
				tmp.CacheOption = BitmapCacheOption.OnLoad;
				tmp.EndInit();
				this.validation_icon.Source = tmp;
				this.validation_icon.Cursor = Cursors.Hand;
			}
		}
		/// <summary>
		/// Hook that does nothing in the base class. Subclasses can override it; both the
		/// deserializing constructor and every draw call it.
		/// </summary>
		protected virtual void CreateHeaderIcon()
		{
			return;
		}

		/// <summary>
		/// Uses the larger of the two slot counts, plus 4 px above and 2 px below the rows. For
		/// example, 3 inputs and 1 output with the defaults give 20 + 0 + 4 + 24 × 3 + 2 = 98.
		/// </summary>
		public virtual void AlignHeightBySlots()
		{
			this.height = _head_height + _toolbar_height + 4 + _slot_height * Math.Max(this.inSlotAreas.Count, this.outSlotAreas.Count) + 2;
		}

		/// <summary>
		/// Raises the requested size to the minimums, then caps it so the right and bottom edges
		/// stay 15 px inside the canvas, or 10 px inside a visible container, and rounds up.
		/// Example: canvas width 800, x = 700 and a requested width of 200 give max_x 785 and width
		/// 85.
		/// </summary>
		public virtual Size CheckSize(Size size)
		{
			double w = size.Width < this.minWidth ? this.minWidth : size.Width;
			double h = size.Height < this.minHeight ? this.minHeight : size.Height;

			double max_x = ctx.Width - 15;
			double max_y = ctx.Height - 15;

			if (parentContainer != null && parentContainer.IsVisibile != System.Windows.Visibility.Collapsed)
			{
				max_x = parentContainer.x + parentContainer.width - 10;
				max_y = parentContainer.y + parentContainer.height - 10;
			}

			if (this.x + w > max_x)
				w = max_x - this.x;

			if (this.y + h > max_y)
				h = max_y - this.y;

			w = Math.Ceiling(w);
			h = Math.Ceiling(h);

			return new Size(w, h);
		}

		/// <summary>
		/// Returns the new bounds for a drag on the given resize handle. Handles on the top or left
		/// keep the opposite edge fixed and move the origin; the others keep the origin and cap the
		/// far edge.
		/// </summary>
		public virtual Rect CalcRect(Size size, ResizerLocations resizerLoc)
		{
			double w = size.Width < this.minWidth ? this.minWidth : size.Width;
			double h = size.Height < this.minHeight ? this.minHeight : size.Height;

			double min_x = 15;
			double min_y = 15;

			double max_x = ctx.Width - 15;
			double max_y = ctx.Height - 15;

			if (parentContainer != null && parentContainer.IsVisibile != System.Windows.Visibility.Collapsed)
			{
				min_x = 10;
				min_y = 10;
				max_x = parentContainer.x + parentContainer.width - 10;
				max_y = parentContainer.y + parentContainer.height - 10;
			}

			double new_y = this.y;
			double new_x = this.x;

			switch (resizerLoc)
			{
				// The bottom and right edges stay fixed; they are computed with int truncation.
				// Example: y = 100, height = 50, requested h = 200, min_y = 15. Since 150 - 200 <
				// 15, h becomes 135 and new_y 15.
				case ResizerLocations.TOPLEFT:
				case ResizerLocations.TOP:
				case ResizerLocations.LEFT:
							{
								int bby = (int)this.y + (int)this.height;
								if (bby - h < min_y)
								{
									h = bby - min_y;
									new_y = min_y;
								}
								else new_y = bby - h;

								int bbx = (int)this.x + (int)this.width;
								if (bbx - w < min_x)
								{
									w = bbx - min_x;
									new_x = min_x;
								}
								else new_x = bbx - w;
								w = Math.Ceiling(w);
								h = Math.Ceiling(h);
								break;
							}
				// The right edge stays fixed while the left moves, and the bottom is only capped
				// at max_y.
				case ResizerLocations.BOTTOMLEFT:
							{
								if (this.y + h > max_y)
									h = max_y - this.y;

								int bbx = (int)this.x + (int)this.width;
								if (bbx - w < min_x)
								{
									w = bbx - min_x;
									new_x = min_x;
								}
								else new_x = bbx - w;
								w = Math.Ceiling(w);
								h = Math.Ceiling(h);
								break;
							}
				// The bottom edge stays fixed while the top moves, and the right side is only
				// capped at max_x.
				case ResizerLocations.TOPRIGHT:
							{
								if (this.x + w > max_x)
									w = max_x - this.x;

								int bby = (int)this.y + (int)this.height;

								if (bby - h < min_y)
								{
									h = bby - min_y;
									new_y = min_y;
								}
								else new_y = bby - h;
								w = Math.Ceiling(w);
								h = Math.Ceiling(h);
								break;
							}
				// BOTTOM, RIGHT, BOTTOMRIGHT and NONE keep the origin and only cap the far edges.
				default:
							{
								if (this.x + w > max_x)
									w = max_x - this.x;

								if (this.y + h > max_y)
									h = max_y - this.y;
								w = Math.Ceiling(w);
								h = Math.Ceiling(h);
							}
							break;
			}
			return new Rect(new_x, new_y, w, h);
		}

		protected virtual double minHeight { get { return 30; } }
		protected virtual double minWidth { get { return 30; } }

		public enum ResizerLocations
		{
			NONE, TOP, BOTTOM, LEFT, RIGHT, TOPLEFT, TOPRIGHT, BOTTOMLEFT, BOTTOMRIGHT
		}
		/// <summary>
		/// The base class ignores the request and returns false. Expand calls this on containers,
		/// which may override it.
		/// </summary>
		public virtual bool SetSize(double w, double h)
		{
			return false;
		}

		/// <summary>
		/// A shape inside a collapsed container never reports a hit, so hidden children ignore
		/// clicks.
		/// </summary>
		public override bool ContainsFull(double mx, double my)
		{
			if (isParentCollapsed()) return false;

			// cant find better solution, so allow space for input slots at the left,
			// in such way we can prevent appearing slot arrows over shapes and confusing
			// them with shape body
			if (mx < this.x + width + 15 && mx > this.x - 15 && my > this.y && my < this.y + height)
				return true;

			return false;
		}

		/// <summary>
		/// Covers only the header strip _head_height tall. The strict comparisons leave the border
		/// pixels out.
		/// </summary>
		public virtual bool ContainHead(double mx, double my)
		{

			if (isParentCollapsed()) return false;

			if (mx < this.x + width && mx > this.x && my > this.y && my < this.y + this._head_height)
				return true;

			return false;


		}


		/// <summary>
		/// Active only on a focused, deletable shape. Example: x = 0, width = 120 and
		/// resizeBorderSize 7 give a box with mx between 102 and 110 and my in the top 15 px.
		/// </summary>
		public virtual bool ContainDeliter(double mx, double my)
		{

			if (isParentCollapsed() || this.InFocus != true || this.AllowDelete == false) return false;

			if (mx > this.x + width - 11 - this.resizeBorderSize && mx < this.x + width - this.resizeBorderSize - 3 && my > this.y && my < this.y + 15)
				return true;

			return false;

		}

		/// <summary>
		/// Needs a non-empty help link. When the shape is focused, the box moves 10 px left to make
		/// room for the delete button: with x = 0 and width 120 it spans 92 to 100 instead of 102
		/// to 110.
		/// </summary>
		public virtual bool ContainHelpBtn(double mx, double my)
		{
			if (isParentCollapsed() || string.IsNullOrEmpty(EShapeTypes.GetHelpLink(this))) return false;

			int focusShift = this.InFocus ? 10 : 0;

			if (mx > this.x + width - 11 - this.resizeBorderSize - focusShift && mx < this.x + width - this.resizeBorderSize - focusShift - 3 && my > this.y && my < this.y + 15)
				return true;

			return false;
		}

		/// <summary>
		/// Vertical dividing line: points left of it count as input slots and points right of it as
		/// output slots.
		/// </summary>
		protected virtual double _slotAreasMiddle { get { return this.x + this.width / 2; } }

		/// <summary>
		/// The band starts below the header, toolbar, tab panel and slot offset, and ends above the
		/// footer.
		/// </summary>
		public virtual bool containsOutSlotArea(double mx, double my)
		{
			if (isParentCollapsed()) return false;

			if (mx < this.x + width && mx > this._slotAreasMiddle && my > this.y + this._head_height + _toolbar_height + _tab_panel_height + _slotareas_top_offset && my < this.y + height - this._footer_height) return true;
			return false;
		}
		/// <summary>
		/// Checks the horizontal half here and leaves the vertical test to each area's ContainFull.
		/// Returns the first matching index, or -1.
		/// </summary>
		public virtual int GetOutSlotIdx(double mx, double my)
		{
			if (isParentCollapsed()) return -1;

			if (mx < this.x + width && mx > this._slotAreasMiddle)
			{
				for (int i = 0; i < this.outSlotAreas.Count; i++)
				{
					if (this.outSlotAreas[i].ContainFull(my)) return i;
				}
			}
			return -1;
		}

		public virtual bool containsInSlotArea(double mx, double my)
		{
			if (isParentCollapsed()) return false;

			if (mx > this.x && mx < this._slotAreasMiddle && my > this.y + this._head_height + _toolbar_height + _tab_panel_height + _slotareas_top_offset && my < this.y + height - this._footer_height) return true;
			return false;
		}

		public virtual int GetInSlotIdx(double mx, double my)
		{
			if (isParentCollapsed()) return -1;

			if (mx > this.x && mx < this._slotAreasMiddle)
			{
				for (int i = 0; i < this.inSlotAreas.Count; i++)
				{
					if (this.inSlotAreas[i].ContainFull(my)) return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// idx -1 means no hit. is_action_push marks the insert position after the last slot, which
		/// means append.
		/// </summary>
		public struct slotAreaInfo_t
		{
			public DrawSlotArea.slot_direction_e direction;
			public int idx;
			public bool is_action_push;
		}

		/// <summary>
		/// Output slots are checked before input slots. Each area's ContainDeliter decides whether
		/// the x position falls on its delete mark.
		/// </summary>
		public virtual slotAreaInfo_t ContainSlotDeliter(double mx, double my)
		{

			if (this.containsOutSlotArea(mx, my))
			{
				int idx = GetOutSlotIdx(mx, my);

				if (idx >= 0 && outSlotAreas.Count > idx)
					if (this.outSlotAreas[idx].ContainDeliter(mx))
						return new slotAreaInfo_t() { direction = DrawSlotArea.slot_direction_e.OUT, idx = idx };
			}
			if (this.containsInSlotArea(mx, my))
			{
				int idx = GetInSlotIdx(mx, my);

				if (idx >= 0 && inSlotAreas.Count > idx)
					if (inSlotAreas[idx].ContainDeliter(mx))
						return new slotAreaInfo_t() { direction = DrawSlotArea.slot_direction_e.IN, idx = idx };
			}
			return new slotAreaInfo_t() { idx = -1 };
		}

		/// <summary>
		/// Looks for inserter buttons within 4 px of the left or right edge. It tests Count + 1
		/// positions: the top of each area, and 2 px below the last area (is_action_push true).
		/// Example: with 2 inputs, i = 0 and 1 test slot tops and i = 2 tests the end. An empty
		/// list has no inserters.
		/// </summary>
		public virtual slotAreaInfo_t ContainSlotInserter(double mx, double my)
		{
			if (my > this.y + this._head_height + this._toolbar_height - 4 && my < this.y + this.height + 4)
			{
				if (mx > this.x - 4
					&& mx < this.x + 4
					&& this.insertable_in_slots)
				{
					if (this.inSlotAreas.Count > 0)
					{
						for (int i = 0; i <= this.inSlotAreas.Count; i++)
						{
							if (i < this.inSlotAreas.Count)
							{
								if (Math.Abs(my - this.inSlotAreas[i].getTopOffset(i)) < 4)
									return new slotAreaInfo_t() { direction = DrawSlotArea.slot_direction_e.IN, idx = i, is_action_push = false };
							}
							else
							{
								if (Math.Abs(my - (this.inSlotAreas[i - 1].getTopOffset(i - 1) + this.inSlotAreas[i - 1].getHeight() + 2)) < 4)
									return new slotAreaInfo_t() { direction = DrawSlotArea.slot_direction_e.IN, idx = i, is_action_push = true };
							}
						}
					}
				}
				if (mx > this.x + this.width - 4
					&& mx < this.x + this.width + 4
					&& this.insertable_out_slots)
				{
					if (this.outSlotAreas.Count > 0)
					{
						for (int i = 0; i <= this.outSlotAreas.Count; i++)
						{
							if (i < this.outSlotAreas.Count)
							{
								if (Math.Abs(my - this.outSlotAreas[i].getTopOffset(i)) < 4)
									return new slotAreaInfo_t() { direction = DrawSlotArea.slot_direction_e.OUT, idx = i, is_action_push = false };
							}
							else
							{
								if (Math.Abs(my - (this.outSlotAreas[i - 1].getTopOffset(i - 1) + this.outSlotAreas[i - 1].getHeight() + 2)) < 4)
									return new slotAreaInfo_t() { direction = DrawSlotArea.slot_direction_e.OUT, idx = i, is_action_push = true };
							}
						}
					}
				}
			}
			return new slotAreaInfo_t() { idx = -1 };
		}

		public virtual bool containsResizer(double mx, double my, out ResizerLocations resizerLocation)
		{
			resizerLocation = ResizerLocations.NONE;
			return false; // to be overridden 
		}
		/// <summary>
		/// A 14 × 14 box centred on the shape's top-left corner, where drawCondition draws the
		/// rhomb.
		/// </summary>
		public virtual bool containsCondition(double mx, double my)
		{
			if (IsConditionAllowed)
			{
				if (mx < this.x + 7
					&& mx > this.x - 7
					&& my < this.y + 7
					&& my > this.y - 7)
					return true;
			}
			return false;
		}

		/// <summary>
		/// A collapsed parent is non-null whenever isParentCollapsed is true, so delegating to it
		/// is always possible. Otherwise the point is 7 px left of the shape, halfway down the slot
		/// region: with height 50 and head 20 that is y + 35.
		/// </summary>
		public override Point GetInPoint()
		{
			if (isParentCollapsed()) return parentContainer.GetInPoint();

			return new Point(this.x - 7, this.y + (this.height - this._head_height - this._toolbar_height) / 2 + this._head_height + this._toolbar_height);
		}
		public override Point GetOutPoint()
		{
			if (isParentCollapsed()) return parentContainer.GetOutPoint();

			return new Point(this.x + width + 5, this.y + (this.height - this._head_height - this._toolbar_height) / 2 + this._head_height + this._toolbar_height);
		}

		/// <summary>
		/// An index beyond the list adds DrawSlotAreaGrid areas up to that index and then re-aligns
		/// lines. It does not recompute height. A negative index passes the first test and the list
		/// indexer throws.
		/// </summary>
		public override Point GetInPoint(int toIdx)
		{
			if (isParentCollapsed()) return parentContainer.GetInPoint(toIdx);

			if (toIdx < this.inSlotAreas.Count)
				return new Point(this.x - 7, this.inSlotAreas[toIdx].GetY());
			else
			{
				for (int i = this.inSlotAreas.Count; i <= toIdx; i++)
					this.inSlotAreas.Add(new DrawSlotAreaGrid(this, DrawSlotArea.slot_direction_e.IN));

				this.AlignSlots();

				return new Point(this.x - 7, this.inSlotAreas[toIdx].GetY());
			}
		}

		/// <summary>
		/// Mirrors the indexed GetInPoint on the output side, 5 px right of the right edge, and
		/// also grows outSlotAreas on demand.
		/// </summary>
		public override Point GetOutPoint(int fromIdx)
		{
			if (isParentCollapsed()) return parentContainer.GetOutPoint(fromIdx);

			if (fromIdx < this.outSlotAreas.Count)
				return new Point(this.x + width + 5, this.outSlotAreas[fromIdx].GetY());
			else
			{
				for (int i = this.outSlotAreas.Count; i <= fromIdx; i++)
					this.outSlotAreas.Add(new DrawSlotAreaGrid(this, DrawSlotArea.slot_direction_e.OUT));

				this.AlignSlots();

				return new Point(this.x + width + 5, this.outSlotAreas[fromIdx].GetY());
			}

		}


		/// <summary>
		/// Passes the shape's focus on to the condition anchor and highlights the lines entering
		/// it.
		/// </summary>
		protected override void BeforeFocusChange(bool newval)
		{
			if (this._conditionObject != null)
			{
				this._conditionObject.InFocus = newval;
				foreach (DrawLine dl in this._conditionObject.inSlots)
					dl.HL = newval;
			}
		}


		// DRAWING
		public override void move(Point p)
		{
			move(p, Rect.Empty);
		}
		/// <summary>
		/// Clamps the new position so the shape lies 15 px inside the canvas, or inside the given
		/// rect, then rounds and snaps to the grid. After that the condition anchor follows and all
		/// line end points are updated. Example: canvas 800, width 120, p.X = 750 gives x = 665.
		/// </summary>
		public override void move(Point p, Rect rect)
		{
			double maxX = ctx.Width - 15;
			double minX = 15;
			double maxY = ctx.Height - 15;
			double minY = 15;

			if (rect != Rect.Empty)
			{
				maxX = rect.X + rect.Width;
				minX = rect.X;
				maxY = rect.Y + rect.Height;
				minY = rect.Y;
			}

			if (p.X + width > maxX) x = maxX - width;
			else if (p.X < minX) x = minX;
			else
				x = p.X;

			if (p.Y + height > maxY) y = maxY - height;
			else if (p.Y < minY) y = minY;
			else
				y = p.Y;

			x = Math.Round(x);
			y = Math.Round(y);

			// The canvas must implement IDrawingCanvas; if it does not, the cast yields null and
			// this call throws.
			Point pointT = (ctx as IDrawingCanvas).AlignPointToGrid(x, y);
			x = pointT.X;
			y = pointT.Y;

			if ((this._conditionObject != null))
			{
				this._conditionObject.x = x - 7;
				this._conditionObject.y = y;
			}

			this.AlignSlots();
		}

		/// <summary>
		/// Artefact lines attach 7 px above or below the horizontal centre of the shape, except
		/// when the shape is itself a ShapeArtifact. All other lines attach to their slot's
		/// connection point.
		/// </summary>
		internal virtual void AlignSlots()
		{
			for (int i = 0; i < inSlots.Count; i++)
				if (inSlots[i].isArtefactLine && !(this is ShapeArtifact))
					inSlots[i].toPoint = new Point(this.x + Math.Ceiling(width / 2), this.y - 7);
				else inSlots[i].toPoint = GetInPoint(inSlots[i].toIDX);
			for (int i = 0; i < outSlots.Count; i++)
				if (outSlots[i].isArtefactLine && !(this is ShapeArtifact))
					outSlots[i].fromPoint = new Point(this.x + Math.Ceiling(width / 2), this.y + height + 7);
				else outSlots[i].fromPoint = GetOutPoint(outSlots[i].fromIDX);

			if ((this._conditionObject != null))
			{
				for (int i = 0; i < this._conditionObject.inSlots.Count; i++)
					this._conditionObject.inSlots[i].toPoint = this._conditionObject.GetInPoint();
			}

		}

		/// <summary>
		/// Builds the property editor rows; element [1] of each row is the editor control. Typing
		/// or selecting updates the property and refreshes the canvas. Losing focus calls SaveState
		/// only when the value differs from the one captured while the rows were built, not from
		/// the last saved value.
		/// </summary>
		protected List<List<FrameworkElement>> GetDefaultFocusSetProperties()
		{
			List<List<FrameworkElement>> retValue = new List<List<FrameworkElement>>();
			List<FrameworkElement> CommentLineElements = null;
			List<FrameworkElement> executeOnLineElements = null;
			List<FrameworkElement> contentTypeElements = null;
			List<FrameworkElement> scopeLineElements = null;

			List<FrameworkElement> eTypeElements = null;
			List<FrameworkElement> XMLPathElements = null;

			List<FrameworkElement> concatenateElements = null;
			List<FrameworkElement> rowstoincludeLineElements = null;
			List<FrameworkElement> condtoincludeLineElements = null;

			// The row labelled Comment edits Description. It has no focus-loss handler, so no
			// SaveState call follows its edits.
			CommentLineElements = PropsHelper.GetEditablePropLine("Comment", this.Description, null);
			(CommentLineElements[1] as TextBox).TextChanged +=
				(object sender, TextChangedEventArgs e) =>
				{
					this.Description = (sender as TextBox).Text;
					(ctx as IDrawingCanvas).Refresh();
				};
			retValue.Add(CommentLineElements);

			string execution_before = this.ExecuteOn;


			executeOnLineElements = PropsHelper.GetEditableCombobox("ExecuteOn", this.ExecuteOn, new List<string>() { "", "START", "END" });
			(executeOnLineElements[1] as ComboBox).KeyUp +=
				(object sender, KeyEventArgs e) =>
				{
					this.ExecuteOn = (sender as ComboBox).Text;
					(ctx as IDrawingCanvas).Refresh();
				};
			(executeOnLineElements[1] as ComboBox).SelectionChanged +=
				(object sender, SelectionChangedEventArgs e) =>
				{
					try
					{
						// The catch covers a null selection or a selected item that is not a
						// ComboBoxItem; both set the property to an empty string.
						this.ExecuteOn = ((sender as ComboBox).SelectedItem as ComboBoxItem).Content.ToString();
					}
					catch
					{
						this.ExecuteOn = "";
					}

					(ctx as IDrawingCanvas).Refresh();
				};
			(executeOnLineElements[1] as ComboBox).LostKeyboardFocus +=
				(object sender, KeyboardFocusChangedEventArgs e) =>
				{
					if (this.ExecuteOn != execution_before)
						(ctx as IDrawingCanvas).SaveState();
				};
			retValue.Add(executeOnLineElements);

			string ContentType_before = this.ContentType;
			contentTypeElements = PropsHelper.GetEditableCombobox("ContentType", this.ContentType, new List<string>() { "", "FROM_ID", "TO_ID", "ACCOUNT", "AMOUNT", "CURRENCY", "REFERENCE_NO", "VALUE_DATE" });
			(contentTypeElements[1] as ComboBox).KeyUp +=
				(object sender, KeyEventArgs e) =>
				{
					this.ContentType = (sender as ComboBox).Text;
					(ctx as IDrawingCanvas).Refresh();
				};
			(contentTypeElements[1] as ComboBox).SelectionChanged +=
				(object sender, SelectionChangedEventArgs e) =>
				{
					try
					{
						this.ContentType = ((sender as ComboBox).SelectedItem as ComboBoxItem).Content.ToString();
					}
					catch
					{
						this.ContentType = "";
					}

					(ctx as IDrawingCanvas).Refresh();
				};
			(contentTypeElements[1] as ComboBox).LostKeyboardFocus +=
				(object sender, KeyboardFocusChangedEventArgs e) =>
				{
					if (this.ContentType != ContentType_before)
						(ctx as IDrawingCanvas).SaveState();
				};
			retValue.Add(contentTypeElements);

			string Scope_before = this.Scope;
			scopeLineElements = PropsHelper.GetEditableCombobox("Scope", this.Scope, new List<string>() { "", "GLOBAL" });
			(scopeLineElements[1] as ComboBox).KeyUp +=
				(object sender, KeyEventArgs e) =>
				{
					this.Scope = (sender as ComboBox).Text;
					(ctx as IDrawingCanvas).Refresh();
				};
			(scopeLineElements[1] as ComboBox).SelectionChanged +=
				(object sender, SelectionChangedEventArgs e) =>
				{
					try
					{
						this.Scope = ((sender as ComboBox).SelectedItem as ComboBoxItem).Content.ToString();
					}
					catch
					{
						this.Scope = "";
					}

					(ctx as IDrawingCanvas).Refresh();
				};
			(scopeLineElements[1] as ComboBox).LostKeyboardFocus +=
				(object sender, KeyboardFocusChangedEventArgs e) =>
				{
					if (this.Scope != Scope_before)
						(ctx as IDrawingCanvas).SaveState();
				};
			retValue.Add(scopeLineElements);



			string ELEMENTTYPE_before = this.ELEMENTTYPE;

			eTypeElements = PropsHelper.GetEditableCombobox("Element Type", this.ELEMENTTYPE, new List<string>() { "", "XMLNode", "XMLAttr", "XMLNodeList" });
			(eTypeElements[1] as ComboBox).KeyUp +=
				(object sender, KeyEventArgs e) =>
				{
					this.ELEMENTTYPE = (sender as ComboBox).Text;

					(ctx as IDrawingCanvas).Refresh();
				};

			(eTypeElements[1] as ComboBox).SelectionChanged +=
				(object sender, SelectionChangedEventArgs e) =>
				{
					try
					{
						this.ELEMENTTYPE = ((sender as ComboBox).SelectedItem as ComboBoxItem).Content.ToString();
					}
					catch
					{
						this.ELEMENTTYPE = "";
					}
					(ctx as IDrawingCanvas).Refresh();
				};

			(eTypeElements[1] as ComboBox).LostKeyboardFocus +=
				(object sender, KeyboardFocusChangedEventArgs e) =>
				{
					if (this.ELEMENTTYPE != ELEMENTTYPE_before)
						(ctx as IDrawingCanvas).SaveState();
				};
			retValue.Add(eTypeElements);

			string XMLPATH_before = this.XMLPATH;

			XMLPathElements = PropsHelper.GetEditablePropLine("XML Path", this.XMLPATH, null);
			(XMLPathElements[1] as TextBox).TextChanged +=
				(object sender, TextChangedEventArgs e) =>
				{
					this.XMLPATH = (sender as TextBox).Text;
					(ctx as IDrawingCanvas).Refresh();
				};
			(XMLPathElements[1] as TextBox).LostKeyboardFocus +=
				(object sender, KeyboardFocusChangedEventArgs e) =>
				{
					if (this.XMLPATH != XMLPATH_before)
						(ctx as IDrawingCanvas).SaveState();
				};
			retValue.Add(XMLPathElements);

			string CONCATENATE_before = this.CONCATENATE;

			concatenateElements = PropsHelper.GetEditableCombobox("Concatenate", this.CONCATENATE, new List<string>() { "", "YES", "NO" });
			(concatenateElements[1] as ComboBox).KeyUp +=
				(object sender, KeyEventArgs e) =>
				{
					this.CONCATENATE = (sender as ComboBox).Text;
					(ctx as IDrawingCanvas).Refresh();
				};
			(concatenateElements[1] as ComboBox).SelectionChanged +=
				(object sender, SelectionChangedEventArgs e) =>
				{
					try
					{
						this.CONCATENATE = ((sender as ComboBox).SelectedItem as ComboBoxItem).Content.ToString();
					}
					catch
					{
						this.CONCATENATE = "";
					}

					(ctx as IDrawingCanvas).Refresh();
				};
			(concatenateElements[1] as ComboBox).LostKeyboardFocus +=
				(object sender, KeyboardFocusChangedEventArgs e) =>
				{
					if (this.CONCATENATE != CONCATENATE_before)
						(ctx as IDrawingCanvas).SaveState();
				};
			retValue.Add(concatenateElements);

			string ROWSTOINCLUDE_before = this.ROWSTOINCLUDE;

			// The two code-box rows are wired the same way as the XML Path text row.
			rowstoincludeLineElements = PropsHelper.GetEditableCodeBoxLine("Rows to include", this.ROWSTOINCLUDE, null);
			(rowstoincludeLineElements[1] as TextBox).TextChanged +=
				(object sender, TextChangedEventArgs e) =>
				{
					this.ROWSTOINCLUDE = (sender as TextBox).Text;
					(ctx as IDrawingCanvas).Refresh();
				};
			(rowstoincludeLineElements[1] as TextBox).LostKeyboardFocus +=
				(object sender, KeyboardFocusChangedEventArgs e) =>
				{
					if (this.ROWSTOINCLUDE != ROWSTOINCLUDE_before)
						(ctx as IDrawingCanvas).SaveState();
				};
			retValue.Add(rowstoincludeLineElements);

			string CONDTOINCLUDE_before = this.CONDTOINCLUDE;

			condtoincludeLineElements = PropsHelper.GetEditableCodeBoxLine("Condition to include", this.CONDTOINCLUDE, null);
			(condtoincludeLineElements[1] as TextBox).TextChanged +=
				(object sender, TextChangedEventArgs e) =>
				{
					this.CONDTOINCLUDE = (sender as TextBox).Text;
					(ctx as IDrawingCanvas).Refresh();
				};
			(condtoincludeLineElements[1] as TextBox).LostKeyboardFocus +=
				(object sender, KeyboardFocusChangedEventArgs e) =>
				{
					if (this.CONDTOINCLUDE != CONDTOINCLUDE_before)
						(ctx as IDrawingCanvas).SaveState();
				};
			retValue.Add(condtoincludeLineElements);

			return retValue;
		}

		// Drawing 

		public override void draw()
		{

			// Drawing order: header icon, window frame, slot areas, connection arrows, inserter
			// buttons, then the validation and condition marks.
			this.CreateHeaderIcon();

			DrawHelper.DrawShapeWindow(this, this.title);

			for (int i = 0; i < inSlotAreas.Count; i++)
			{
				// True is passed to every area only while the count is above the configured
				// minimum.
				if (inSlotAreas.Count > in_slots_min)
					inSlotAreas[i].draw(i, true);
				else
					inSlotAreas[i].draw(i, false);
			}

			for (int i = 0; i < outSlotAreas.Count; i++)
			{
				if (outSlotAreas.Count > out_slots_min)
					outSlotAreas[i].draw(i, true);
				else
					outSlotAreas[i].draw(i, false);
			}

			this.drawInSlotsPointers();
			this.drawOutSlotsPointers();

			if (this.insertable_in_slots)
				this.drawInSlotsInserters();

			if (this.insertable_out_slots)
				this.drawOutSlotsInserters();

			this.drawValidationIcon();
			this.drawCondition();
		}

		/// <summary>
		/// Creates a new label on each call, 15 px left of the shape and 3 px below its top.
		/// </summary>
		private void addOrderField()
		{
			this.orderField = new TextBlock();
			this.orderField.Text = executionOrder.ToString();
			Canvas.SetTop(this.orderField, this.y + 3);
			Canvas.SetLeft(this.orderField, this.x - 15);
			DrawHelper.AddToCanvas(ctx, this.orderField);
		}
		/// <summary>
		/// Outside monitoring mode an error is shown as an icon 20 px left of the shape, with the
		/// text as a tooltip. In monitoring mode the decoded text is written, as wide as the shape,
		/// 3 px below it.
		/// </summary>
		protected virtual void drawValidationIcon()
		{
			if (this.executionOrder >= 0)
			{

				this.addOrderField();

			}

			if (this.orderField != null) this.orderField.Visibility = this.hideOrder ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;

			if (!String.IsNullOrEmpty(this.ValidationError))
			{
				if (!(ctx as IDrawingCanvas).IsMonitoringMode)
				{
					Canvas.SetTop(this.validation_icon, this.y + 3);
					Canvas.SetLeft(this.validation_icon, this.x - 20);
					ToolTipService.SetToolTip(this.validation_icon, this.ValidationError);
					DrawHelper.AddToCanvas(ctx, this.validation_icon);
				}
				else
				{
					TextBlock msgTextBlock = new TextBlock()
					{
						Text = this.ValidationError.WrfDecode(),
						FontSize = 11,
						FontFamily = new FontFamily("Lucida Sans,Lucida Grande,Arial,Helvetica,sans-serif"),
						FontStyle = System.Windows.FontStyles.Italic,
                        Background = System.Windows.Media.Brushes.White,
					};

					msgTextBlock.Width = this.width;
					msgTextBlock.TextAlignment = System.Windows.TextAlignment.Center;
					msgTextBlock.VerticalAlignment = VerticalAlignment.Center;
					msgTextBlock.TextWrapping = System.Windows.TextWrapping.Wrap;

                    DrawHelper.AddToCanvas(ctx, msgTextBlock);
                    Canvas.SetLeft(msgTextBlock, this.x);
                    Canvas.SetTop(msgTextBlock, this.y + this.height + 3);
                }
            }

        }
		/// <summary>
		/// The rhomb is centred on the top-left corner: 12 px wide, starting 6 px up and left.
		/// </summary>
		protected virtual void drawCondition()
		{
			if (IsConditionAllowed)
			{
				Path conditionIcon =
						DrawHelper.GetRhomb(this.x - 6, this.y - 6, 12);
				DrawHelper.AddToCanvas(ctx, conditionIcon);
			}
		}
		/// <summary>
		/// Draws one arrow for each distinct target y. Several lines into the same slot share one
		/// arrow, and artefact lines get none. The stack works as a set of the y values already
		/// drawn.
		/// </summary>
		protected virtual void drawInSlotsPointers()
		{
			Stack<double> slotYs = new Stack<double>();

			for (int i = 0; i < this.inSlots.Count; i++)
			{
				if (this.inSlots[i].isArtefactLine)
					continue;

				double tipX = this.x - 0.5;
				double tipY = this.GetInPoint(this.inSlots[i].toIDX).Y + 0.5;

				if (!slotYs.Contains(tipY))
				{
					Path vec =
						DrawHelper.GetArrow(tipX, tipY);
					DrawHelper.AddToCanvas(ctx, vec);
					slotYs.Push(tipY);
				}
			}
		}
		protected virtual void drawOutSlotsPointers()
		{
			Stack<double> slotYs = new Stack<double>();

			for (int i = 0; i < this.outSlots.Count; i++)
			{
				if (this.outSlots[i].isArtefactLine)
					continue;

				double tipX = this.x + this.width + 5.5;
				double tipY = this.GetOutPoint(this.outSlots[i].fromIDX).Y + 0.5;

				if (!slotYs.Contains(tipY))
				{
					Path vec =
						DrawHelper.GetArrow(tipX, tipY);
					DrawHelper.AddToCanvas(ctx, vec);
					slotYs.Push(tipY);
				}
			}
		}

		/// <summary>
		/// Draws Count + 1 inserter buttons, matching the positions ContainSlotInserter tests. An
		/// empty slot list gets none.
		/// </summary>
		protected virtual void drawInSlotsInserters()
		{
			if (this.inSlotAreas.Count > 0)
			{
				for (int i = 0; i <= this.inSlotAreas.Count; i++)
				{
					double insertX =
						this.x;

					double insertY;
					if (i < this.inSlotAreas.Count)
						insertY = this.inSlotAreas[i].getTopOffset(i);
					else insertY = this.inSlotAreas[i - 1].getTopOffset(i - 1) + this.inSlotAreas[i - 1].getHeight() + 2;

					DrawHelper.DrawInsertButton(this,
						insertX, insertY);
				}
			}
		}
		protected virtual void drawOutSlotsInserters()
		{
			if (this.outSlotAreas.Count > 0)
			{
				for (int i = 0; i <= this.outSlotAreas.Count; i++)
				{
					double insertX =
						this.x + this.width;

					double insertY;
					if (i < this.outSlotAreas.Count)
						insertY = this.outSlotAreas[i].getTopOffset(i);
					else insertY = this.outSlotAreas[i - 1].getTopOffset(i - 1) + this.outSlotAreas[i - 1].getHeight() + 2;

					DrawHelper.DrawInsertButton(this,
						insertX,
						insertY);
				}
			}
		}
		/// <summary>
		/// Places the comment text above the shape: SetBottom uses ctx.Height - y + 8, so the
		/// text's bottom sits 8 px above the shape's top. A small connector image is placed centred
		/// at x + width / 2 - 3.
		/// </summary>
		protected virtual void drawComment()
		{
			if (String.IsNullOrEmpty(this.Comment)) return;

			Point cp = new Point(this.x + this.width / 2, this.y);
			TextBlock tb = new TextBlock()
			{
				Text = this.Comment,
				FontSize = 9,
				FontFamily = new FontFamily("Lucida Sans,Lucida Grande,Arial,Helvetica,sans-serif"),
			};

			tb.Width = this.width;
			tb.TextAlignment = System.Windows.TextAlignment.Center;
			tb.VerticalAlignment = VerticalAlignment.Center;
			tb.TextWrapping = System.Windows.TextWrapping.Wrap;


			DrawHelper.AddToCanvas(ctx, tb);
			Canvas.SetLeft(tb, this.x);
			Canvas.SetBottom(tb, ctx.Height - this.y + 8);


			Image commentLine = new Image();
			string bytes = "iVBORw0KGgoAAAANSUhEUgAAAAcAAAAICAYAAAA1BOUGAAAAGUlEQVR42mNgIAH8ZyAX/CdLBzrGqYCwnQAn6wr2W1VkMQAAAABJRU5ErkJggg==";

			byte[] bitmapData = Convert.FromBase64String(bytes);

			using (var streamBitmap = new MemoryStream(bitmapData, 0, bitmapData.Length))
			{
				BitmapImage tmp = new BitmapImage();
				tmp.BeginInit();
				tmp.StreamSource = streamBitmap;
				tmp.CacheOption = BitmapCacheOption.OnLoad;
				tmp.EndInit();
				commentLine.Source = tmp;
			}
			// Clears any transform so the connector image is drawn at its natural size at the
			// given position.
			commentLine.RenderTransform = null;

			Canvas.SetLeft(commentLine, cp.X - 3);
			Canvas.SetTop(commentLine, cp.Y - 8);


			DrawHelper.AddToCanvas(ctx, commentLine);
		}

		/// <summary>
		/// HL is shared with highLightOUT. Once either has run, both return at once until HL is
		/// reset elsewhere.
		/// </summary>
		public void highLightIN()
		{
			if (HL)
				return;

			HL = true;

			for (int i = 0; i < this.inSlots.Count; i++)
				this.inSlots[i].highLight();
		}
		public void highLightOUT()
		{
			if (HL)
				return;

			HL = true;

			for (int i = 0; i < this.outSlots.Count; i++)
				this.outSlots[i].highLight();
		}

		/// <summary>
		/// Appending leaves existing line indices valid, so only the height needs recomputing.
		/// </summary>
		public virtual void PushSlot(DrawSlotArea.slot_direction_e slot_direction_e)
		{
			if (slot_direction_e == DrawSlotArea.slot_direction_e.IN)
				this.inSlotAreas.Add(new DrawSlotAreaGrid(this, DrawSlotArea.slot_direction_e.IN, "value"));
			if (slot_direction_e == DrawSlotArea.slot_direction_e.OUT)
				this.outSlotAreas.Add(new DrawSlotAreaGrid(this, DrawSlotArea.slot_direction_e.OUT, "result"));

			this.AlignHeightBySlots();
		}
		/// <summary>
		/// Inserts, renumbers the areas from idx, and shifts lines at or beyond idx down by one.
		/// Example: with 3 slots, inserting at 1 moves a line on toIDX 1 to 2 and leaves toIDX 0
		/// alone. idx equal to Count appends.
		/// </summary>
		public void InsertSlotBefore(int idx, DrawSlotArea.slot_direction_e slot_direction_e)
		{
			if (slot_direction_e == DrawSlotArea.slot_direction_e.IN)
			{
				this.inSlotAreas.Insert(idx, new DrawSlotAreaGrid(this, DrawSlotArea.slot_direction_e.IN, "value"));
				this.AlignHeightBySlots();

				for (int i = idx; i < this.inSlotAreas.Count; i++)
					this.inSlotAreas[i].idx = i;

				foreach (DrawLine l in this.inSlots)
				{
					if (l.toIDX >= idx)
					{
						l.toIDX++;
						l.toPoint = this.GetInPoint(l.toIDX);
					}
				}
			}
			if (slot_direction_e == DrawSlotArea.slot_direction_e.OUT)
			{
				this.outSlotAreas.Insert(idx, new DrawSlotAreaGrid(this, DrawSlotArea.slot_direction_e.OUT, "result"));
				this.AlignHeightBySlots();

				for (int i = idx; i < this.outSlotAreas.Count; i++)
					this.outSlotAreas[i].idx = i;

				foreach (DrawLine l in this.outSlots)
				{
					if (l.fromIDX >= idx)
					{
						l.fromIDX++;
						l.fromPoint = this.GetOutPoint(l.fromIDX);
					}
				}
			}
		}
		/// <summary>
		/// Lines on the removed slot are dropped from this shape's own list only; later lines move
		/// up one. Iterating a copy allows removal during the loop. Example: removing 1 of 3 drops
		/// toIDX 1 and changes toIDX 2 to 1.
		/// </summary>
		public void RemoveSlotArea(int idx, DrawSlotArea.slot_direction_e slot_direction_e)
		{
			if (slot_direction_e == DrawSlotArea.slot_direction_e.IN)
			{
				this.inSlotAreas.RemoveAt(idx);
				this.AlignHeightBySlots();

				for (int i = idx; i < this.inSlotAreas.Count; i++)
					this.inSlotAreas[i].idx = i;

				foreach (DrawLine l in new List<DrawLine>(this.inSlots))
				{
					if (l.toIDX == idx)
					{
						this.inSlots.Remove(l);
					}
					else if (l.toIDX > idx)
					{
						l.toIDX--;
						l.toPoint = this.GetInPoint(l.toIDX);
					}
				}
			}
			if (slot_direction_e == DrawSlotArea.slot_direction_e.OUT)
			{
				this.outSlotAreas.RemoveAt(idx);
				this.AlignHeightBySlots();

				for (int i = idx; i < this.outSlotAreas.Count; i++)
					this.outSlotAreas[i].idx = i;

				foreach (DrawLine l in new List<DrawLine>(this.outSlots))
				{
					if (l.fromIDX == idx)
					{
						this.outSlots.Remove(l);
					}
					else if (l.fromIDX > idx)
					{
						l.fromIDX--;
						l.fromPoint = this.GetOutPoint(l.fromIDX);
					}
				}
			}
		}


		#region container handling
		/// <summary>
		/// Checks only the direct parent, not the ancestors further up.
		/// </summary>
		protected bool isParentCollapsed()
		{
			if (parentContainer != null)
				if (parentContainer.IsVisibile == System.Windows.Visibility.Collapsed)
					return true;
			return false;
		}
		public struct preserved_size_t
		{
			public double height;
			public double width;
			public double offsetX;
			public double offsetY;
		}
		/// <summary>
		/// Detaching first keeps the shape in at most one child list. The loop enlarges each
		/// ancestor until the inner shape's right and bottom edges are 15 px inside it. A stack of
		/// visited UIDs ends the loop if the container chain loops back on itself.
		/// </summary>
		public void AttachToContainer(ShapeContainer cont)
		{
			DetachFromContainer();

			parentContainer = cont;
			// add shape to child list
			parentContainer.childs.Add(this);

			// augment parent sizes if needed
			Stack<string> cont_listed = new Stack<string>();
			// This local x shadows the inherited coordinate. Below, this.x is the shape's own
			// position and x.x is the container's.
			ShapeContainer x = cont;
			Shape inner = this;

			cont_listed.Push(x.UID);
			while (true)
			{
				// take into account right and bottom margins
				if (inner.x + inner.width >= x.x + x.width - 15)
					x.width += (inner.x + inner.width) - (x.x + x.width) + 15;
				if (inner.y + inner.height >= x.y + x.height - 15)
					x.height += (inner.y + inner.height) - (x.y + x.height) + 15;

				if (x.parentContainer != null)
				{
					inner = x; x = x.parentContainer;

					// make sure that no recursion happenned
					if (cont_listed.Contains(x.UID))
						break;
					cont_listed.Push(x.UID);
				}
				else
					break;
			}

			if (parentContainer != null && parentContainer.IsVisibile != System.Windows.Visibility.Collapsed)
			{
				Rect containerRect = new Rect();

				containerRect.Width = parentContainer.width - 10;
				containerRect.X = parentContainer.x + 10;
				containerRect.Height = parentContainer.height - 10;
				// Keeps 25 px at the top, presumably for the container header, and 10 px at the
				// left edge.
				containerRect.Y = parentContainer.y + 25;

				move(new System.Windows.Point(this.x, this.y), containerRect);
			}

			// Captured only the first time, while width is still zero, so re-attaching keeps the
			// original size and offset.
			if (preserved_size.width == 0)
				preserved_size = new preserved_size_t()
				{
					width = width,
					height = height,
					offsetX = this.x - cont.x,
					offsetY = this.y - cont.y
				};

		}
		/// <summary>
		/// Does nothing without a parent. It does not shrink the container it leaves.
		/// </summary>
		public void DetachFromContainer()
		{
			if (parentContainer != null)
			{
				parentContainer.childs.Remove(this);
				parentContainer = null;
			}
		}

		/// <summary>
		/// Walks up through visible ancestors and asks each to grow to hold this shape plus a 15 px
		/// margin. Every level measures this shape's own edges, not the inner container's. The walk
		/// stops at the first missing or collapsed parent.
		/// </summary>
		public virtual void Expand()
		{

			Shape inner = this;
			do
			{
				if (inner.parentContainer != null && inner.parentContainer.IsVisibile != System.Windows.Visibility.Collapsed)
				{
					Shape outer = inner.parentContainer;

					double newW = outer.width, newH = outer.height;

					if (this.x + this.width > outer.x + outer.width - 15)
						newW = this.x - outer.x + this.width + 15;

					if (this.y + this.height > outer.y + outer.height - 15)
						newH = this.y - outer.y + this.height + 15;

					if (newH != outer.height || newW != outer.width)
						outer.SetSize(newW, newH);

					inner = outer;
				}
				else
					break;
			} while (inner.parentContainer != null);
		}
		public virtual void Collapse()
		{

		}
		#endregion

		#region conditional methods
		/// <summary>
		/// Returns tokens enclosed by a matching pair of marker characters, such as ":x:" or "|y|".
		/// In the two action worksheet types '@' is a marker too. Quoted text is skipped. In
		/// monitoring mode, and for empty or colon-only text, the result is empty.
		/// </summary>
		public List<string> parseExpression(string text)
		{
			if ((ctx as IDrawingCanvas).IsMonitoringMode)
				return new List<string>();

			List<char> excludedChars;
			if ((this.ctx as IDrawingCanvas).GetWorksheet()?.xtype != WorkSheetType.RuleProcessorActions && (this.ctx as IDrawingCanvas).GetWorksheet()?.xtype != WorkSheetType.ConditionProcessorActions)
			{
				excludedChars = new List<char>()
				{
					':', '|',
				};
			}
			else
			{
				excludedChars = new List<char>()
				{
					':', '|', '@'
				};

			}

			List<char> excludedChars1 = excludedChars;
			List<string> retValue = new List<string>();
			if (string.IsNullOrEmpty(text) || text.Trim(new char[] { ':' }) == "")
				return retValue;

			int startidx = -1, endidx = 0;
			int bracketIdx = -1;

			for (int i = 0; i < text.Length; i++)
			{
				char cur = text[i];

				// A single quote not preceded by a backslash opens a string. The regex finds the
				// next such quote, and the loop resumes after it. Example: "'a:b' :x:" jumps from
				// 0 to 4, so ':' inside the quotes is ignored. An empty pair '' matches at index 0
				// and is not skipped.
				if (text[i] == '\'' &&
					(i == 0 || text[i - 1] != '\\'))
				{
					string substr = text.Substring(i + 1);
					Match match = Regex.Match(substr, "(?<=^|[^\\\\])'");
					int strend_idx = match.Success ? match.Index : -1;
					if (strend_idx > 0)
					{
						i = i + 1 + strend_idx;
						continue;
					}
				}

				// A first marker opens a token. The next marker of any kind closes it, but the
				// text is kept only when both markers are the same. Example: "a:b|c" yields
				// nothing, because ':' is closed by '|'.
				if (startidx == -1 && excludedChars1.Any(d => d == text[i]))
				{
					bracketIdx = excludedChars1.IndexOf(text[i]);
					startidx = i;
				}
				else if (startidx >= 0 && excludedChars1.Any(d => d == text[i]))
				{
					string part = "";
					if (bracketIdx != -1 && text[i] == excludedChars1[bracketIdx])
					{
						endidx = i;

						part = text.Substring(startidx, endidx - startidx + 1);
					}

					if (!String.IsNullOrEmpty(part))
						retValue.Add(part);

					startidx = -1;
					bracketIdx = -1;
				}
			}
			return retValue;
		}


		#endregion

		#region File export
		/// <summary>
		/// Ampersands, quotes and angle brackets in the title and Expression are replaced with
		/// entities so the values fit inside the attributes.
		/// </summary>
		public override string getExportData()
		{
			// Writes one COL element per shape, ending with a newline.
			return "<COL TAG=\"" + EscapeAttr(this.title) + "\" EXPRESSION=\"" + EscapeAttr(this.Expression) + "\"/>\n";
		}

		/// <summary>
		/// The ampersand is replaced first so the entities added by the later replacements are not
		/// escaped again. Null passes through and becomes empty text in the concatenation.
		/// </summary>
		private static string EscapeAttr(string s)
		{
			if (s == null) return s;
			return s.Replace("&", "&amp;").Replace("\"", "&quot;").Replace(">", "&gt;").Replace("<", "&lt;");
		}

		#endregion

		/// <summary>
		/// Encodes the rendered bitmap to PNG in memory and reloads it as a BitmapImage. The seek
		/// is needed because Save leaves the position at the end. OnLoad decodes everything before
		/// the stream is disposed.
		/// </summary>
		public static System.Windows.Media.Imaging.BitmapImage CreateBitmapImageFromRenderTarget(System.Windows.Media.Imaging.RenderTargetBitmap rtb)
		{
			System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();

			// Encoding the RenderBitmapTarget as an image.
			System.Windows.Media.Imaging.PngBitmapEncoder encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
			encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(rtb));
			using (MemoryStream stream = new MemoryStream())
			{
				encoder.Save(stream);

				// Read the created image in a bitmap image.
				stream.Seek(0, SeekOrigin.Begin);
				bitmapImage.BeginInit();
				bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
				bitmapImage.StreamSource = stream;
				bitmapImage.EndInit();
			}

			// Return the BitmapImage
			return bitmapImage;
		}

		/// <summary>
		/// Joins the cache entries in dictionary order, one per line with no trailing newline. An
		/// empty cache gives an empty string.
		/// </summary>
		public virtual string getValidationErrors()
		{
			StringBuilder strBuilder = new StringBuilder();

			foreach (var p in ValidationCache)
			{
				if (strBuilder.Length != 0)
					strBuilder.AppendLine();
				strBuilder.AppendFormat("{0}: {1}", p.Key + 1, p.Value);
			}

			return strBuilder.ToString();
		}

		#region work state information handling
		/// <summary>
		/// Raised by setShapeProperty: on an actual change for DATASTORE and WSDATASTORE, and on
		/// every write for PROFILE.
		/// </summary>
		protected event PropertyChangedEventHandler WSPropertyChanged;

		/// <summary>
		/// THIS reads a public property of the runtime type by name, or null if there is none.
		/// DATASTORE and WSDATASTORE give an empty string for missing names. PROFILE asks the
		/// profile model using this UID. Any other storage value returns null.
		/// </summary>
		public object getShapeProperty(WorkflowPropsEnum.StorageTypes storage, string name)
		{
			object retValue = null;
			switch (storage)
			{
				case StorageTypes.THIS:
					PropertyInfo pif = GetType().GetProperty(name);
					if (pif != null)
					{
						retValue = pif.GetValue(this, null);
					}
					else retValue = null;
					break;
				case StorageTypes.DATASTORE:
					if (dataStore.ContainsKey(name)) retValue = dataStore[name];
					else retValue = "";
					break;
				case StorageTypes.WSDATASTORE:
					Dictionary<string, string> wsprops = new Dictionary<string, string>();
					if (dataStore.ContainsKey("wsProperties"))
					{
						if (!string.IsNullOrEmpty(dataStore["wsProperties"]))
						{
							wsprops = GetWsProperties();
						}
					}
					if (wsprops.ContainsKey(name)) retValue = wsprops[name];
					else retValue = "";
					break;
				case StorageTypes.PROFILE:
					retValue = ProfileDataModel.Instance.GetItemProperty(this.UID, name);
					break;
			}



			return retValue;
		}
		/// <summary>
		/// Returns false only when a THIS property is not found or the storage value is not
		/// handled. For a bool property, a non-bool value becomes true only when it equals "1" or
		/// "True"; a null value throws at Equals. Non-string values stored in the maps become null
		/// through the as cast.
		/// </summary>
		public bool setShapeProperty(WorkflowPropsEnum.StorageTypes storage, string name, object value)
		{
			bool retValue = false;
			switch (storage)
			{
				case StorageTypes.THIS:
					PropertyInfo pif = GetType().GetProperty(name);
					if (pif != null)
					{
						if (pif.PropertyType.FullName == "System.Boolean" && !(value is bool))
							value = value.Equals("1") || value.Equals(Boolean.TrueString);
						pif.SetValue(this, value, null);
						retValue = true;
					}
					break;
				case StorageTypes.DATASTORE:
					bool was_change = false;
					if (!dataStore.ContainsKey(name) || !object.Equals(dataStore[name], value))
					{
						was_change = true;
					}
					retValue = true;
					this.dataStore[name] = value as string;
					if (was_change)
					{
						if (WSPropertyChanged != null)
						{
							WSPropertyChanged(this, new PropertyChangedEventArgs(name));
						}
					}
					break;
				case StorageTypes.WSDATASTORE:
					// deserialize, modify, serialize
					Dictionary<string, string> wsprops = new Dictionary<string, string>();
					if (dataStore.ContainsKey("wsProperties"))
					{
						if (!string.IsNullOrEmpty(dataStore["wsProperties"]))
						{
							wsprops = GetWsProperties();
						}
					}
					was_change = false;
					if (!wsprops.ContainsKey(name) || !wsprops[name].Equals(value))
					{
						was_change = true;
					}
					retValue = true;
					wsprops[name] = value as string;
					this.dataStore["wsProperties"] = WorksheetSerializer.SerializeObject(wsprops);
					if (was_change)
					{
						if (WSPropertyChanged != null)
						{
							WSPropertyChanged(this, new PropertyChangedEventArgs(name));
						}
					}
					break;
				case StorageTypes.PROFILE:
					retValue = true;
					ProfileDataModel.Instance.SetItemProperty(this.UID, name, value as string);
					if (WSPropertyChanged != null)
					{
						WSPropertyChanged(this, new PropertyChangedEventArgs(name));
					}

					break;
			}
			return retValue;
		}
		/// <summary>
		/// Returns null when dataStore or its "wsProperties" entry is missing. getShapeProperty and
		/// setShapeProperty call it only after checking for a non-empty entry.
		/// </summary>
		public virtual Dictionary<string, string> GetWsProperties()
		{
			if (this.dataStore == null || !this.dataStore.ContainsKey("wsProperties")) return null;
			else return WorksheetSerializer.DeserializeObject<Dictionary<string, string>>(this.dataStore["wsProperties"], true);
		}

		#endregion
		#region static serialization helpers
		/// <summary>
		/// Deserializes the string into draw-area info and converts it to a worksheet object. In
		/// each shape's info it replaces generic OrderedDictionary values with non-generic copies
		/// in the same key order. Returns null when deserialization yields null.
		/// </summary>
		public static WorksheetObject convertHexInfo2WorksheetObject(string s)
		{
			SerializationDrawAreaInfo sinfo = Utils.Deserialize<SerializationDrawAreaInfo>(s);

			if (sinfo != null)
			{
				var worksheetObj = WorksheetSerializer.ConvertCanvasObject(sinfo);

				foreach (CustomSerializationInfo info in worksheetObj.shapes)
				{
					// Keys are copied first because info[key] is assigned inside the loop, which
					// would otherwise change the collection during enumeration.
					var keys = info.Keys.ToArray();
					foreach (string key in keys)
						if (info[key] != null)
						{
							Type type = info[key].GetType();
							if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(OrderedDictionary<,>))
							{
								OrderedDictionary odct = new OrderedDictionary();
								// A value that does not implement IOrderedDictionary is left as it
								// was.
								IOrderedDictionary odct2 = info[key] as IOrderedDictionary;
								if (odct2 != null)
								{
									foreach (object o2 in odct2.Keys)
										odct.Add(o2, odct2[o2]);

									info[key] = odct;
								}
							}
						}

				}
				return worksheetObj;

			}
			else return null;
		}


		#endregion

		/// <summary>
		/// The base class has no mapping controls and returns null, not an empty list.
		/// </summary>
		public virtual List<System.Windows.FrameworkElement> GetMappingControls()
		{
			return null;
		}


	}
}
