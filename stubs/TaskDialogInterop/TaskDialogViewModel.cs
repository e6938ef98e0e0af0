// Stand-in for the outside TaskDialogInterop library: an open task dialog, a plain WPF window built
// from TaskDialogOptions. While it is open a timer calls the options' callback (when
// EnableCallbackTimer is set); the callback closes it by returning true after marking the tick handled
// (setting any notification other than Timer), or by setting ButtonClicked.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace TaskDialogInterop
{
    public class TaskDialogViewModel : IActiveTaskDialog
    {
        private class ButtonCommand : ICommand
        {
            private readonly Action<object> _run;
            public ButtonCommand(Action<object> run) { _run = run; }
            public event EventHandler CanExecuteChanged { add { } remove { } }
            public bool CanExecute(object parameter) => true;
            public void Execute(object parameter) => _run(parameter);
        }

        private readonly TaskDialogOptions _options;
        private readonly Window _window;
        private readonly TextBlock _instruction = new TextBlock { FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap };
        private readonly TextBlock _content = new TextBlock { TextWrapping = TextWrapping.Wrap };
        private readonly TextBlock _expanded = new TextBlock { TextWrapping = TextWrapping.Wrap };
        private readonly ProgressBar _progress = new ProgressBar { Height = 16, Minimum = 0, Maximum = 100 };
        private readonly CheckBox _verification = new CheckBox();
        private readonly DateTime _shown = DateTime.Now;
        private DispatcherTimer _timer;
        private Exception _callbackError;
        private bool _closing;

        public TaskDialogResult Result { get; } = new TaskDialogResult();

        /// <summary>Closes the dialog as if the button with this id (see VistaTaskDialogNotificationArgs.ButtonId) was pressed.</summary>
        public ICommand NormalButtonCommand { get; }

        public TaskDialogViewModel(TaskDialogOptions options)
        {
            _options = options;
            NormalButtonCommand = new ButtonCommand(id => OnButton(Convert.ToInt32(id)));
            var panel = new StackPanel { Margin = new Thickness(12) };
            _instruction.Text = options.MainInstruction;
            // The main icon appears only as a text prefix such as "Warning: " before the content,
            // unlike the library, which shows it as an icon.
            _content.Text = (options.MainIcon == VistaTaskDialogIcon.None ? "" : options.MainIcon + ": ") + options.Content;
            _expanded.Text = options.ExpandedInfo;
            panel.Children.Add(_instruction);
            panel.Children.Add(_content);
            if (!string.IsNullOrEmpty(options.ExpandedInfo))
                panel.Children.Add(new Expander { Header = "Details", Content = _expanded, IsExpanded = options.ExpandedByDefault });
            _progress.IsIndeterminate = options.ShowMarqueeProgressBar;
            if (options.ShowProgressBar || options.ShowMarqueeProgressBar) panel.Children.Add(_progress);
            if (!string.IsNullOrEmpty(options.VerificationText))
            {
                _verification.Content = options.VerificationText;
                panel.Children.Add(_verification);
            }
            var buttons = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Right };
            for (int i = 0; options.CustomButtons != null && i < options.CustomButtons.Length; i++)
                AddButton(buttons, options.CustomButtons[i], 500 + i);
            switch (options.CommonButtons)
            {
                case TaskDialogCommonButtons.OK: AddButton(buttons, "_OK", 1); break;
                case TaskDialogCommonButtons.OKCancel: AddButton(buttons, "_OK", 1); AddButton(buttons, "_Cancel", 2); break;
                case TaskDialogCommonButtons.YesNo: AddButton(buttons, "_Yes", 6); AddButton(buttons, "_No", 7); break;
                case TaskDialogCommonButtons.YesNoCancel: AddButton(buttons, "_Yes", 6); AddButton(buttons, "_No", 7); AddButton(buttons, "_Cancel", 2); break;
                case TaskDialogCommonButtons.Close: AddButton(buttons, "_Close", 8); break;
            }
            if (buttons.Children.Count == 0 && !options.EnableCallbackTimer) AddButton(buttons, "_OK", 1);
            panel.Children.Add(buttons);
            _window = new Window
            {
                Title = options.Title,
                Content = panel,
                SizeToContent = SizeToContent.WidthAndHeight,
                MaxWidth = 640,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = options.Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen
            };
            if (options.Owner != null && options.Owner.IsLoaded) _window.Owner = options.Owner;
            _window.Loaded += (s, e) => OnLoaded();
            _window.Closing += (s, e) => e.Cancel = !_closing && !options.AllowDialogCancellation;
            _window.Closed += (s, e) => { _timer?.Stop(); Notify(VistaTaskDialogNotification.Destroyed, 0); };
        }

        private void AddButton(Panel panel, string text, int id)
        {
            var b = new Button { Content = text.Replace('&', '_').Trim(), Margin = new Thickness(4), MinWidth = 75 };
            b.Click += (s, e) => OnButton(id);
            panel.Children.Add(b);
        }

        /// <summary>Shows the dialog and returns when it closes; an exception thrown by the callback closes it and is thrown again here.</summary>
        public TaskDialogResult ShowDialog()
        {
            _window.ShowDialog();
            if (_callbackError != null) throw _callbackError;
            Result.VerificationChecked = _verification.IsChecked;
            return Result;
        }

        private void OnLoaded()
        {
            Notify(VistaTaskDialogNotification.Created, 0);
            if (!_options.EnableCallbackTimer) return;
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
            _timer.Tick += (s, e) =>
            {
                // This differs from the native task dialog, where a callback returning true on a
                // timer tick resets the tick count. Here a true return closes the dialog, using
                // the ButtonId the callback left in args, but only if the callback also changed
                // args.Notification away from Timer. Setting it to ButtonClicked closes the dialog
                // whatever the callback returns. Otherwise the tick is ignored.
                var args = Notify(VistaTaskDialogNotification.Timer, 0, out bool handled);
                if (args != null && (args.Notification == VistaTaskDialogNotification.ButtonClicked
                    || handled && args.Notification != VistaTaskDialogNotification.Timer))
                    Close(args.ButtonId);
            };
            _timer.Start();
        }

        private void OnButton(int id)
        {
            // A callback that returns true for a click keeps the dialog open.
            Notify(VistaTaskDialogNotification.ButtonClicked, id, out bool keepOpen);
            if (!keepOpen) Close(id);
        }

        private VistaTaskDialogNotificationArgs Notify(VistaTaskDialogNotification notification, int buttonId)
            => Notify(notification, buttonId, out _);

        private VistaTaskDialogNotificationArgs Notify(VistaTaskDialogNotification notification, int buttonId, out bool returned)
        {
            returned = false;
            if (_options.Callback == null) return null;
            // TimerTickCount is measured from construction and never reset by the callback's
            // return value, so it keeps growing while the dialog is open.
            var args = new VistaTaskDialogNotificationArgs
            {
                Notification = notification,
                Config = _options,
                ButtonId = buttonId,
                TimerTickCount = (int)(DateTime.Now - _shown).TotalMilliseconds
            };
            try
            {
                returned = _options.Callback(this, args, _options.CallbackData);
            }
            catch (Exception e)
            {
                _callbackError = e;
                Close(0);
            }
            return args;
        }

        private void Close(int buttonId)
        {
            if (_closing) return;
            _closing = true;
            _timer?.Stop();
            if (buttonId >= 500) Result.CustomButtonResult = buttonId - 500;
            Result.Result = buttonId == 1 ? TaskDialogSimpleResult.Ok : buttonId == 2 ? TaskDialogSimpleResult.Cancel
                : buttonId == 6 ? TaskDialogSimpleResult.Yes : buttonId == 7 ? TaskDialogSimpleResult.No
                : buttonId == 8 ? TaskDialogSimpleResult.Close : TaskDialogSimpleResult.None;
            _window.Dispatcher.BeginInvoke(new Action(_window.Close));
        }

        private void Ui(Action action) => _window.Dispatcher.Invoke(action);

        public void SetWindowTitle(string title) => Ui(() => _window.Title = title);
        public void SetMainInstruction(string text) => Ui(() => _instruction.Text = text);
        public void SetContent(string text) => Ui(() => _content.Text = text);
        public void SetExpandedInformation(string text) => Ui(() => _expanded.Text = text);
        public void SetProgressBarPosition(int position) => Ui(() => _progress.Value = position);
        public void SetProgressBarRange(int minimum, int maximum) => Ui(() => { _progress.Minimum = minimum; _progress.Maximum = maximum; });
        /// <summary>
        /// The speed argument is ignored, since WPF's ProgressBar has no marquee speed, whereas the
        /// native dialog's marquee takes one.
        /// </summary>
        public void SetProgressBarMarquee(bool marquee, int speed) => Ui(() => _progress.IsIndeterminate = marquee);
    }
}
