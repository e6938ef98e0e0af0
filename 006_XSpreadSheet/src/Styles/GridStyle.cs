/*
 * Holds the shared pens and brushes used to draw the grid: grid lines, headers, selection, check
 * boxes, multi-selection, toolbar and tree lines. The field initializers set the default colours
 * first. The static constructor runs once, before the class is first used. It replaces the
 * grid-line pen, the header border pen and both header backgrounds when the application's
 * resources hold a SolidColorBrush named GridLine, GridHeadingBorder or GridHeadingBackground. It
 * then freezes the objects so they become read-only.
 */
using System.Windows;
using System.Windows.Media;

namespace XSpreadSheet.Styles
{
	static class GridStyle
	{
		//brushes
		public static Brush _brush_grid_bg = Brushes.White;

		//pens
		public static Pen _pen_grid_line = new Pen(new SolidColorBrush(Color.FromRgb(0xda, 0xdc, 0xdd)), 1);
		/// <summary>
		/// A thickness of 0 gives a pen that draws no visible stroke.
		/// </summary>
		public static Pen _pen_transaprent = new Pen(new SolidColorBrush(Colors.Black), 0);
		public static Pen _pen_cell_selected = new Pen(new SolidColorBrush(Colors.Black), 1);
		public static Pen _pen_cell_check_box_border = new Pen(new SolidColorBrush(Color.FromRgb(0x9f, 0xa8, 0xb7)), 1);
		public static Pen _pen_cell_check_box_flag = new Pen(new SolidColorBrush(Color.FromRgb(0x4e, 0x59, 0x77)), 1.5);
		/// <summary>
		/// WPF dash lengths are multiples of the pen thickness, so the 5,5 pattern at 0.5 thickness
		/// draws 2.5-unit dashes with 2.5-unit gaps.
		/// </summary>
		public static Pen _pen_multiselected = new Pen(Brushes.Black, 0.5)
		{
			DashStyle = new DashStyle(new double[] { 5, 5 }, 0),
			DashCap = PenLineCap.Round
		};
		public static Pen _pen_headers_stroke = new Pen(new SolidColorBrush(Color.FromRgb(160,176,199)), 1);
		public static SolidColorBrush _brush_columnheader_bg = new SolidColorBrush(Color.FromRgb(0xda, 0xe7, 0xf5));
		public static SolidColorBrush _brush_rowheader_bg = new SolidColorBrush(Color.FromRgb(0xda, 0xe7, 0xf5));
		/// <summary>
		/// Alpha 8 of 255 makes this an almost transparent black tint.
		/// </summary>
		public static SolidColorBrush _brush_multiselected_bg = new SolidColorBrush(Color.FromArgb(0x08, 0x00, 0x00, 0x00));
		public static SolidColorBrush _brush_columnheader_selected_bg = new SolidColorBrush(Color.FromRgb(255, 211, 89));
		public static SolidColorBrush _brush_rowheader_selected_bg = new SolidColorBrush(Color.FromRgb(255, 211, 89));
		/// <summary>
		/// The gradient runs from Silver to WhiteSmoke along a 45-degree angle.
		/// </summary>
		public static LinearGradientBrush _brush_cell_checkbox_fill = new LinearGradientBrush(Colors.Silver, Colors.WhiteSmoke, 45);
		public static SolidColorBrush _brush_toolbar_bg = Brushes.White;
		public static Pen _pen_tree = new Pen(new SolidColorBrush(Color.FromRgb(160, 176, 199)), 1);
		public static Pen _pen_tree_dotted = new Pen(new SolidColorBrush(Color.FromRgb(160, 176, 199)), 1) {
			DashStyle = DashStyles.Dash
		};
		/// <summary>
		/// Field initializers have already run when this body starts, so each assignment below
		/// replaces a default value.
		/// </summary>
		static GridStyle()
		{
			//override grid style if it's set in App
			SolidColorBrush _BorderBrush = Application.Current.TryFindResource("GridLine") as SolidColorBrush;
			// A missing resource, or one that is not a SolidColorBrush, yields null from the
			// as-cast, so the default pen stays.
			if(_BorderBrush != null)
			{
				_pen_grid_line = new Pen(_BorderBrush,1);
			}


			SolidColorBrush _BorderBrushHeading = Application.Current.TryFindResource("GridHeadingBorder") as SolidColorBrush;
			if(_BorderBrushHeading != null)
			{
				_pen_headers_stroke = new Pen(_BorderBrushHeading,1);
			}


			SolidColorBrush _BackgroundBrushHeadings = Application.Current.TryFindResource("GridHeadingBackground") as SolidColorBrush;
			if(_BackgroundBrushHeadings != null)
			{
				// After an override both header backgrounds are the same brush instance.
				_brush_columnheader_bg  = _BackgroundBrushHeadings;
				_brush_rowheader_bg = _BackgroundBrushHeadings;
			}



			// Freezing makes each object unmodifiable, so any override or change to these fields
			// must come before this point, or it throws. Frozen objects can also be used from
			// threads other than the one that created them.
			_brush_grid_bg.Freeze();
			_pen_grid_line.Freeze();
			_pen_transaprent.Freeze();
			_pen_cell_selected.Freeze();
			_pen_headers_stroke.Freeze();
			_pen_cell_check_box_flag.Freeze();
			_pen_cell_check_box_border.Freeze();
			_pen_multiselected.Freeze();
			_brush_columnheader_bg.Freeze();
			_brush_rowheader_bg.Freeze();
			_brush_columnheader_selected_bg.Freeze();
			_brush_rowheader_selected_bg.Freeze();
			_brush_multiselected_bg.Freeze();
			_brush_toolbar_bg.Freeze();
			_pen_tree.Freeze();
			_pen_tree_dotted.Freeze();
		}
	}
}
