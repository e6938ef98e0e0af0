/*
 * Represents a database lookup step as a canvas shape with one input slot and four output slots,
 * and keeps its procedure name in dataStore under "PROCEDURENAME". The deserializing constructor
 * reads that key back, while the coordinate constructor writes the default. UpdateSize enlarges
 * the base layout, and draw adds a header icon and a settings icon that opens the exchange
 * properties. When the shape gains focus, FocusSet builds a property panel whose edits write
 * straight back to the shape and refresh the canvas.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CanvasLib;
using SolmeNex.Core;
using SolmeNex.Serialization;


namespace CanvasLib
{
    public class ShapeDBLookup : ShapeMultiExpression
    {

		/// <summary>
		/// The setter mirrors every change into dataStore, which is the copy the deserializing
		/// constructor restores from.
		/// </summary>
		public string Procedure { get { return _procedure; } set { _procedure=value; dataStore["PROCEDURENAME"] = _procedure; } }
		protected string _procedure = "MSG_TYPE/SUB_MSG_TYPE";
	
		/// <summary>
		/// The base constructor loads dataStore, so the saved procedure name is available here to
		/// overwrite the default field value.
		/// </summary>
		public ShapeDBLookup(Canvas ctx, CustomSerializationInfo info)
        : base(ctx, info)
        {
            UpdateSize();
            dataStore["exchangeType"] = type.ToString();
            // If the saved data lacks the key, the default procedure name stays in the field but
            // is not written to dataStore.
            if (dataStore.ContainsKey("PROCEDURENAME")) {
				_procedure = dataStore["PROCEDURENAME"];
			}
		}

        public ShapeDBLookup(Canvas ctx, double x, double y)
        : base(ctx, x, y, EShapeTypes.SubType.xXSLTDBLookup, new List<string>() { "IN_0" }, new List<string>() { "lookupstatus", "statuscode", "statusmessage", "row" })
        {
            // The exchangeType entry on the following lines is derived from this type value.
            type = EShapeTypes.SubType.xXSLTDBLookup;
            UpdateSize();
            dataStore["exchangeType"] = type.ToString();
			dataStore["PROCEDURENAME"] = _procedure;

		}

        /// <summary>
        /// The base size grows by 15 in height and 30 in width, and the slot label takes what is
        /// left after 150. For example, a base width of 170 becomes 200, giving a label width of
        /// 50.
        /// </summary>
        public override void UpdateSize()
        {
            base.UpdateSize();
            height += 15;
            width += 30;
            _SlotNameLabelWidth = width - 150;
        }

        public override void draw()
        {
            CreateHeaderIcon();
            base.draw();
         
            //settings icon
            icon_settings = new Image();
            string pathString = EShapeTypes.GetTypeInfo(this.type).Icon_pathString;
            // A vector header icon is used only when the type info supplies a path and old icons
            // are not configured; otherwise the existing header_icon is shown.
            if (!string.IsNullOrEmpty(pathString) && !IWSConfig.useOldIcon)
            {
                Geometry geom = Geometry.Parse(pathString);
                header_vector_icon = new System.Windows.Shapes.Path
                {
                    Data = geom,
                    Fill = Brushes.Black,
                    Stroke = Brushes.Black,
                    StrokeThickness = 1,
                    Stretch = Stretch.Uniform
                };
                // Hit testing is turned off, so clicks on the vector path reach the elements
                // beneath it.
                header_vector_icon.IsHitTestVisible = false;
                Canvas.SetTop(header_vector_icon, y + 3);
                Canvas.SetLeft(header_vector_icon, x + 3);
                this.header_icon.Cursor = Cursors.Hand;
                DrawHelper.AddToCanvas(ctx, header_vector_icon);
            }
            else
            {
                header_icon.Visibility = Visibility.Visible;
            }

            string s2 = @"iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAACKElEQVR4nI2ST0jUQRTHv29mVDQ7RBBEFwmEKGkL2qBc02gFIypBqEslRZ066MWg6NolOwRhdO1kdO1UiSc7qGUYmoJ/2qDaDkFpm+5v3sx7HXYFhRV9t3nD9zPvfb9D2GZ1ZLO7ARjr3CX2/umb4WEFALsdcbatNWWdmyGiFlW9BUXY39CQWszlxmgrcevJExeMsVeMoa71fVV9zsw33VaAGIJEhPMAcqraCABElAfQrarJlgD2STMUTlU/qgoAAoimiXAMwOAGQEd7lqx114moJimuPmOfYOVvYYHZf1aRcwrcAVALoIWICIQmBwDtp9sOVlVXD4jIE1XtV9U6Y2y+rn5nj4j2FvJ/igAJgAdamgFkzFVjzBC1ZZrJWnvGWPu6fLfBK18sXi4sL80lxVW/Wvg3aZ29JyJpV1XVM/v120+nIn1RNS0xEogUwGRZnFJVAnCtdkf9OxV5GGvCHhFZmv+R17UXKHM8PQEgVT4/BqGvNIj2Q9Fb7s+OjI0fqmSyYe+7mP1vZg/2yeDI6LiMjI4JJ8kgswezX/FJ0pk+3FTxzzhm/wLArtLG2nnkQONEKT5/EUQAUEfAyw/TM0crAgLzEIBfgJ5VxV2oZgAgkrQQgQB6C+B9JTEAOBG5rxIzItpRTuHU+hSMoQEi82ozgJmaX9QYYyGwn4oh3AjslwP7JIbQHdh/ijHmpxa+6GaADcY07ttLEsNtALXGukdz3/ObCtfqPwWRHBFtFV7KAAAAAElFTkSuQmCC";
            // The embedded image data is decoded to bytes for the settings icon bitmap.
            byte[] bImages = Convert.FromBase64String(s2);

			using (MemoryStream ms = new MemoryStream(bImages, 0, bImages.Length))
			{
						BitmapImage bitmap = new BitmapImage();
						bitmap.BeginInit();
						bitmap.StreamSource = ms;
						// OnLoad reads the whole stream during EndInit, so the bitmap still works
						// after the using block disposes the stream.
						bitmap.CacheOption = BitmapCacheOption.OnLoad;
						bitmap.EndInit();
						icon_settings.Source = bitmap;
			}

						icon_settings.Cursor = Cursors.Hand;
						ToolTipService.SetToolTip(icon_settings, "Settings");
						icon_settings.PreviewMouseLeftButtonDown += (sender, e) =>
						{
							(ctx as IDrawingCanvas).ShowExchangeProperties(this);
						};
						// Places the icon in the lower-left corner, 22 above the bottom edge and 6
						// in from the left.
						Canvas.SetTop(icon_settings, y + height - 20-2);
						Canvas.SetLeft(icon_settings, x + 6);
						DrawHelper.AddToCanvas(ctx, icon_settings);

        }


		protected override void FocusSet(bool value)
		{
			// Losing focus leaves the current panel content unchanged.
			if (!value) return;
			StackPanel sp = new StackPanel();
			sp.Children.Add(PropsHelper.GetHeader("DB Lookup"));
			var plist = new List<List<FrameworkElement>>();
			List<FrameworkElement> l;
			// The name can be edited only while the shape has no outgoing connections; otherwise a
			// read-only line with a note is shown.
			if (!HasOutgoingRelations())
			{
				l = PropsHelper.GetEditablePropLine("Name", title);
				(l[1] as TextBox).TextChanged += (sender, e) =>
				{
					title = (sender as TextBox).Text;
					(ctx as IDrawingCanvas).Refresh();
				};
			}
			else
				l = PropsHelper.GetReadOnlyPropLine("Name", title, "Object has outgoing connections!");
			plist.Add(l);
			l = PropsHelper.GetEditablePropLine("Description", Description);
			(l[1] as TextBox).TextChanged += (sender, e) =>
			{
				Description = (sender as TextBox).Text;
				(ctx as IDrawingCanvas).Refresh();
			};
			plist.Add(l);


			l = PropsHelper.GetEditablePropLine("Procedure", Procedure);
			(l[1] as TextBox).TextChanged += (sender, e) =>
			{
				// Each keystroke goes through the Procedure setter, so dataStore is updated at
				// once.
				Procedure = (sender as TextBox).Text;
				(ctx as IDrawingCanvas).Refresh();
			};
			plist.Add(l);

			// The finished grid replaces whatever the properties window was showing before.
			sp.Children.Add(PropsHelper.GetPropGrid(plist));

			(ctx as IDrawingCanvas).props_win_content.Content = sp;
		}

	}
}
