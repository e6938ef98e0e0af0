/*
 * Draws a movable window inside a parent panel rather than as a top-level window. Left and Top are
 * dependency properties whose change handler writes them into Margin, so the position is an offset
 * from the top-left of the window's layout slot. OnApplyTemplate wires the template's close, help
 * and header parts, and dragging the header shifts Left and Top by the mouse delta. Show makes the
 * window visible and can centre it in its parent. Close collapses it and raises Closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace SolmeNex.Controls
{
    /// <summary>
    /// A window drawn inside its parent panel: a caption bar (dragged to move it, with help and close
    /// buttons), an optional info line and the content. Left and Top place it in the parent; it is
    /// hidden until Show and hidden again by Close, which raises Closed.
    /// </summary>
    public partial class ChildWindow : ContentControl
    {
        /// <summary>
        /// Both position properties default to 0 and share one change handler, so setting either
        /// one rebuilds the whole Margin from both current values.
        /// </summary>
        public static readonly DependencyProperty LeftProperty = DependencyProperty.Register("Left", typeof(double), typeof(ChildWindow), new PropertyMetadata(0.0, OnPositionChanged));
        public static readonly DependencyProperty TopProperty = DependencyProperty.Register("Top", typeof(double), typeof(ChildWindow), new PropertyMetadata(0.0, OnPositionChanged));
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(string), typeof(ChildWindow));
        public static readonly DependencyProperty HelpTextProperty = DependencyProperty.Register("HelpText", typeof(string), typeof(ChildWindow));
        public static readonly DependencyProperty HelpButtonVisibilityProperty = DependencyProperty.Register("HelpButtonVisibility", typeof(Visibility), typeof(ChildWindow), new PropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty InfoTextProperty = DependencyProperty.Register("InfoText", typeof(string), typeof(ChildWindow));
        public static readonly DependencyProperty InfoTextVisibilityProperty = DependencyProperty.Register("InfoTextVisibility", typeof(Visibility), typeof(ChildWindow), new PropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty WindowBackgroundProperty = DependencyProperty.Register("WindowBackground", typeof(Brush), typeof(ChildWindow), new PropertyMetadata(SystemColors.WindowBrush));

        /// <summary>
        /// Mouse point, relative to this window, where the header press began; null when no drag is
        /// in progress, which makes MouseMove ignore movement.
        /// </summary>
        private Point? _dragStart;

        public double Left { get => (double)GetValue(LeftProperty); set => SetValue(LeftProperty, value); }
        public double Top { get => (double)GetValue(TopProperty); set => SetValue(TopProperty, value); }
        public string Caption { get => (string)GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }
        public string HelpText { get => (string)GetValue(HelpTextProperty); set => SetValue(HelpTextProperty, value); }
        public Visibility HelpButtonVisibility { get => (Visibility)GetValue(HelpButtonVisibilityProperty); set => SetValue(HelpButtonVisibilityProperty, value); }
        public string InfoText { get => (string)GetValue(InfoTextProperty); set => SetValue(InfoTextProperty, value); }
        public Visibility InfoTextVisibility { get => (Visibility)GetValue(InfoTextVisibilityProperty); set => SetValue(InfoTextVisibilityProperty, value); }
        public Brush WindowBackground { get => (Brush)GetValue(WindowBackgroundProperty); set => SetValue(WindowBackgroundProperty, value); }

        /// <summary>CenterOwner centres the window in its parent when shown.</summary>
        public WindowStartupLocation WindowStartupLocation { get; set; } = WindowStartupLocation.Manual;

        public event EventHandler Closed;

        public ChildWindow()
        {
            InitializeComponent();
        }

        private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var w = (ChildWindow)d;
            // The right and bottom margins stay 0. For example, Left 40 and Top 25 give a Margin
            // of (40,25,0,0).
            w.Margin = new Thickness(w.Left, w.Top, 0, 0);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Each part is wired only if the template has it under that name and type; a missing
            // part leaves that feature inactive.
            if (GetTemplateChild("PART_CloseButton") is ButtonBase close) close.Click += (s, e) => Close();
            if (GetTemplateChild("PART_HelpButton") is ButtonBase help) help.Click += (s, e) => MessageBox.Show(HelpText, Caption);
            if (GetTemplateChild("PART_Header") is FrameworkElement header)
            {
                // Capturing the mouse keeps move and release events going to the header even when
                // a fast drag leaves it.
                header.MouseLeftButtonDown += (s, e) => { _dragStart = e.GetPosition(this); header.CaptureMouse(); };
                header.MouseLeftButtonUp += (s, e) => { _dragStart = null; header.ReleaseMouseCapture(); };
                header.MouseMove += (s, e) =>
                {
                    if (_dragStart == null || e.LeftButton != MouseButtonState.Pressed) return;
                    // The window moves under the pointer, so each delta is measured against the
                    // original grab point. For example, grabbed at (10,5) with the pointer now at
                    // (14,3), the move is (4,-2), which puts the grab point back under the
                    // pointer.
                    Vector move = e.GetPosition(this) - _dragStart.Value;
                    Left += move.X;
                    Top += move.Y;
                };
            }
        }

        public void Show()
        {
            Visibility = Visibility.Visible;
            // Centring uses the parent's current ActualWidth and ActualHeight and this window's
            // Width and Height properties. For example, a 800x600 parent and a 300x200 window give
            // Left 250 and Top 200.
            if (WindowStartupLocation == WindowStartupLocation.CenterOwner && Parent is FrameworkElement owner)
            {
                Left = (owner.ActualWidth - Width) / 2;
                Top = (owner.ActualHeight - Height) / 2;
            }
        }

        public void Close()
        {
            // Closed fires after the window is hidden, with empty args. The window stays in its
            // parent and Show can display it again.
            Visibility = Visibility.Collapsed;
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
