/*
 * Hosts a ChildWindow inside a UserControl and controls its size, position and resizing. Show
 * picks the window size from explicit numbers, from the content's size, from an IFixedSizeElement
 * content, or from a fraction of RootGrid, and then centres it. When resizing is on, five thin
 * rectangle grips are laid over the window's edges and its lower-right corner, and a press, move,
 * release sequence on them changes the window size. Show attaches listeners for Closed, Left/Top
 * changes and a one-shot LayoutUpdated, and Close detaches them and clears the content. The static
 * helpers close a ChildWindow or manage its Closed handlers, given any DependencyObject.
 */
using SolmeNex.Controls;
using SolmeNex.Interfaces;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace SolmeNex.Core
{
    /// <summary>
    /// Interaction logic for PopupChildWindow.xaml
    /// </summary>
    public partial class PopupChildWindow : UserControl
    { 
        /// <summary>
        /// Registered with no PropertyChangedCallback. WPF bindings and XAML write through
        /// SetValue, not the CLR wrappers, so the side effects written in the setters below run
        /// only when code assigns the CLR property.
        /// </summary>
        public static readonly DependencyProperty IsWithScrollerProperty =
            DependencyProperty.Register("IsWithScroller", typeof(bool), typeof(PopupChildWindow), new PropertyMetadata(true));

        /// <summary>
        /// False by default. The grips stay hidden until the IsResizable setter or Show turns them
        /// on.
        /// </summary>
        public static readonly DependencyProperty IsResizableProperty =
        DependencyProperty.Register("IsResizable", typeof(bool), typeof(PopupChildWindow), new PropertyMetadata(false));

        /// <summary>
        /// The stored value is written after Show or Close runs in the setter. The getter reads the
        /// ChildWindow's Visibility instead of this value.
        /// </summary>
        public static readonly DependencyProperty IsVisibleChildPopupWndProperty =
            DependencyProperty.Register("IsVisibleChildPopupWnd", typeof(bool), typeof(PopupChildWindow), new PropertyMetadata(false));

        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register("Caption", typeof(string), typeof(PopupChildWindow), new PropertyMetadata(""));

        public static readonly DependencyProperty IsAlwaysInCenterProperty =
            DependencyProperty.Register("IsAlwaysInCenter", typeof(bool), typeof(PopupChildWindow), new PropertyMetadata(false));

        public static readonly DependencyProperty IsMovableProperty =
            DependencyProperty.Register("IsMovable", typeof(bool), typeof(PopupChildWindow), new PropertyMetadata(true));

        /// <summary>
        /// The default object has both percents at -1, so IsCorrectlySet is false and percent
        /// sizing is off until a valid pair is assigned.
        /// </summary>
        public static readonly DependencyProperty SizeByParentProperty =
            DependencyProperty.Register("SizeByParent", typeof(SizeByParentClass), typeof(PopupChildWindow), new PropertyMetadata(new SizeByParentClass()));

        /// <summary>
        /// Registered under the name "IsMaximized" with a default of true. The private IsMaximized
        /// property below treats true as the restored state.
        /// </summary>
        public static readonly DependencyProperty IsMaximazedProperty =
              DependencyProperty.Register("IsMaximized", typeof(bool), typeof(PopupChildWindow), new PropertyMetadata(true));
              
        /// <summary>
        /// These are plain public fields, not dependency properties. Show clamps the initial size
        /// to the minimums, and the grip drag handlers reject any size that is not strictly greater
        /// than them.
        /// </summary>
        public double MinChildPopupWidth = 50;
        public double MinChildPopupHeight = 50;
        /// <summary>
        /// Used when no explicit size is given and no usable content size is found, or when an
        /// IFixedSizeElement reports no fixed size.
        /// </summary>
        public double DefaultInitialWidth = 100;
        public double DefaultInitialHeight = 100;

        /// <summary>
        /// Drag state for the grip currently pressed. It holds the grip, the last pointer position,
        /// and whether a move with the left button down has started.
        /// </summary>
        public class LocalDragingElement
        {
            private bool isDragging = false;

            private IInputElement inputElement;
            private double x;
            private double y;

            public LocalDragingElement()
            {

            }

            public IInputElement InputElement
            {
                get { return inputElement; }
                // Assigning a grip, or null on release, always clears the dragging flag, so a new
                // press starts out not dragging.
                set { inputElement = value; isDragging = false; }
            }
            public double X
            {
                get
                {
                    return x;
                }
                set
                {
                    x = value;
                }
            }
            public double Y
            {
                get
                {
                    return y;
                }
                set
                {
                    y = value;
                }
            }
            public bool IsDragging
            {
                get
                {
                    return isDragging;
                }
                set
                {
                    isDragging = value;
                }
            }
        }

        /// <summary>
        /// Sizes the window as fractions of RootGrid. The pair counts only when both fractions are
        /// in (0, 1].
        /// </summary>
        public class SizeByParentClass
        {
            private double _percentWidth = -1;
            private double _percentHeight = -1;

            /// <summary>
            /// Recomputed on every percent assignment, so it always reflects the current pair.
            /// </summary>
            private bool _isCorrectlySet = false;

            public double PercentWidth { get { return _percentWidth; } set { _percentWidth = value; checkCorrectPercents(); } }
            public double PercentHeight { get { return _percentHeight; } set { _percentHeight = value; checkCorrectPercents(); } }

            public SizeByParentClass() { }
            /// <summary>
            /// After PercentWidth is assigned, the height is still -1 and the pair reads as not
            /// set. It becomes valid only once PercentHeight is assigned too.
            /// </summary>
            public SizeByParentClass(double percentWidth, double percentHeight)
            {
                PercentWidth = percentWidth;
                PercentHeight = percentHeight;
            }

            /// <summary>
            /// Examples: (0.8, 0.6) is valid. (1.2, 0.5) and (0, 0.5) are not, and neither is the
            /// default (-1, -1).
            /// </summary>
            private void checkCorrectPercents()
            {
                if (_percentWidth > 0 && _percentWidth <= 1 && _percentHeight > 0 && _percentHeight <= 1) { _isCorrectlySet = true; }
                else { _isCorrectlySet = false; }
            }

            public bool IsCorrectlySet()
            {
                return _isCorrectlySet;
            }
        }

        /// <summary>
        /// Shared by the mouse handlers. ResizeElement_MouseLeftButtonDown fills it, MouseMove
        /// reads it, and MouseUp clears it.
        /// </summary>
        LocalDragingElement currentDragingEl = new LocalDragingElement();
        /// <summary>
        /// Set to true while MouseMove changes Left/Top, so the Left/Top listeners attached in Show
        /// skip repositioning the grips while a drag is moving them.
        /// </summary>
        bool ProgramaticallyChangingLeftTopProperty = false;

        /// <summary>
        /// Saved by IsMaximized before the window fills RootGrid, and read back on restore. Percent
        /// sizing uses the pair, and fixed sizing uses the two doubles.
        /// </summary>
        SizeByParentClass LastStateSizePercent_BeforeMaximaze = new SizeByParentClass(1, 1);
        double LastStateWidthFixed_BeforeMaximaze = -1;
        double LastStateHeightFixed_BeforeMaximaze = -1;

        EventHandler closedListener;
        EventHandler leftPropertyChangedListener;
        EventHandler topPropertyChangedListener;
        /// <summary>
        /// Holds the one-shot LayoutUpdated handler. Show and CenteringPopupChildWindow attach it,
        /// and the handler removes itself after one run.
        /// </summary>
        EventHandler listenerForFixSeconShowBug;
        EventHandler contentFixedSizeChangedHandler;

        System.ComponentModel.DependencyPropertyDescriptor descriptorLeftProperty;
        System.ComponentModel.DependencyPropertyDescriptor descriptorTopProperty;


        /// <summary>
        /// Window width and height taken when a grip is pressed or released. MouseMove adds the
        /// grip's travel to them.
        /// </summary>
        double lastSetWidthOfPopupChWnd = -1;
        double lastSetHeightOfPopupChWnd = -1;
        /// <summary>
        /// Grip TranslateTransform offsets taken at the press. MouseMove measures travel from these
        /// values.
        /// </summary>
        double startResizingXCoord = -1;
        double startResizingYCoord = -1;

        private const int _Difference_Between_ChWindowWidth_And_ContentWidth_ = 116; // Ширина самого окна без ширины контента
        private const int _Difference_Between_ChWindowHeight_And_ContentHeight_ = 137; // Высота самого окна без высоты контента
        /// <summary>
        /// Used both as the thickness of the edge grips and as the side of the corner grip.
        /// </summary>
        private const int _DEFAULT_RESIZING_ELEMENT_SIZE = 5; // ширина и высота в.т.ч. рамки попкапа

        #region settings

        public bool IsWithScroller
        {
            get { return (bool)GetValue(PopupChildWindow.IsWithScrollerProperty); }
            set { SetValue(IsWithScrollerProperty, value); }
        }

        /// <summary>
        /// Turning the property on shows the grips and raises them above the window. Turning it off
        /// hides them, and UpdateResizingElementsPositionAndSizes then does nothing.
        /// </summary>
        public bool IsResizable
        {
            get { return (bool)GetValue(PopupChildWindow.IsResizableProperty); }
            set
            {
                SetValue(IsResizableProperty, value);
                ProcessingSetOfResizable(value);
                UpdateResizingElementsPositionAndSizes();
            }
        }

        public bool IsVisibleChildPopupWnd
        {
            get
            {
                if (GetChildWindow().Visibility == Visibility.Collapsed) { return false; }
                else { return true; }
            }
            set
            {
                // Show("") runs with all default arguments. It therefore resets the size, percent
                // sizing, resizable, centring and movable settings, and clears the help and info
                // text.
                if (value) { Show("");  }
                else if (!value) { Close(); }
                SetValue(IsVisibleChildPopupWndProperty, value);
            }
        }

        public string Caption
        {
            get { return (string)GetValue(PopupChildWindow.CaptionProperty); }
            // Writes the caption straight into the ChildWindow as well as into the dependency
            // property.
            set { localPopupChildWindow.Caption = value; SetValue(CaptionProperty, value); }
        }

        public bool IsAlwaysInCenter
        {
            get { return (bool)GetValue(PopupChildWindow.IsAlwaysInCenterProperty); }
            // Centring is applied once, on assignment. The SizeChanged and MouseUp handlers check
            // the flag later to re-centre.
            set { SetValue(IsAlwaysInCenterProperty, value); if (value) { CenteringPopupChildWindow(); } }
        }

        public bool IsMovable
        {
            get { return (bool)GetValue(PopupChildWindow.IsMovableProperty); }
            set { SetValue(IsMovableProperty, value); if (!value) { } }
        }

        public SizeByParentClass SizeByParent
        {
            get { return (SizeByParentClass)GetValue(PopupChildWindow.SizeByParentProperty); }
            // An invalid pair is still stored, but it causes no resize.
            set { SetValue(SizeByParentProperty, value); if (value.IsCorrectlySet()) { processingSetSizeByParentPercent(value); } }
        }

        /// <summary>
        /// Toggled by a double click on the caption. False saves the current size and fills
        /// RootGrid. True restores the saved size. Either way the window is centred.
        /// </summary>
        private bool IsMaximized
        {
            get { return (bool)GetValue(PopupChildWindow.IsMaximazedProperty); }
            set
            {
                if (value)
                {
                    // Percent-sized windows restore the saved percents, which in turn resize
                    // through the SizeByParent setter. Fixed-size windows get their stored width
                    // and height back.
                    if (SizeByParent.IsCorrectlySet())
                    {
                        SizeByParent = new SizeByParentClass(LastStateSizePercent_BeforeMaximaze.PercentWidth, LastStateSizePercent_BeforeMaximaze.PercentHeight);
                        CenteringPopupChildWindow();
                    }
                    else
                    {
                        localPopupChildWindow.Width = LastStateWidthFixed_BeforeMaximaze;
                        localPopupChildWindow.Height = LastStateHeightFixed_BeforeMaximaze;
                        CenteringPopupChildWindow();
                    }
                }
                else
                {
                    // Percent mode saves the percents and switches to (1, 1). Fixed mode saves the
                    // explicit Width/Height and copies RootGrid's actual size.
                    if (SizeByParent.IsCorrectlySet())
                    {
                        LastStateSizePercent_BeforeMaximaze = new SizeByParentClass(SizeByParent.PercentWidth, SizeByParent.PercentHeight);
                        SizeByParent = new SizeByParentClass(1, 1);
                        CenteringPopupChildWindow();
                    }
                    else
                    {
                        LastStateWidthFixed_BeforeMaximaze = localPopupChildWindow.Width;
                        LastStateHeightFixed_BeforeMaximaze = localPopupChildWindow.Height;
                        localPopupChildWindow.Width = RootGrid.ActualWidth;
                        localPopupChildWindow.Height = RootGrid.ActualHeight;
                        CenteringPopupChildWindow();
                    }
                }
                SetValue(IsMaximazedProperty, value);
            }
        }

        #endregion settings


        /// <summary>
        /// IsWithScroller is set before InitializeComponent, so the value is already in place while
        /// the named elements are created.
        /// </summary>
        public PopupChildWindow(bool isWithScroller)
        {
            IsWithScroller = isWithScroller;

            InitializeComponent();
        }

        ~PopupChildWindow() 
        {
        }

        /// <summary>
        /// Applies the appearance and size settings, then the behaviour flags, then attaches the
        /// listeners, and finally shows the ChildWindow. A valid width/height percent pair
        /// overrides isResizable, isAlwaysInCenter and isMovable.
        /// </summary>
        public void Show(string caption = "", object content = null, int initialWidth = -1, int initialHeight = -1, double widthByParentPercent = -1, double heightByParentPercent = -1, bool isResizable = false, bool isAlwaysInCenter = false, bool isMovable = true, string background="", string infoText="", string helpText="")
        {
            #region Set window interface
            if (!string.IsNullOrEmpty(background))
            {
                // ColorConverter accepts WPF color strings. A string it cannot parse throws here,
                // before anything is shown.
                var converted = ColorConverter.ConvertFromString(background);
                if (converted != null)
                {
                    System.Windows.Media.Color color = (System.Windows.Media.Color)converted;
                    localPopupChildWindow.WindowBackground = new System.Windows.Media.SolidColorBrush(color);
                }
            }

            if (!string.IsNullOrEmpty(helpText))
            {
                localPopupChildWindow.HelpText = helpText;
                localPopupChildWindow.HelpButtonVisibility = Visibility.Visible;
            }
            else
            {
                localPopupChildWindow.HelpText = "";
                localPopupChildWindow.HelpButtonVisibility = Visibility.Collapsed;
            }

            if (!string.IsNullOrEmpty(infoText))
            {
                localPopupChildWindow.InfoText = infoText;
                localPopupChildWindow.InfoTextVisibility = Visibility.Visible;
            }
            else
            {
                localPopupChildWindow.InfoText = "";
                localPopupChildWindow.InfoTextVisibility = Visibility.Collapsed;
            }

            localPopupChildWindow.Caption = caption;
            if (content != null)
            {
                localPopupChildWindow.Content = content;
            }

            // An explicit size is used only when both initialWidth and initialHeight are given. If
            // either one is -1, the size comes from the content or the defaults.
            if (initialWidth != -1 && initialHeight != -1)
            {
                localPopupChildWindow.Width = initialWidth;
                localPopupChildWindow.Height = initialHeight;
            }
            else if(content != null)
            {
                // The content must be a FrameworkElement, or these casts throw. Height/Width are
                // the explicitly set sizes and are NaN when unset. ActualHeight/ActualWidth are
                // the measured ones.
                var actH = ((FrameworkElement)content).Height;
                var actW = ((FrameworkElement)content).Width;

                var nanH = ((FrameworkElement)content).ActualHeight;
                var nanW = ((FrameworkElement)content).ActualWidth;

                // For IFixedSizeElement content, no size is set here. The window resizes and
                // re-centres when the content raises FixedSizeChanged.
                if (localPopupChildWindow.Content is IFixedSizeElement)
                {
                    contentFixedSizeChangedHandler = new EventHandler((s, e) =>
                    {
                        processingSetSizeByFixedContent();
                    });

                    ((IFixedSizeElement)localPopupChildWindow.Content).FixedSizeChanged += contentFixedSizeChangedHandler;

                }
                else if (actH > 0 && !double.IsNaN(actH) && actW > 0 && !double.IsNaN(actW))
                {
                    // Frame sizes are added to the content size. For example, content of 300 by
                    // 200 gives a window of 416 by 337.
                    localPopupChildWindow.Width = actW + _Difference_Between_ChWindowWidth_And_ContentWidth_;
                    localPopupChildWindow.Height = actH + _Difference_Between_ChWindowHeight_And_ContentHeight_;
                }
                else if (nanH > 0 && !double.IsNaN(nanH) && nanW > 0 && !double.IsNaN(nanW))
                {
                    localPopupChildWindow.Width = nanW + _Difference_Between_ChWindowWidth_And_ContentWidth_;
                    localPopupChildWindow.Height = nanH + _Difference_Between_ChWindowHeight_And_ContentHeight_;
                }
                else
                {
                    localPopupChildWindow.Width = DefaultInitialWidth;
                    localPopupChildWindow.Height = DefaultInitialHeight;
                }
            }
            else
            {
                localPopupChildWindow.Width = DefaultInitialWidth;
                localPopupChildWindow.Height = DefaultInitialHeight;
            }

            // Clamping runs after every size branch. With the defaults of 50 and 100, the default
            // size passes unchanged.
            if (localPopupChildWindow.Width < MinChildPopupWidth)
            {
                localPopupChildWindow.Width = MinChildPopupWidth;
            }

            if (localPopupChildWindow.Height < MinChildPopupHeight)
            {
                localPopupChildWindow.Height = MinChildPopupHeight;
            }

            // Stores a new SizeByParent object for this instance. The -1 defaults leave it unset, so a
            // plain Show turns percent sizing off.
            SetValue(SizeByParentProperty, new SizeByParentClass(widthByParentPercent, heightByParentPercent));

            // Percent-sized windows are kept centred and fixed: no grips and no moving.
            if (SizeByParent.IsCorrectlySet())
            {
                isResizable = false;
                isAlwaysInCenter = true;
                isMovable = false;
            }

            // These assignments go through the CLR setters, so the grips are shown or hidden and
            // centring runs now.
            IsResizable = isResizable;
            IsAlwaysInCenter = isAlwaysInCenter;
            IsMovable = isMovable;
            #endregion Set window interface

            // On close, the grips are hidden, and the handler removes itself so it runs once per
            // Show.
            closedListener = new EventHandler((sender, e) =>
            {
                SetVisibleResizingElements(false);
                localPopupChildWindow.Closed -= closedListener;
                closedListener = null;
            });

            localPopupChildWindow.Closed += closedListener;


            // A move of the ChildWindow that the code did not cause, such as the user dragging it,
            // puts the grips back on the new edges.
            leftPropertyChangedListener = new EventHandler((sender, e) =>
            {
                if (!ProgramaticallyChangingLeftTopProperty)
                {
                    UpdateResizingElementsPositionAndSizes();
                }
            });

            topPropertyChangedListener = new EventHandler((sender, e) =>
            {
                if (!ProgramaticallyChangingLeftTopProperty)
                {
                    UpdateResizingElementsPositionAndSizes();
                }
            });

            // DependencyPropertyDescriptor.AddValueChanged keeps a reference to the handler until
            // RemoveValueChanged is called, so Close must remove these listeners.
            descriptorLeftProperty = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(ChildWindow.LeftProperty, typeof(ChildWindow));
            descriptorLeftProperty.AddValueChanged(localPopupChildWindow, leftPropertyChangedListener);

            descriptorTopProperty = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(ChildWindow.TopProperty, typeof(ChildWindow));
            descriptorTopProperty.AddValueChanged(localPopupChildWindow, topPropertyChangedListener);

            // After the first layout pass, percent sizing and centring run again with real
            // ActualWidth/ActualHeight values.
            listenerForFixSeconShowBug = new EventHandler(localPopupChildWindow_LayoutUpdated);
            localPopupChildWindow.LayoutUpdated += listenerForFixSeconShowBug;

            localPopupChildWindow.Show();

            // The grips must have a higher ZIndex than the window, or the window would cover them
            // and they could not be pressed.
            BringToTopResizingElements();

        }

        /// <summary>
        /// The descriptors are assigned in Show and nulled here, so a Close without a preceding
        /// Show, or a second Close, skips them.
        /// </summary>
        public void Close()
        {
            // The ChildWindow is closed first, and then every listener attached in Show is
            // detached.
            localPopupChildWindow.Close();

            descriptorLeftProperty?.RemoveValueChanged(localPopupChildWindow, leftPropertyChangedListener);
            descriptorLeftProperty = null;
            leftPropertyChangedListener = null;

            descriptorTopProperty?.RemoveValueChanged(localPopupChildWindow, topPropertyChangedListener);
            descriptorTopProperty = null;
            topPropertyChangedListener = null;

            // Unsubscribes from the content before the content is cleared. After the line below,
            // the content can no longer be reached to remove the handler.
            if (localPopupChildWindow.Content is IFixedSizeElement)
            {
                ((IFixedSizeElement)localPopupChildWindow.Content).FixedSizeChanged -= contentFixedSizeChangedHandler;
            }
            contentFixedSizeChangedHandler = null;

            localPopupChildWindow.Caption = null;
            localPopupChildWindow.Content = null; // EXTREMELY IMPORTANT! IS NEEDED FOR THE GC - Garbage collector otherwise can not assemble this! As bonus - clears the derived content - by happened to be a "View" with definitly a DataContext attached

           
            // Queued at ApplicationIdle priority, so the forced full collection runs only after
            // the pending UI work, including the content removal, has been processed.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            { GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced); GC.WaitForPendingFinalizers(); }), DispatcherPriority.ApplicationIdle); // ASYNC FORCING GC COLLECTION
        }

        public ChildWindow GetChildWindow()
        {
            return localPopupChildWindow;
        }

        /// <summary>
        /// Places the window in the middle of RootGrid using its set Width/Height. For example,
        /// RootGrid 800 by 600 and a window 400 by 300 give Left 200 and Top 150.
        /// </summary>
        public void CenteringPopupChildWindow()
        {
            var left = RootGrid.ActualWidth / 2 - localPopupChildWindow.Width / 2;
            var top = RootGrid.ActualHeight / 2 - localPopupChildWindow.Height / 2;

            localPopupChildWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            localPopupChildWindow.Left = left;
            localPopupChildWindow.Top = top;

            // If Left/Top read back different from the values just assigned, the one-shot
            // LayoutUpdated handler is attached again, so centring is retried after the next
            // layout.
            if (localPopupChildWindow.Left != left || localPopupChildWindow.Top != top)
            {
                listenerForFixSeconShowBug = new EventHandler(localPopupChildWindow_LayoutUpdated);
                localPopupChildWindow.LayoutUpdated += listenerForFixSeconShowBug;
            }
            UpdateResizingElementsPositionAndSizes();
        }

        /// <summary>
        /// Goes through the SizeByParent setter, so a valid pair resizes the window at once and an
        /// invalid pair is only stored.
        /// </summary>
        public void SetSizeByParentPercent(SizeByParentClass sizeByParent)
        {
            SizeByParent = sizeByParent;
        }

        /// <summary>
        /// Multiplies RootGrid's actual size by the fractions. For example, 0.5 by 0.75 of 800 by
        /// 600 gives 400 by 450. Before layout, ActualWidth is 0, which gives a zero size until a
        /// later call.
        /// </summary>
        private void processingSetSizeByParentPercent(SizeByParentClass sizeByParent)
        {
            localPopupChildWindow.Width = RootGrid.ActualWidth * sizeByParent.PercentWidth;
            localPopupChildWindow.Height = RootGrid.ActualHeight * sizeByParent.PercentHeight;
            UpdateResizingElementsPositionAndSizes();
        }

        /// <summary>
        /// Called from the content's FixedSizeChanged handler. The content is cast to
        /// IFixedSizeElement, so it must still be the one that raised the event.
        /// </summary>
        private void processingSetSizeByFixedContent()
        {
            IFixedSizeElement content = (IFixedSizeElement)localPopupChildWindow.Content;

            double heightFromContent = double.NaN;
            double widthFromContent = double.NaN;

            // A fixed size gets the same frame additions as Show. With no fixed size, the window
            // falls back to the default size.
            if (content.IsFixedSizeCurrentlySet())
            {
                heightFromContent = content.GetFixedHeight();
                widthFromContent = content.GetFixedWidth();

                localPopupChildWindow.Width = widthFromContent + _Difference_Between_ChWindowWidth_And_ContentWidth_;
                localPopupChildWindow.Height = heightFromContent + _Difference_Between_ChWindowHeight_And_ContentHeight_;
            }
            else
            {
                localPopupChildWindow.Width = DefaultInitialWidth;
                localPopupChildWindow.Height = DefaultInitialHeight;
            }

            CenteringPopupChildWindow();
            UpdateResizingElementsPositionAndSizes();
        }

        private void ProcessingSetOfResizable(bool isResizable)
        {
            SetVisibleResizingElements(isResizable);
            BringToTopResizingElements();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (SizeByParent.IsCorrectlySet())
            {
                processingSetSizeByParentPercent(SizeByParent);
            }

            CenteringPopupChildWindow();
        }

        #region ResizingActions

        /// <summary>
        /// Edge grips sit one ZIndex above the window, and the corner grip sits two above it, so
        /// the corner wins where it overlaps the E and S grips.
        /// </summary>
        private void BringToTopResizingElements() // if parent -it is ChildWindow with the higher ZIndex 
        {
            if (!IsResizable) { return; }

            Panel.SetZIndex(ResizeE, Panel.GetZIndex(localPopupChildWindow) + 1);
            Panel.SetZIndex(ResizeW, Panel.GetZIndex(localPopupChildWindow) + 1);
            Panel.SetZIndex(ResizeN, Panel.GetZIndex(localPopupChildWindow) + 1);
            Panel.SetZIndex(ResizeS, Panel.GetZIndex(localPopupChildWindow) + 1);
            Panel.SetZIndex(ResizeSE, Panel.GetZIndex(localPopupChildWindow) + 2);
        }

        private void SetVisibleResizingElements(bool isVisible)
        {
            if (isVisible)
            {
                ResizeE.Visibility = Visibility.Visible;
                ResizeW.Visibility = Visibility.Visible;
                ResizeN.Visibility = Visibility.Visible;
                ResizeS.Visibility = Visibility.Visible;
                ResizeSE.Visibility = Visibility.Visible;
            }
            else
            {
                ResizeE.Visibility = Visibility.Collapsed;
                ResizeW.Visibility = Visibility.Collapsed;
                ResizeN.Visibility = Visibility.Collapsed;
                ResizeS.Visibility = Visibility.Collapsed;
                ResizeSE.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Places the grips with their TranslateTransform offsets, not with margins, and with
        /// top-left alignment so the offsets are absolute in RootGrid. For example, Left 100, Top
        /// 50 and a window of 400 by 300 put ResizeE at X 495 and ResizeS at Y 345.
        /// </summary>
        public void UpdateResizingElementsPositionAndSizes()
        {
            if (IsResizable)
            {
                ResizeE.Width = _DEFAULT_RESIZING_ELEMENT_SIZE;
                ResizeE.Height = localPopupChildWindow.Height;
                ResizeE.HorizontalAlignment = HorizontalAlignment.Left;
                ResizeE.VerticalAlignment = VerticalAlignment.Top;
                Transform trans = ResizeE.RenderTransform;
                // Each grip's RenderTransform is written through
                // TranslateTransform.XProperty/YProperty, so the grips are expected to carry a
                // TranslateTransform.
                trans.SetValue(TranslateTransform.XProperty, localPopupChildWindow.Left + localPopupChildWindow.Width - ResizeE.Width);
                trans.SetValue(TranslateTransform.YProperty, localPopupChildWindow.Top);

                ResizeW.Width = _DEFAULT_RESIZING_ELEMENT_SIZE;
                ResizeW.Height = localPopupChildWindow.Height;
                ResizeW.HorizontalAlignment = HorizontalAlignment.Left;
                ResizeW.VerticalAlignment = VerticalAlignment.Top;
                trans = ResizeW.RenderTransform;
                trans.SetValue(TranslateTransform.XProperty, localPopupChildWindow.Left);
                trans.SetValue(TranslateTransform.YProperty, localPopupChildWindow.Top);

                ResizeN.Height = _DEFAULT_RESIZING_ELEMENT_SIZE;
                ResizeN.Width = localPopupChildWindow.Width;
                ResizeN.HorizontalAlignment = HorizontalAlignment.Left;
                ResizeN.VerticalAlignment = VerticalAlignment.Top;
                trans = ResizeN.RenderTransform;
                trans.SetValue(TranslateTransform.XProperty, localPopupChildWindow.Left);
                trans.SetValue(TranslateTransform.YProperty, localPopupChildWindow.Top);

                ResizeS.Height = _DEFAULT_RESIZING_ELEMENT_SIZE;
                ResizeS.Width = localPopupChildWindow.Width;
                ResizeS.HorizontalAlignment = HorizontalAlignment.Left;
                ResizeS.VerticalAlignment = VerticalAlignment.Top;
                trans = ResizeS.RenderTransform;
                trans.SetValue(TranslateTransform.XProperty, localPopupChildWindow.Left);
                trans.SetValue(TranslateTransform.YProperty, localPopupChildWindow.Top + localPopupChildWindow.Height - ResizeS.Height);

                ResizeSE.Height = _DEFAULT_RESIZING_ELEMENT_SIZE;
                ResizeSE.Width = _DEFAULT_RESIZING_ELEMENT_SIZE;
                ResizeSE.HorizontalAlignment = HorizontalAlignment.Left;
                ResizeSE.VerticalAlignment = VerticalAlignment.Top;
                trans = ResizeSE.RenderTransform;
                trans.SetValue(TranslateTransform.XProperty, localPopupChildWindow.Left + localPopupChildWindow.Width - ResizeSE.Width);
                trans.SetValue(TranslateTransform.YProperty, localPopupChildWindow.Top + localPopupChildWindow.Height - ResizeSE.Height);
            }
        }

        /// <summary>
        /// Acts only after ResizeElement_MouseLeftButtonDown has set a grip. It records the pointer
        /// position against the sender and captures the mouse to the grip, so moves outside the
        /// grip still arrive.
        /// </summary>
        private void RootGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsResizable) { return; }
            if (currentDragingEl.InputElement != null)
            {
                currentDragingEl.X = Mouse.GetPosition((IInputElement)sender).X;
                currentDragingEl.Y = Mouse.GetPosition((IInputElement)sender).Y;
                currentDragingEl.InputElement.CaptureMouse();
            }
        }

        /// <summary>
        /// Ends a drag. It stores the final size as the new base, and then puts back percent sizing
        /// and centring when they are active, which replaces a dragged size with the percent size.
        /// </summary>
        private void RootGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!IsResizable) { return; }
            // Cleared on every mouse up, even when no grip was pressed.
            currentDragingEl.IsDragging = false;
            if (currentDragingEl.InputElement != null)
            {
                currentDragingEl.InputElement.ReleaseMouseCapture();

                Rectangle rec = (Rectangle)currentDragingEl.InputElement;
                if (rec.Name == ResizeE.Name || rec.Name == ResizeW.Name)
                {
                    lastSetWidthOfPopupChWnd = localPopupChildWindow.Width;
                }
                else if (rec.Name == ResizeS.Name || rec.Name == ResizeN.Name)
                {
                    lastSetHeightOfPopupChWnd = localPopupChildWindow.Height;
                }
                else if (rec.Name == ResizeSE.Name)
                {
                    lastSetWidthOfPopupChWnd = localPopupChildWindow.Width;
                    lastSetHeightOfPopupChWnd = localPopupChildWindow.Height;
                }

                UpdateResizingElementsPositionAndSizes();

                if (SizeByParent.IsCorrectlySet())
                {
                    processingSetSizeByParentPercent(SizeByParent);
                }

                if (IsAlwaysInCenter)
                {
                    CenteringPopupChildWindow();
                }
            }
            // Setting null also resets IsDragging through the InputElement setter.
            currentDragingEl.InputElement = null;
        }

        /// <summary>
        /// While the left button is down, moves the pressed grip by the pointer delta and derives
        /// the new window size from the grip's travel since the press.
        /// </summary>
        private void RootGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (!IsResizable) { return; }
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                currentDragingEl.IsDragging = true;
            }
            if (currentDragingEl.IsDragging && currentDragingEl.InputElement != null)
            {
                // Suppresses the Left/Top listeners while this handler changes Left or Top.
                // Otherwise they would snap the grip back to the window edge in the middle of the
                // drag.
                ProgramaticallyChangingLeftTopProperty = true;

                double x = Mouse.GetPosition((IInputElement)sender).X;
                double y = Mouse.GetPosition((IInputElement)sender).Y;

                Transform trans = ((UIElement)currentDragingEl.InputElement).RenderTransform;
                // The offsets are read before the grip is translated for this move, so the size is
                // computed from the grip's position after the previous move.
                double offsX = trans.Value.OffsetX;
                double offsY = trans.Value.OffsetY;

                Rectangle rec = (Rectangle)currentDragingEl.InputElement;
                if (rec.Name == ResizeE.Name || rec.Name == ResizeW.Name)
                {
                    trans.SetValue(TranslateTransform.XProperty, offsX + x - currentDragingEl.X);

                    currentDragingEl.X = x;

                    if (rec.Name == ResizeE.Name)
                    {
                        // Width equals the width at press plus the grip's travel. For example, a
                        // press at offset 495 with width 400, and a grip now at 535, give 400 +
                        // 535 - 495 = 440. The int cast truncates fractions.
                        int newWidth = (int)(lastSetWidthOfPopupChWnd + offsX - startResizingXCoord);
                        if (newWidth > MinChildPopupWidth)
                        {
                            localPopupChildWindow.Width = newWidth;
                        }
                    }
                    else
                    {
                        // The left edge follows the grip. For example, a press at offset 100 with
                        // width 400, and a grip now at 80, give a width of 420 and a Left of 80.
                        int newWidth = (int)(lastSetWidthOfPopupChWnd - offsX + startResizingXCoord); // with minus becuase we want to move child wnd`s left edge
                        if (newWidth > MinChildPopupWidth && offsX > 0) // offsX > 0 for skipping minus values (offsX & lastSetWidthOfPopupChWnd are influenced) 
                        {
                            localPopupChildWindow.Width = newWidth;
                            localPopupChildWindow.Left = offsX;
                        }
                    }
                }
                else if (rec.Name == ResizeS.Name || rec.Name == ResizeN.Name)
                {
                    trans.SetValue(TranslateTransform.YProperty, offsY + y - currentDragingEl.Y);
                    currentDragingEl.Y = y;

                    if (rec.Name == ResizeS.Name)
                    {
                        // Same rule as the east grip, applied to height along Y.
                        int nwHeight = (int)(lastSetHeightOfPopupChWnd + offsY - startResizingYCoord);
                        if (nwHeight > MinChildPopupHeight)
                        {
                            localPopupChildWindow.Height = nwHeight;
                        }
                    }
                    else
                    {
                        // The north grip moves Top to the grip offset and grows the height by the
                        // same amount it moved up.
                        int nwHeight = (int)(lastSetHeightOfPopupChWnd - offsY + startResizingYCoord);
                        if (nwHeight > MinChildPopupHeight && offsY > 0) // offsY > 0 for skipping minus values (offsY & lastSetWidthOfPopupChWnd are influenced) 
                        {
                            localPopupChildWindow.Height = nwHeight;
                            localPopupChildWindow.Top = offsY;
                        }
                    }
                }
                else if (rec.Name == ResizeSE.Name)
                {
                    trans.SetValue(TranslateTransform.XProperty, offsX + x - currentDragingEl.X);
                    trans.SetValue(TranslateTransform.YProperty, offsY + y - currentDragingEl.Y);

                    currentDragingEl.X = x;
                    currentDragingEl.Y = y;

                    // The corner grip applies the east and south rules together. Each axis is
                    // checked against its own minimum, so one axis can change while the other is
                    // held.
                    int newWidth = (int)(lastSetWidthOfPopupChWnd + offsX - startResizingXCoord);
                    int newHeight = (int)(lastSetHeightOfPopupChWnd + offsY - startResizingYCoord);

                    if (newWidth > MinChildPopupWidth)
                    {
                        localPopupChildWindow.Width = newWidth;
                    }

                    if (newHeight > MinChildPopupHeight)
                    {
                        localPopupChildWindow.Height = newHeight;
                    }
                }

                ProgramaticallyChangingLeftTopProperty = false;
            }
        }

        /// <summary>
        /// Captures the starting values that MouseMove adds travel to: the window size and the grip
        /// offset at the press. It also stores the pressed grip in currentDragingEl.
        /// </summary>
        private void ResizeElement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsResizable) { return; }
            Rectangle rec = (Rectangle)sender;
            if (rec.Name == ResizeE.Name || rec.Name == ResizeW.Name)
            {
                lastSetWidthOfPopupChWnd = localPopupChildWindow.Width;
                currentDragingEl.InputElement = (IInputElement)sender;
                startResizingXCoord = ((UIElement)currentDragingEl.InputElement).RenderTransform.Value.OffsetX;
            }
            else if (rec.Name == ResizeS.Name || rec.Name == ResizeN.Name)
            {
                lastSetHeightOfPopupChWnd = localPopupChildWindow.Height;
                currentDragingEl.InputElement = (IInputElement)sender;
                startResizingYCoord = ((UIElement)currentDragingEl.InputElement).RenderTransform.Value.OffsetY;
            }
            else if (rec.Name == ResizeSE.Name)
            {
                lastSetWidthOfPopupChWnd = localPopupChildWindow.Width;
                currentDragingEl.InputElement = (IInputElement)sender;
                startResizingXCoord = ((UIElement)currentDragingEl.InputElement).RenderTransform.Value.OffsetX;

                lastSetHeightOfPopupChWnd = localPopupChildWindow.Height;
                currentDragingEl.InputElement = (IInputElement)sender;
                startResizingYCoord = ((UIElement)currentDragingEl.InputElement).RenderTransform.Value.OffsetY;
            }
        }
        #endregion ResizingActions

        /// <summary>
        /// When the host resizes, the window's percent size, its centring and the grip positions
        /// are all recomputed against the new RootGrid size.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (SizeByParent.IsCorrectlySet())
            {
                processingSetSizeByParentPercent(SizeByParent);
            }

            if (IsAlwaysInCenter)
            {
                CenteringPopupChildWindow();
            }

            UpdateResizingElementsPositionAndSizes();
        }

        /// <summary>
        /// The one-shot handler. It runs after a layout pass, applies percent sizing and centring,
        /// then detaches itself and clears the field.
        /// </summary>
        private void localPopupChildWindow_LayoutUpdated(object sender, EventArgs e)
        {
            if (SizeByParent.IsCorrectlySet())
            {
                processingSetSizeByParentPercent(SizeByParent);
            }

            // CenteringPopupChildWindow can attach this handler again if Left/Top did not take the
            // new values. Detaching below uses the field, which then holds whichever handler was
            // assigned last.
            CenteringPopupChildWindow();

            localPopupChildWindow.LayoutUpdated -= listenerForFixSeconShowBug;
            listenerForFixSeconShowBug = null;
        }

        private void GridCaption_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button double click toggles. Single clicks and other buttons do nothing.
            if(e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
            {
                IsMaximized = !IsMaximized;
            }
        }

        /// <summary>
        /// Given a ChildWindow, closes it through the enclosing PopupChildWindow when
        /// Utils.FindVisualParent returns one, so that wrapper's listeners are detached too.
        /// Otherwise the ChildWindow is closed directly. Null or other types are ignored, and any
        /// exception is swallowed.
        /// </summary>
        public static void ClosePopup(DependencyObject childWindow)
        {
            try
            {
                if (childWindow != null && childWindow is SolmeNex.Controls.ChildWindow)
                {
                    SolmeNex.Core.PopupChildWindow parCh = Utils.FindVisualParent<SolmeNex.Core.PopupChildWindow>(childWindow);
                    if (parCh != null)
                    {
                        parCh.Close();
                    }
                    else
                    {
                        (childWindow as SolmeNex.Controls.ChildWindow).Close();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Subscribes the handler to the ChildWindow's Closed event. For null or any other type, it
        /// does nothing.
        /// </summary>
        public static void AddCloseListenerToParentWindow(DependencyObject childWindow, EventHandler handler)
        {
            if (childWindow != null && childWindow is SolmeNex.Controls.ChildWindow)
            {
                SolmeNex.Controls.ChildWindow ch = childWindow as SolmeNex.Controls.ChildWindow;
                ch.Closed += handler;
            }
        }

        /// <summary>
        /// Removal matches by delegate, so the caller must pass the same handler instance that was
        /// added.
        /// </summary>
        public static void RemoveCloseListenerToParentWindow(DependencyObject childWindow, EventHandler handler)
        {
            if (childWindow != null && childWindow is SolmeNex.Controls.ChildWindow)
            {
                SolmeNex.Controls.ChildWindow ch = childWindow as SolmeNex.Controls.ChildWindow;
                ch.Closed -= handler;
            }
        }
    }
}
