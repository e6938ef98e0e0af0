/*
 * Holds window settings and copies them onto a WPF Window in ApplyOptions. It sizes the window
 * from the owner or from absolute values, derives size limits from UserControl content, and wires
 * Escape-to-close and a close callback. ApplyOptions reads Owner and Content, so both should be
 * assigned before it is called.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RegressionTool.Components.Helpers
{
    public sealed class WindowOptions
    {
        public string Title { get; set; } = string.Empty;
        public SizeTypeEnum SizeType { get; set; } = SizeTypeEnum.OwnerRelative;
        public ResizeMode ResizeMode { get; set; } = ResizeMode.CanResize;
        public SizeToContent SizeToContent { get; set; } = SizeToContent.Manual;
        public WindowStartupLocation StartupLocation { get; set; } = WindowStartupLocation.CenterScreen;
        /// <summary>
        /// Fractions of the owner's size where the dimension is relative (both under OwnerRelative,
        /// Height under AbsoluteWidth, Width under AbsoluteHeight), and device-independent units
        /// otherwise; e.g. OwnerRelative with a 1000x800 owner gives 500 wide and 560 high.
        /// </summary>
        public double Width { get; set; } = 0.5;
        public double Height { get; set; } = 0.7;
        /// <summary>
        /// Fallbacks, used only when the content is a UserControl with no positive MinWidth or
        /// MinHeight of its own.
        /// </summary>
        public double MinWidth { get; set; } = 200;
        public double MinHeight { get; set; } = 200;
        public Action ClosedHandler { get; set; }

        public bool CloseByEsc { get; set; } = true;

        public WindowOptions()
        {
        }

        public void ApplyOptions(Window win)
        {
            win.Title = Title;
            win.WindowStartupLocation = StartupLocation;
            win.ResizeMode = System.Windows.ResizeMode.CanResize;
            win.SizeToContent = SizeToContent;
            // Size is set only for manual sizing; otherwise SizeToContent governs. Under
            // OwnerRelative, a window without an owner keeps its existing size.
            if (SizeToContent == SizeToContent.Manual)
            {
                switch (SizeType)
                {
                    case SizeTypeEnum.Absolute:
                        win.Height = Height;
                        win.Width = Width;
                        break;

                    case SizeTypeEnum.AbsoluteWidth:
                        win.Height = win.Owner.Height * Height;
                        win.Width = Width;
                        break;

                    case SizeTypeEnum.AbsoluteHeight:
                        win.Height = Height;
                        win.Width = win.Owner.Width * Width;
                        break;

                    case SizeTypeEnum.OwnerRelative:
                        if (win.Owner != null)
                        {
                            win.Height = win.Owner.Height * Height;
                            win.Width = win.Owner.Width * Width;
                        }
                        break;
                }
            }
            if (win.Content != null && win.Content is UserControl)
            {
                var final = win.Content as UserControl;

                // Content limits are widened by 35 in height and 20 in width; e.g. a control with
                // MinHeight 300 gives a window MinHeight of 335. Max limits are copied only when
                // positive.
                win.MinHeight = final.MinHeight > 0 ? final.MinHeight + 35 : MinHeight;
                win.MinWidth = final.MinWidth > 0 ? final.MinWidth + 20 : MinWidth;
                if (final.MaxHeight > 0)
                {
                    win.MaxHeight = final.MaxHeight + 35;
                }
                if (final.MaxWidth > 0)
                {
                    win.MaxWidth = final.MaxWidth + 20;
                }
            }

            if (CloseByEsc)
            {
                // Each call to ApplyOptions attaches another handler to the same window.
                win.KeyDown += (object sender, KeyEventArgs e) =>
                {
                    if (e.Key == System.Windows.Input.Key.Escape)
                    {
                        win.Close();
                        e.Handled = true;
                    }
                };
            }

            if (ClosedHandler != null)
            {
                // ClosedHandler is read again when the window closes, so a replacement assigned
                // after ApplyOptions is the one called.
                win.Closed += (object s, EventArgs e) => ClosedHandler();
            }
        }

        /// <summary>
        /// Chooses which of Width and Height are absolute and which are fractions of the owner's
        /// size; it is read only when SizeToContent is Manual.
        /// </summary>
        public enum SizeTypeEnum
        {
            Absolute,
            AbsoluteWidth,
            AbsoluteHeight,
            OwnerRelative
        }
    }
}
