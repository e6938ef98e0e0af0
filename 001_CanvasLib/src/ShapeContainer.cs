/*
 * A canvas shape that holds child shapes and switches between an expanded frame and a small
 * collapsed header. Setting IsVisibile drives Collapse and Expand: collapsing stores each child's
 * size and offset in its preserved_size, shrinks it to zero at the container's origin, and
 * expanding puts it back. Moving the container records child offsets before the base move and then
 * re-places each child at the same offset. Hit tests and connection points return the parent
 * container's answer when isParentCollapsed reports true. draw rebuilds the header icon, frame,
 * toggle arrow, resizer, slots and boundary arrows each time, and FocusSet fills the properties
 * panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Input;
using CanvasLib.Objects;
using SolmeNex.Core;

namespace CanvasLib
{
    public class ShapeContainer : Shape
    {
        /// <summary>
        /// Child shapes that move, collapse and expand with the container; SetSize also keeps the
        /// frame large enough to enclose them.
        /// </summary>
        public List<Shape> childs = new List<Shape>();
        /// <summary>
        /// When true, IsVisibile can only end up Visible and draw leaves out the collapse arrow, so
        /// the container cannot be folded from the UI.
        /// </summary>
        protected bool _isFixedLayout = false;
        /// <summary>
        /// Backing field for IsVisibile; its default is Visible, so assigning Visible to a fresh
        /// object is a no-op that runs no Expand.
        /// </summary>
        protected Visibility _visibility;
        //When container in collapsed mode
        protected double collapsed_height;
        protected double collapsed_width;
        //When container in expanded mode
        protected double expanded_height;
        /// <summary>
        /// The expanded size is refreshed from width and height by Collapse and by SetSize, and is
        /// restored by Expand.
        /// </summary>
        protected double expanded_width;

        public Visibility IsVisibile
        {
            get { return _visibility; }
            set
            {
                // The early return matters: a second Collapse would copy the already collapsed
                // width and height into expanded_width and expanded_height and lose the real size.
                if (_visibility == value) return;
                // With a fixed layout any request ends as Visible, and only a state that is not
                // Visible yet is expanded.
                if (_isFixedLayout)
                {
                    if (_visibility == Visibility.Visible) return;
                    _visibility = Visibility.Visible;
                    Expand();
                    return;
                }

                _visibility = value;
                // Hidden is stored but calls neither Collapse nor Expand.
                if (value == Visibility.Collapsed) Collapse();
                else if (value == Visibility.Visible) Expand();
            }
        }

        public string Title
        {
            get { return title; }
            set
            {
                // Names go through the canvas's GetUniqueTitle with this shape passed along; an
                // empty name falls back to the type's registered Title.
                if (value != "")
                    title = (ctx as IDrawingCanvas).GetUniqueTitle(value, this);
                else
                    title = (ctx as IDrawingCanvas).GetUniqueTitle(EShapeTypes.GetTypeInfo(type).Title, this);
            }
        }

        public bool IsMarked { get; set; }

        /// <summary>
        /// InternalType is replaced with the runtime type's full name so subclasses are recorded as
        /// themselves; visibility is saved as a bool that is true only for Visible.
        /// </summary>
        public override void GetObjectData(SolmeNex.Serialization.CustomSerializationInfo info)
        {
            base.GetObjectData(info);
            info.Remove("InternalType");
            info.Add("InternalType", GetType().FullName);

            if (_visibility == Visibility.Visible) info.Add("_visibility", true);
            else info.Add("_visibility", false);
            info.Add("_isFixedLayout", _isFixedLayout);
        }

        /// <summary>
        /// Order matters: SetInitialSize supplies the collapsed size before Collapse can run, and
        /// the fixed flag is read before visibility so a fixed container always comes back Visible.
        /// </summary>
        public ShapeContainer(Canvas ctx, SolmeNex.Serialization.CustomSerializationInfo info)
            : base(ctx, info)
        {
            SetInitialSize();
            // Reassigning the stored title runs it through the uniqueness check again.
            Title = title;
            if (info.GetBool("_isFixedLayout")) _isFixedLayout = true;
            // A saved collapsed container runs Collapse here, because the field starts as Visible.
            if (info.GetBool("_visibility")) IsVisibile = Visibility.Visible;
            else IsVisibile = Visibility.Collapsed;

            EnableConditionSlot();
        }

        /// <summary>
        /// New containers start at 390 by 180, and the expanded size is taken from these values in
        /// SetInitialSize.
        /// </summary>
        public ShapeContainer(Canvas ctx, double x, double y, EShapeTypes.SubType type, string shape_title = "")
            : base(ctx, x, y, "")
        {
            this.type = type;
            height = 180;
            width = 390;
            SetInitialSize();
            Title = shape_title;
            IsVisibile = Visibility.Visible;

            // Any in or out slot areas are cleared before the condition slot is enabled.
            inSlotAreas.Clear();
            outSlotAreas.Clear();
            EnableConditionSlot();
            CreateHeaderIcon();
        }

        /// <summary>
        /// Must run after height and width are set, because the expanded size is copied from them;
        /// the collapsed size is fixed at 180 by 23 (-3 + 26).
        /// </summary>
        protected virtual void SetInitialSize()
        {
            _head_height = -3;
            collapsed_width = 180;
            collapsed_height = _head_height + 26;
            expanded_height = height;
            expanded_width = width;
        }

        /// <summary>
        /// Runs on every draw. A vector path from the type's path string is used unless it is empty
        /// or IWSConfig.useOldIcon is set; otherwise a bitmap is decoded from the base64 string.
        /// header_icon is always created and is only hidden in the vector case.
        /// </summary>
        override protected void CreateHeaderIcon()
        {
            header_icon = new Image();
            byte[] imgBytes;
            string pathString = EShapeTypes.GetTypeInfo(type).Icon_pathString;

            if (!string.IsNullOrEmpty(pathString) && !IWSConfig.useOldIcon)
            {
                header_vector_icon = new System.Windows.Shapes.Path
                {
                    Data = Geometry.Parse(pathString),
                    Fill = Brushes.Black,
                    Stroke = Brushes.Black,
                    StrokeThickness = 0.3,
                    Stretch = Stretch.Uniform,
                    Width = 17,
                    Height = 15
                };
                header_vector_icon.IsHitTestVisible = false;
                header_icon.Visibility = Visibility.Collapsed;
            }
            else
            {
                header_icon.Visibility = Visibility.Visible;
                string base64String = EShapeTypes.GetTypeInfo(type).Icon_base64String;
                if (!string.IsNullOrEmpty(base64String))
                {
                    // Convert.FromBase64String throws FormatException if the string is not valid
                    // base64.
                    imgBytes = Convert.FromBase64String(base64String);

                    using (MemoryStream stream = new MemoryStream(imgBytes, 0, imgBytes.Length))
                    {
                        BitmapImage image = new BitmapImage();
                        image.BeginInit();
                        image.StreamSource = stream;
                        // OnLoad reads the whole image during EndInit, so the stream can be
                        // disposed when the using block ends.
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.EndInit();
                        header_icon.Source = image;
                    }
                }
            }
        }

        /// <summary>
        /// Refuses to resize unless Visible. The requested size grows so that every child's right
        /// and bottom edge stays at least 15 inside; e.g. x=100, a child at x=300 with width 100
        /// and w=200: 400 &gt; 285, so newW = 300-100+100+15 = 315. The result is then held to at
        /// least 120 by 45.
        /// </summary>
        override public bool SetSize(double w, double h)
        {
            if (IsVisibile != Visibility.Visible) return false;

            double newW = w;
            double newH = h;
            foreach (Shape shape in childs)
            {
                if (shape.x + shape.width > x + newW - 15)
                    newW = shape.x - x + shape.width + 15;

                if (shape.y + shape.height > y + newH - 15)
                    newH = shape.y - y + shape.height + 15;
            }

            newW = Math.Max(newW, 120);
            newH = Math.Max(newH, 45);
            expanded_height = newH;
            expanded_width = newW;
            height = newH;
            width = newW;

            return true;
        }

        override public void AlignHeightBySlots()
        {
        }

        /// <summary>
        /// The resizer is the 20 by 20 square at the bottom-right corner; the out value is
        /// BOTTOMRIGHT even when false is returned.
        /// </summary>
        override public bool containsResizer(double mx, double my, out ResizerLocations resizerLocation)
        {
            resizerLocation = ResizerLocations.BOTTOMRIGHT;
            if (IsVisibile != Visibility.Visible) return false;
            if (mx > x + width - 20 && mx < x + width)
                if (my > y + height - 20 && my < y + height) return true;
            return false;
        }

        /// <summary>
        /// The head is a band 23 high that leaves 15 out at each side.
        /// </summary>
        override public bool ContainHead(double mx, double my)
        {
            if (isParentCollapsed()) return false;
            if (mx > x + 15 && mx < x + width - 15)
                if (my > y && my < y + 23) return true;
            return false;
        }

        /// <summary>
        /// A strip 10 wide, from width-30 to width-20, over the full height.
        /// </summary>
        override public bool ContainDeliter(double mx, double my)
        {
            if (isParentCollapsed()) return false;
            if (mx > x + width - 30 && mx < x + width - 20)
                if (my > y && my < y + height) return true;
            return false;
        }

        /// <summary>
        /// Collapsed: the right quarter of the width over the slot band below _head_height.
        /// Expanded: a strip 25 wide at the right edge, 50 high around height/2+37; e.g. with
        /// height 180 that is y+102 to y+152.
        /// </summary>
        override public bool containsOutSlotArea(double mx, double my)
        {
            if (isParentCollapsed()) return false;
            if (IsVisibile == Visibility.Collapsed)
            {
                if (mx > x + width - width * 0.25 && mx < x + width)
                    if (my > y + _head_height && my < y + _head_height + _slot_height) return true;
            }
            else
            {
                if (mx > x + width - 25 && mx < x + width)
                    if (my > y + height / 2 + 37 - 25 && my < y + height / 2 + 37 + 25) return true;
            }

            return false;
        }

        /// <summary>
        /// The point must be in the out slot area; the first out slot area whose ContainFull
        /// accepts my gives the index, and -1 means none.
        /// </summary>
        override public int GetOutSlotIdx(double mx, double my)
        {
            if (isParentCollapsed()) return -1;
            if (containsOutSlotArea(mx, my))
            {
                for (int i = 0; i < outSlotAreas.Count; ++i)
                {
                    if (outSlotAreas[i].ContainFull(my))
                        return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// The container never offers an in-slot hit, so GetInSlotIdx also always returns -1.
        /// </summary>
        override public bool containsInSlotArea(double mx, double my)
        {
            return false;
        }

        override public int GetInSlotIdx(double mx, double my)
        {
            if (isParentCollapsed()) return -1;
            return -1;
        }

        /// <summary>
        /// An index past the in slot areas falls back to the parameterless GetInPoint.
        /// </summary>
        override public Point GetInPoint(int toIdx)
        {
            if (isParentCollapsed())return parentContainer.GetInPoint(toIdx);
            if (toIdx < inSlotAreas.Count) 
                return new Point(x - 7, inSlotAreas[toIdx].GetY()); ; 
            return GetInPoint();
        }

        /// <summary>
        /// Out points sit 5 to the right of the frame at the slot area's Y; past the list the
        /// parameterless GetOutPoint is used.
        /// </summary>
        override public Point GetOutPoint(int fromIdx)
        {
            if (isParentCollapsed()) return parentContainer.GetOutPoint(fromIdx);
            if (fromIdx < outSlotAreas.Count) 
                return new Point(x + width + 5, outSlotAreas[fromIdx].GetY()); 
            return GetOutPoint();
        }

        /// <summary>
        /// Offsets must be taken before base.move changes x and y. Child containers carry their own
        /// children along through their own move. A shape listed twice in childs makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        public override void move(Point p, Rect rect)
        {
            Dictionary<Shape, preserved_size_t> old_pos = new Dictionary<Shape, preserved_size_t>();
            foreach (var child in childs)
            {
                old_pos.Add(child, new preserved_size_t
                {
                    offsetX = child.x - x,
                    offsetY = child.y - y
                });
            }

            base.move(p, rect);

            //Надо восстановить дочерние на новом месте
            foreach (var child in childs)
            {
                if (old_pos.ContainsKey(child))
                {
                    var os = old_pos[child];
                    child.move(new Point(x + os.offsetX, y + os.offsetY), rect);
                }
            }
        }

        /// <summary>
        /// Nested containers are collapsed first so their children are stored before this container
        /// records its children's sizes. Each child then keeps its size and offset in
        /// preserved_size, is set to 0 by 0 and is stacked at the container's origin.
        /// </summary>
        override public void Collapse()
        {
            foreach (Shape child in childs)
            {
                if (child is ShapeContainer)
                {
                    if (!((child as ShapeContainer).IsVisibile == Visibility.Collapsed))
                    {
                        (child as ShapeContainer).IsVisibile = Visibility.Collapsed;
                    }
                }
            }
            expanded_width = width;
            expanded_height = height;
            width = collapsed_width;
            height = collapsed_height;

            foreach (Shape child in childs)
            {
                child.preserved_size = new preserved_size_t
                {
                    width = child.width,
                    height = child.height,
                    offsetX = child.x - x,
                    offsetY = child.y - y,
                };
                child.width = 0;
                child.height = 0;
                child.move(new Point(x, y));
            }

            // Out slot 0 is sized to the collapsed header's slot height before AlignSlots
            // positions it.
            if(outSlotAreas.Count > 0)
                outSlotAreas[0].owner_slot_height = _slot_height;
            AlignSlots();
            base.Collapse();
        }

        /// <summary>
        /// Restores the size saved by the last Collapse or SetSize and puts each child back at its
        /// stored offset; nested containers get back their collapsed size and stay collapsed.
        /// </summary>
        override public void Expand()
        {
            width = expanded_width;
            height = expanded_height;

            foreach (Shape child in childs)
            {
                if (child != null)
                {
                    preserved_size_t psize = child.preserved_size;
                    child.width = psize.width;
                    child.height = psize.height;
                    child.move(new Point(x + psize.offsetX, y + psize.offsetY));
                }
            }

            // When expanded, out slot 0 is given the height plus 37.
            if (outSlotAreas.Count > 0)
                outSlotAreas[0].owner_slot_height = height + 37;
            AlignSlots();
            base.Expand();
        }

        /// <summary>
        /// New canvas elements are built on each call. The header arrow's click target toggles
        /// IsVisibile, which runs Expand or Collapse; the resizer is a transparent square that only
        /// sets the cursor, and the hit test itself is in containsResizer.
        /// </summary>
        override public void draw()
        {
            CreateHeaderIcon();

            drawValidationIcon();
            if (IsVisibile == Visibility.Collapsed)
            {
                DrawHelper.DrawContainerShapeWindow(this, title);

                double arrowX = x + width - 30;
                double arrowY = y + 8;
                System.Windows.Shapes.Path container_open_arrow = DrawHelper.GetContainerArrow(arrowX, arrowY, Colors.Black, 9);
                DrawHelper.AddToCanvas(ctx, container_open_arrow);

                // The 10 by 10 click target lies just left of the arrow, from arrowX-10 to arrowX.
                System.Windows.Shapes.Rectangle arrow_select_area = DrawHelper.GetRectangle(10, 10, new SolidColorBrush(Colors.Transparent), new SolidColorBrush(Color.FromArgb(1, 255, 255, 255)), 0.5f);
                arrow_select_area.Cursor = System.Windows.Input.Cursors.Hand;
                Canvas.SetTop(arrow_select_area, (arrowY - 1));
                Canvas.SetLeft(arrow_select_area, arrowX - 10);
                DrawHelper.AddToCanvas(ctx, arrow_select_area);
                arrow_select_area.MouseLeftButtonDown += new MouseButtonEventHandler((object sender, MouseButtonEventArgs e) =>
                {
                    IsVisibile = Visibility.Visible;
                });
            }
            else if (IsVisibile == Visibility.Visible)
            {
                DrawHelper.DrawContainerShapeWindow(this, title);

                if (_isFixedLayout == false)
                {
                    double arrowX = x + width - 30;
                    double arrowY = y + 8;
                    System.Windows.Shapes.Path container_collapse_arrow = DrawHelper.GetContainerArrow(arrowX, arrowY, Colors.Black, 9);
                    DrawHelper.AddToCanvas(ctx, container_collapse_arrow);

                    // Rotating 180 degrees about (arrowX-4, arrowY+4) flips the arrow so the
                    // expanded state shows the opposite direction.
                    container_collapse_arrow.RenderTransform = new RotateTransform() { CenterX = arrowX - 4, CenterY = arrowY + 4, Angle = 180 };

                    System.Windows.Shapes.Rectangle arrow_select_area = DrawHelper.GetRectangle(10, 10, new SolidColorBrush(Colors.Transparent), new SolidColorBrush(Color.FromArgb(1, 255, 255, 255)), 0.5f);
                    Canvas.SetTop(arrow_select_area, arrowY - 1);
                    Canvas.SetLeft(arrow_select_area, arrowX - 10);
                    arrow_select_area.Cursor = System.Windows.Input.Cursors.Hand;
                    DrawHelper.AddToCanvas(ctx, arrow_select_area);                    
                    arrow_select_area.MouseLeftButtonDown += new MouseButtonEventHandler((object sender, MouseButtonEventArgs e) =>
                    {
                        IsVisibile = Visibility.Collapsed;
                    });
                }

                System.Windows.Shapes.Rectangle resizer = DrawHelper.GetRectangle(20, 20, Brushes.Transparent, Brushes.Transparent, 1);
                Canvas.SetTop(resizer, y + height - 19);
                Canvas.SetLeft(resizer, x + width - 18);
                resizer.Cursor = Cursors.SizeNWSE;
                DrawHelper.AddToCanvas(ctx, resizer);
            }

            for (int i = 0; i < inSlotAreas.Count; i++)
                inSlotAreas[i].draw();
            for (int i = 0; i < outSlotAreas.Count; i++)
                outSlotAreas[i].draw();

            drawInSlotsPointers();
            drawOutSlotsPointers();
            drawCondition();
        }

        /// <summary>
        /// Runs only when the container has no out slots of its own and is not Visible. It draws
        /// one arrow at out point 0 if any child's outgoing line joins shapes with different parent
        /// containers, and stops after the first.
        /// </summary>
        override protected void drawOutSlotsPointers()
        {
            base.drawOutSlotsPointers();

            if (outSlots.Count > 0) return;
            if (IsVisibile == Visibility.Visible) return;

            foreach (Shape shape in childs)
            {
                foreach (DrawLine line in shape.outSlots)
                {
                    connection_t connection = (ctx as IDrawingCanvas).getConnection(line);
                    if ((connection.fromObj as Shape).parentContainer != (connection.toObj as Shape).parentContainer)
                    {
                        double arrow_header_x = (x + width) + 5.5 + 0;
                        double arrow_header_y = GetOutPoint(0).Y + 0.5;
                        System.Windows.Shapes.Path arrow = DrawHelper.GetArrow(arrow_header_x, arrow_header_y);
                        DrawHelper.AddToCanvas(ctx, arrow);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Left-edge mirror of drawOutSlotsPointers, using the children's incoming lines and in
        /// point 0.
        /// </summary>
        override protected void drawInSlotsPointers()
        {
            base.drawInSlotsPointers();

            if (inSlots.Count > 0) return;
            if (IsVisibile == Visibility.Visible) return;

            foreach (Shape shape in childs)
            {
                foreach (DrawLine line in shape.inSlots)
                {
                    connection_t connection = (ctx as IDrawingCanvas).getConnection(line);
                    if ((connection.fromObj as Shape).parentContainer != (connection.toObj as Shape).parentContainer)
                    {
                        double arrow_header_x = (x) - 0.5;
                        double arrow_header_y = GetInPoint(0).Y + 0.5;
                        System.Windows.Shapes.Path arrow = DrawHelper.GetArrow(arrow_header_x, arrow_header_y);
                        DrawHelper.AddToCanvas(ctx, arrow);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the properties panel only when focus is gained. The name is editable only while
        /// the shape has no outgoing relations. Edits write title directly, so they skip the
        /// uniqueness check in Title, and then refresh the canvas.
        /// </summary>
        override protected void FocusSet(bool value)
        {
            if (value == false) return;

            StackPanel sp = new StackPanel();
            sp.Children.Add(PropsHelper.GetHeader(GetType().Name));

            var lines = new List<List<FrameworkElement>>();
            List<FrameworkElement> line;
            if (!HasOutgoingRelations())
            {
                line = PropsHelper.GetEditablePropLine("Name", title);
                (line[1] as TextBox).TextChanged += new TextChangedEventHandler((object sender, TextChangedEventArgs e) =>
                {
                    title = (sender as TextBox).Text;
                    (ctx as IDrawingCanvas).Refresh();
                });
            }
            else
                line = PropsHelper.GetReadOnlyPropLine("Name", title, "Object has outgoing connections!");
            lines.Add(line);
            sp.Children.Add(PropsHelper.GetPropGrid(lines, false));

            (ctx as IDrawingCanvas).props_win_content.Content = sp;
        }
    }
}
