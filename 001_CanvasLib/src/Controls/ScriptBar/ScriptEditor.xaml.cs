/*
 * A WPF control for editing one script expression, whose value lives in a ScriptEditorGasket.
 * SetGasket and UpdateScriptText load the gasket's ScriptValue into the CodeBox and keep a copy in
 * initialTextValue as the baseline. Focusing the box starts an edit session (IsEditProgress),
 * which shows the apply and discard buttons. Enter or apply writes changed text back to the gasket
 * through FinishEdit and ApplyChanges, while Escape or discard restores the baseline. Each text
 * change clears ValidatingErrors and restarts a 0.2 second timer that runs Validate, whose result
 * drives the border and tooltip through the property callback.
 */
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows;
using System;
using System.Windows.Input;
using SolmeNex.ExecuteAndValidateExpression;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CodeBoxControl;
using System.IO;
using CodeBoxControl.Decorations;
using SolmeNex.Core;
using CodeBoxControl.CodeAssistant;

namespace CanvasLib.Controls.ScriptBar
{
	/// <summary>
	/// Raised with empty arguments from the IsEditProgress setter each time it is assigned.
	/// </summary>
	public delegate void ScriptbarEventHandler(object sender, ScriptbarEventArgs e);

	/// <summary>
	/// Interaction logic for ScriptEditor.xaml
	/// </summary>
	public partial class ScriptEditor : UserControl	
	{
		/// <summary>
		/// Read by Validate, which skips validation when this is false unless forced. Setting it
		/// through the CLR property also updates the star-calc button; calling SetValue directly
		/// does not.
		/// </summary>
		public static readonly DependencyProperty IsEnableValidatingOnFlyProperty = DependencyProperty.Register(
	"IsEnableValidatingOnFly", typeof(bool), typeof(ScriptEditor), new UIPropertyMetadata(true));

		/// <summary>
		/// Holds the last validation message, or an empty string when there is none.
		/// ValidatingErrorsChangedCallback turns a change into border and tooltip updates.
		/// </summary>
		public static readonly DependencyProperty ValidatingErrorsProperty = DependencyProperty.Register(
	"ValidatingErrors", typeof(string), typeof(ScriptEditor), new UIPropertyMetadata("", ValidatingErrorsChangedCallback));

		/// <summary>
		/// The height used while IsExpanded is true; defaults to 100.
		/// </summary>
		public static readonly DependencyProperty ExpandedHeightProperty = DependencyProperty.Register(
	"ExpandedHeight", typeof(double), typeof(ScriptEditor), new PropertyMetadata(100.0));

		/// <summary>
		/// The modes accepted by SetCodeAssistant.
		/// </summary>
		public enum CodeAssistantTypes
        {
			None = 1,
			Default = 2,
			XSLT = 3
        }
        /// <summary>
        /// The element that had keyboard focus just before the text field took it. The
        /// LostKeyboardFocus handler gives focus back to it and then clears it.
        /// </summary>
        protected IInputElement _lastFocus;

		/// <summary>
		/// When true, the IsEditProgress setter returns at once, so the session flag, the apply and
		/// discard buttons and ScriptbarEvent all stay unchanged.
		/// </summary>
		public bool simpleEditorMode {get; set;}
		public event ScriptbarEventHandler ScriptbarEvent;

		public bool IsEnableValidatingOnFly 
		{
			get { return (bool)GetValue(IsEnableValidatingOnFlyProperty); }
			set 
			{ 
				SetValue(IsEnableValidatingOnFlyProperty, value); 
				// The star-calc button shows only while on-the-fly validation is on and the
				// current gasket, if there is one, allows star-calc validation.
				if(value==false || (m_Gasket!=null && m_Gasket.isStarCalcValidationEnabled==false))
					btn_star_calc.Visibility = System.Windows.Visibility.Collapsed;
				else
					btn_star_calc.Visibility = System.Windows.Visibility.Visible;
			}
		}

		public System.Windows.Controls.ListBox IntellisenseList = new System.Windows.Controls.ListBox();

		/// <summary>
		/// An empty error string restores the thin neutral border and removes the tooltip. Any
		/// other string gives a 2 px red border and shows the text as the tooltip. Borders change
		/// only while IsHighlightEnabled is true. SetGasket sets it to false, so after that only
		/// the tooltip reacts.
		/// </summary>
		private static void ValidatingErrorsChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ScriptEditor ucScriptBar = d as ScriptEditor;
			if (ucScriptBar == null) return;

			if (string.IsNullOrEmpty(ucScriptBar.ValidatingErrors))
			{
				if (ucScriptBar.IsHighlightEnabled == true)
				{
					ucScriptBar.TextField.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF9BABC2");
					ucScriptBar.TextField.BorderThickness = new Thickness(1, 1, 1, 1);
				}
				ucScriptBar.TextField.ToolTip = null;
			}
			else
			{
				if (ucScriptBar.IsHighlightEnabled == true)
				{
					ucScriptBar.TextField.BorderBrush = Brushes.Red;
					ucScriptBar.TextField.BorderThickness = new Thickness(2, 2, 2, 2);
				}
				ucScriptBar.TextField.ToolTip = ucScriptBar.ValidatingErrors;
			}
		}

		public string ValidatingErrors
		{
			get { return (string)GetValue(ValidatingErrorsProperty); }
			set { SetValue(ValidatingErrorsProperty, value); }
		}

		/// <summary>
		/// Shows or hides the apply and discard buttons. Hidden, not Collapsed, keeps their layout
		/// space. ScriptbarEvent fires on every assignment, even when the value is the same.
		/// </summary>
		public bool IsEditProgress
		{
			get { return _isEditProgress; }
			set 
			{
				if (simpleEditorMode == true)
					return;

				_isEditProgress = value;
				if (_isEditProgress == false)
				{
					btn_apply.Visibility = Visibility.Hidden;
					btn_discard.Visibility = Visibility.Hidden;
				}
				else
				{
					btn_apply.Visibility = Visibility.Visible;
					btn_discard.Visibility = Visibility.Visible;
				}
				if (ScriptbarEvent != null) ScriptbarEvent.Invoke(this, new ScriptbarEventArgs());
				CheckHeight();
			}
		}

		protected bool _isEditProgress = false;

		/// <summary>
		/// Replaced by SetGasket. Its owner, slotIdx and colIdx decide in Validate whether the text
		/// is checked at all.
		/// </summary>
		public ScriptEditorGasket m_Gasket = new ScriptEditorGasket();
		public bool IsHighlightEnabled = true;

		public CodeBoxControl.Decorations.DecorationScheme NoneDecorationScheme = new CodeBoxControl.Decorations.DecorationScheme();
		public CodeBoxControl.Decorations.DecorationScheme EagleMCDecorationScheme = DecorationSchemes.EagleMC;
		public CodeBoxControl.Decorations.DecorationScheme XmlDecorationScheme = DecorationSchemes.Xml;

		public CodeBoxControl.Decorations.DecorationScheme DecorationScheme
		{
			get { return TextField.DecorationScheme; }
			set { TextField.DecorationScheme = value; }
		}

		public List<string> ExtensionList
		{
			get { return TextField.ExtensionList; }
			set { TextField.ExtensionList = value; }
		}

		public System.Collections.Generic.Dictionary<string, FunctionDescription> FxExtensionList
		{
			get { return TextField.FxExtensionList; }
			set { TextField.FxExtensionList = value; }
		}

		/// <summary>
		/// Counts '\n'-separated pieces, so empty text gives 1 and "a\nb" gives 2.
		/// </summary>
		private long lineCount()
		{
			string[] s = TextField.Text.Split('\n');
			return s.Length;
		}

		/// <summary>
		/// Picks the decoration scheme in SetFormattedForTextField; SetGasket copies it from the
		/// gasket. Validate uses the gasket's own validationType instead.
		/// </summary>
		public SolmeNex.Core.ErrorsManager.ValidationTypes ValidationType = SolmeNex.Core.ErrorsManager.ValidationTypes.EagleMC;

		protected bool _isEditEnabled = true;
		public bool IsEditEnabled
		{
			get { return _isEditEnabled; }
			set 
			{ 
				_isEditEnabled = value;
				TextField.IsReadOnly = !_isEditEnabled;
			}
		}

		protected bool _isExpanded = false;
		/// <summary>
		/// The same-value guard matters: expanding twice would otherwise overwrite _storedHeight
		/// with the expanded height, and collapsing could never restore the original. The button
		/// arrow rotates 0 degrees when expanded and 180 when collapsed.
		/// </summary>
		public bool IsExpanded
		{
			get { return _isExpanded; }
			set
			{
				bool prevIsExpanded = this._isExpanded;
				if (prevIsExpanded == value)
					return;
				this._isExpanded = value;

				if (value == true)
				{
					_storedHeight = this.Height;
					this.Height = ExpandedHeight;
					buttonTransform.Angle = 0;
				}
				else
				{
					this.Height = _storedHeight;
					buttonTransform.Angle = 180;
				}
			}
		}

		public double ExpandedHeight
		{
			get { return (double)GetValue(ExpandedHeightProperty); }
			set { SetValue(ExpandedHeightProperty, value); }
		}

		private double _storedHeight;

		//Hack
		public string initialTextValue = "";
		/// <summary>
		/// Sets up the context menu: Cut, Copy and Paste when the XAML gave the field none, plus
		/// Quote/Unquote and Wrap/NoWrap items. It also wires the focus, keyboard, double-click and
		/// button handlers that run the edit session.
		/// </summary>
		public ScriptEditor()
		{
			InitializeComponent();

			TextField.DecorationScheme = EagleMCDecorationScheme;

			this.Loaded += new RoutedEventHandler(ScriptEditor_Loaded);
			ContextMenu cm = null;
			if (TextField.ContextMenu == null)
			{
				cm = new ContextMenu();
				MenuItem mi = new MenuItem();
				mi.Command = ApplicationCommands.Cut;
				cm.Items.Add(mi);

				mi = new MenuItem();
				mi.Command = ApplicationCommands.Copy;
				cm.Items.Add(mi);

				mi = new MenuItem();
				mi.Command = ApplicationCommands.Paste;
				cm.Items.Add(mi);
			}
			else
				cm = TextField.ContextMenu;
			MenuItem mi1 = new MenuItem();
			mi1.Header = "Quote/Unquote";
			mi1.Click += (sender, e) =>
			{
				// Toggles single quotes around the whole field text, escaping inner quotes as \'.
				// For example, a'b becomes 'a\'b', and 'it\'s' becomes it's.
				int selStart = TextField.SelectionStart;
				int selLen = TextField.SelectionLength;
				string sel = TextField.SelectedText;
				string text = TextField.Text;
				if (string.IsNullOrEmpty(text)) return;
				string textcur = text.Trim();
				bool needquote = false;
				// Text counts as quoted only when the trimmed text starts and ends with a quote.
				// If the inside then has a bare quote and no \', it is quoted again as a whole.
				// For example, 'a'b' becomes '\'a\'b\''.
				if (textcur.StartsWith("'") && textcur.EndsWith("'") && textcur.Length > 1)
                {
					// Check if it is simple quote
					string textcurInside = textcur.Substring(1, textcur.Length - 2);
					if (textcurInside.Contains("'") && !textcurInside.Contains("\\'"))
                    {
						// It is simple quoted string
						needquote = true;
                    }
					else
                    {
						text = textcurInside;
					}
                }
				else
					needquote = true;

				if (!needquote)
				{
					// Remove single quotes
					// Make selection positions start from the beginning of not quoted string
					int textStart = TextField.Text.IndexOf(text);

					text = text.Replace("\\'", "'");
					TextField.Text = text;

					if (string.IsNullOrEmpty(sel))
					{
						selLen = 0;
					}
					else
					{
						sel = sel.Replace("\\'", "'");
						selLen = sel.Length;
					}

					// A negative start means the caret was on the opening quote. The selection is
					// shortened by the same amount and pinned to 0.
					int newStart = selStart - textStart;
					if (newStart < 0)
					{
						// The cursor is inside beginning quote
						selLen = Math.Max(0, selLen + newStart);
						newStart = 0;
					}

					TextField.SelectionStart = newStart;
					TextField.SelectionLength = selLen;
				}
				else
				{
					// Add single quotes
					// Make selection positions start from the beginning of not quoted string
					text = "'" + text.Replace("'", "\\'") + "'";

					if (string.IsNullOrEmpty(sel))
					{
						selLen = 0;
					}
					else
					{
						sel = sel.Replace("'", "\\'");
						selLen = sel.Length;
					}

					TextField.Text = text;

					TextField.SelectionStart = selStart + 1;
					TextField.SelectionLength = selLen;
				}
			};
			cm.Items.Add(mi1);

			System.Windows.Controls.MenuItem menuItem = new System.Windows.Controls.MenuItem();
			menuItem.Header = "Wrap/NoWrap";
			// Flips between Wrap and NoWrap. TextField_ContextMenuOpening enables this item only
			// while the editor is expanded.
			menuItem.Click += (sender, e) =>
			{
				if (TextField.TextWrapping == TextWrapping.NoWrap)
					TextField.TextWrapping = TextWrapping.Wrap;
				else if (TextField.TextWrapping == TextWrapping.Wrap)
					TextField.TextWrapping = TextWrapping.NoWrap;
				TextField.SelectionLength = 0;
			};
			cm.Items.Add(menuItem);

			TextField.ContextMenu = cm;
			TextField.ContextMenuOpening += TextField_ContextMenuOpening;
			
			//First preview event to remeber last focused control
			//This is because when EditScriptBar focused drawingCanvas loses focus not sending LostKeyboardFocus event
			TextField.PreviewGotKeyboardFocus += (sender, e) =>
			{
				// Only a non-null focused element is remembered, so an earlier value survives when
				// nothing had focus.
				if (Keyboard.FocusedElement != null)
					_lastFocus = Keyboard.FocusedElement;
				// Entering the field starts an edit session. Selecting all makes the first
				// keystroke replace the whole expression.
				IsEditProgress = true;
				TextField.SelectAll();
			};

			// Picking an item from the field's tooltip list keeps the session active.
			TextField.ItemWasSelectedInToolTip += (sender, e) =>
			{
				IsEditProgress = true;
			};

			TextField.PreviewLostKeyboardFocus += (sender, e) =>
			{
				// Leaving the field while intellisense is off ends the session without writing the
				// text to the gasket. The typed text stays in the box until it is applied or
				// discarded.
				if (IsEditProgress==true && TextField.IntellisenseEnabled==false)
				{

					IsEditProgress = false;
					e.Handled = true;
				}
			};

			// Closing the tooltip keeps the session active.
			TextField.ToolTipClosing += (sender, e) =>
			{
				IsEditProgress = true;
			};

			TextField.LostKeyboardFocus += (sender, e) =>
			{
				// When focus moves into the field's own context menu, focus is not handed back.
				// Otherwise the previously focused element gets focus again after the current
				// render pass.
				ContextMenu contextMenu = FindParent<ContextMenu>(e.NewFocus as DependencyObject);
				if ((contextMenu != null && contextMenu == TextField.ContextMenu) || e.NewFocus == TextField.ContextMenu)
				{
					// See preview lost focus handler above
					e.Handled = true;
				}
				else if (_lastFocus != null)
				{
					Dispatcher.BeginInvoke(new Action(() =>
					{
						Keyboard.Focus(_lastFocus);
						_lastFocus = null;
					}), DispatcherPriority.Render);
				}
			};

			
			TextField.MouseDoubleClick += (sender, e) =>
			{
				// A double-click widens the selection to the first Immediate decoration range that
				// contains it. For example, a range 4..10 and a selection of 5..8 give
				// SelectionStart 4 with the range's length. Ranges of gray-brush decorations are
				// passed over.
				List<CodeBoxControl.Decorations.Decoration> decorations = TextField.DecorationScheme.BaseDecorations;
				if (decorations != null)
				{
					foreach (CodeBoxControl.Decorations.Decoration decoration in decorations)
					{
						if (decoration.DecorationType == EDecorationType.Immediate)
						{
							List<Pair> ranges = decoration.Ranges(TextField.Text);
							foreach (Pair pair in ranges)
							{
								SolidColorBrush test = decoration.Brush as SolidColorBrush;
								if (test != null && test.Color == Colors.Gray)
								{
									//left here to record that gray was chosen 
									continue;
								}
								else if (pair.Start <= TextField.SelectionStart && !(pair.End < TextField.SelectionStart + TextField.SelectionLength))
								{
									TextField.SelectionStart = pair.Start;
									TextField.SelectionLength = pair.Length;
									return;
								}
							}
						}
					}
				}
			};

			btn_star_calc.MouseLeftButtonDown += (sender, e) =>
			{
				// ShowEvaluateExpression applies the current text before the popup opens, and then
				// the session ends.
				ShowEvaluateExpression();
				IsEditProgress = false;
				RemoveKeyboardFocusFromMe();
			};

			btn_apply.MouseLeftButtonDown += (sender, e) =>
			{
				FinishEdit();
			};

			btn_discard.MouseLeftButtonDown += (sender, e) =>
			{
				// Restores the baseline text, then ends the session and drops keyboard focus.
				DiscardChanges();
				IsEditProgress = false;
				RemoveKeyboardFocusFromMe();
			};

			TextField.PreviewKeyDown += (sender, e) => {
				// Escape works like the discard button. Enter applies through FinishEdit.
				// Ctrl+Enter inserts a line break at the caret and leaves the caret after it, so a
				// caret at 5 with "\r\n" moves to 7.
				if (e.Key == Key.Escape)
				{
					DiscardChanges();
					IsEditProgress = false;
					e.Handled = true;
					RemoveKeyboardFocusFromMe();
				}
				else if (e.Key == Key.Return)
				{
					e.Handled = true;

					if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.Return)
					{
						int caretIndex = TextField.CaretIndex;
						TextField.Text = TextField.Text.Insert(caretIndex, Environment.NewLine);
						TextField.CaretIndex = caretIndex + Environment.NewLine.Length;
					}
					else
					{
						FinishEdit();
					}
				}
			};
		}

		/// <summary>
		/// Acts only while a session is in progress, so a second call without a new session does
		/// nothing.
		/// </summary>
		public void FinishEdit()
		{
			if(IsEditProgress == true)
			{ 
				ApplyChanges();
				IsEditProgress = false;
				RemoveKeyboardFocusFromMe();
			}
		}

		/// <summary>
		/// Menu items are found by the header string set in the constructor, so both places must
		/// keep the same text. Any exception while toggling is swallowed and the menu opens as is.
		/// </summary>
		private void TextField_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			try
            {
				CodeBox box = sender as CodeBox;
				if (box == null)
					return;
				ContextMenu cm = box.ContextMenu;
				if (cm == null)
					return;
				if (IsExpanded == false)
				{
					// Disable "Wrap / no wrap" menu item.
					foreach (var item in cm.Items)
					{
						if (item is System.Windows.Controls.MenuItem)
						{
							if ((item as System.Windows.Controls.MenuItem).Header.Equals("Wrap/NoWrap"))
							{
								(item as System.Windows.Controls.MenuItem).IsEnabled = false;
							}
						}
					}
				}
				else
                {
					// Enable "Wrap / no wrap" menu item.
					foreach (var item in cm.Items)
					{
						if (item is System.Windows.Controls.MenuItem)
						{
							if ((item as System.Windows.Controls.MenuItem).Header.Equals("Wrap/NoWrap"))
							{
								(item as System.Windows.Controls.MenuItem).IsEnabled = true;
							}
						}
					}
				}
			}
			catch
            { }
		}

		/// <summary>
		/// Walks visual parents recursively and returns the nearest ancestor of type T, not the
		/// child itself. It returns null when it reaches the root or the child is null.
		/// </summary>
		private T FindParent<T>(DependencyObject child) where T : DependencyObject
		{
			if (child == null) return null;

			DependencyObject parent = VisualTreeHelper.GetParent(child);
			if (parent != null && parent is T) return parent as T;

			return FindParent<T>(parent);
		}

		/// <summary>
		/// Clearing keyboard focus raises the field's LostKeyboardFocus handler, which hands focus
		/// back to _lastFocus.
		/// </summary>
		protected void RemoveKeyboardFocusFromMe()
		{
			Keyboard.ClearFocus();
		}

		/// <summary>
		/// Drops decoration, intellisense and function hints. SetFormattedForTextField can assign a
		/// decoration scheme again on the next text change.
		/// </summary>
		public void UnsetCodeAssistant()
		{
			TextField.DecorationScheme = this.NoneDecorationScheme;
			TextField.IntellisenseEnabled = false;
			TextField.FunctionHintEnabled = false;
        }

		/// <summary>
		/// Default changes nothing, and XSLT only swaps in the XSLT function helper.
		/// </summary>
		public void SetCodeAssistant(CodeAssistantTypes CAType)
        {
			if (CAType == CodeAssistantTypes.None)
            {
				UnsetCodeAssistant();
            }
			else if(CAType == CodeAssistantTypes.Default)
            {
				;//do nothing since we already set these at event level
            }
			else if(CAType == CodeAssistantTypes.XSLT)
			{
				TextField.Helper = new EagleXSLTFunctionHelper();
			}
		}

		//hack
		public void DiscardChanges()
		{
			TextBox tb = TextField;
			// Restores the text last loaded or applied and puts the caret at the start.
			tb.Text = initialTextValue;
			tb.Select(0, 0);
		}

		public void ShowEvaluateExpression()
		{
				// Applying first makes the gasket's ScriptValue match the box, so the popup starts
				// from the current text. OK copies the popup text back only into an enabled,
				// editable field. The gasket is not written until the next apply.
				ApplyChanges();

				string sc = m_Gasket.ScriptValue;
				System.Collections.Generic.List<string> extList = m_Gasket.GetSimpleExtensions();
				var edit = new ExecuteAndValidateExpWrapperWithFuncAndVarBoxes(m_Gasket.validationType, TextField.Helper, extList, sc);
				edit.GetOKButton().Click += (sender, e) =>
				{
					if (TextField.IsEnabled && TextField.IsReadOnly == false)
					{
						TextField.Text = edit.GetCodeBox().Text;
						TextField.CaretIndex = 0;
						Keyboard.Focus(TextField);
					}
				};
				PopupShowConfig psc = new PopupShowConfig { caption = "Evaluate expression", content = edit, initialHeight = 500, initialWidth = 750, isWithScroller = false, isResizable = true, isMovable = true };
				PopupGlobalChildWindow.Show(Utils.ActiveWindow as IWindowCanPopupGlobalChildWindow, psc);
		}

		public void ApplyChanges()
		{
			// The gasket is written only when the text differs from the last loaded or applied value.
			// Logical focus in the scope is cleared as well as keyboard focus.
			if (TextField.Text != initialTextValue)
			{
				// Updating the baseline here means a later discard restores the applied text, not
				// the text that was first loaded.
				m_Gasket.ScriptValue = TextField.Text;
				initialTextValue = TextField.Text;
			}
			var scope = FocusManager.GetFocusScope(TextField);
			FocusManager.SetFocusedElement(scope, null);

			RemoveKeyboardFocusFromMe();
		}

		public void StartEdit()
		{
			// Focusing is deferred to Render priority. The focus change then runs the
			// PreviewGotKeyboardFocus handler, which starts a session and selects all.
			Dispatcher.BeginInvoke(new Action(() => 
			{
				Keyboard.Focus(TextField);
			}), DispatcherPriority.Render);
		}

		void ScriptEditor_Loaded(object sender, RoutedEventArgs e)
		{
			//Add gear to button
			string b64 = "iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAGXRFWHRTb2Z0d2FyZQBBZG9iZSBJbWFnZVJlYWR5ccllPAAAARZJREFUeNpi/P//PwMlgBEIsImHQTEIrIJiDPDv3z+wCejYBIjXAbETEOtA2djUMYBcz4LFYCMg/gvEF4H4LRAH4fMCExYxLSB+BtVMECAb0AXE24FYHYjVoGw9KA3CMVB14ih8NH9ZAvFuKA3ix0HpCKg4KFyWALEbrjAwBWJQvN6B8hdB6UdADFJbC8SOyBrQDdAH4sdA/BpNXBCIWYG4AF8YiAKxKhBfw5ImaqGWCeMzQBOIeYD4NIgDTaHlQFwBxBZAzAbEYlC157DFSC007sWh/BwgvoEkD+ODsDeSJWBgCcRHgXgLgWjngWIGmAGgjPASygclnhQgfghK5kj4Lxr/P4wGAVDAGCILkpwbKc3OAAEGAOsaUbKinMktAAAAAElFTkSuQmCC";
			// Decodes the embedded PNG for the script button.
			var image = new System.Windows.Controls.Image();
			var bitmap = Convert.FromBase64String(b64);
			using (var stream = new System.IO.MemoryStream(bitmap, 0, bitmap.Length))
			{
				BitmapImage bi = new BitmapImage();
				bi.BeginInit();
				bi.StreamSource = stream;
				bi.CacheOption = BitmapCacheOption.OnLoad;
				bi.EndInit();
				image.Source = bi;
				image.Width = bi.PixelWidth;
				image.Height = bi.PixelHeight;

				// Shrinks one pixel of width at a time and keeps the aspect ratio until the width
				// is at most 16. For example, 32x24 gives a ratio of 0.75 and ends at 16x12.
				double ratio = bi.PixelHeight / (double)bi.PixelWidth;
				while (image.Width > 16)
				{
					image.Width = image.Width - 1;
					image.Height = image.Height - ratio;
				}
				image.Stretch = Stretch.Fill;
			}
			scriptButton.Content = image;

			// Reapplies the current gasket once the visual tree exists.
			SetGasket(m_Gasket);
		}

		/// <summary>
		/// This call used by sheet to update script editores's corrdinates
		/// </summary>
		public void UpdateScriptRowAndCol(int row, int col)
		{
			if (m_Gasket != null)
			{
				// Validate reads the row as slotIdx and the column as colIdx.
				m_Gasket.slotIdx = row;
				m_Gasket.colIdx = col;
			}
		}

		/// <summary>
		/// Loads a new value into the gasket, the baseline and the box together without touching
		/// the edit session. A later discard therefore returns to this value.
		/// </summary>
		public void UpdateScriptText(string value)
		{
			if (m_Gasket != null)
			{
				m_Gasket.ScriptValue = value;
				initialTextValue = value;
				setScriptText(value);
			}
		}

		protected TextBox setScriptText(string value)
		{
			string scriptCode;
			// A lone quote is kept untrimmed. Values starting with XSL# are kept as written.
			// Entity decoding is skipped entirely if any double-encoded entity such as &amp;amp;
			// is present. For example, "a &lt; b" becomes "a < b".
			if (value == "'")
			{
				//special case of just quote
				scriptCode = value;
			}
			else
			{ 
				scriptCode = value.Trim();
				if (!scriptCode.StartsWith("XSL#"))
                {
					if (!value.Contains("&amp;amp;") && !value.Contains("&lt;lt;") && !value.Contains("&gt;gt;") && !value.Contains("&quot;quot;") && !value.Contains("&apos;apos;"))
						scriptCode = scriptCode.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");
				}
			}
			// The decoration is chosen from the untrimmed, undecoded value, while the box shows
			// the trimmed and decoded text.
			SetFormattedForTextField(value);
			TextField.Text = scriptCode;
			return TextField;
		}

		/// <summary>
		/// Changes the gasket - data in the script editors
		/// </summary>
		/// <param name="gasket"></param>
		public void SetGasket(ScriptEditorGasket gasket)
		{
			// The order matters here. The session state is read before it is reset. A session
			// still open on the old owned gasket is applied to that old gasket before m_Gasket is
			// replaced. ValidationType is set before setScriptText, so the decoration matches the
			// new gasket.
			if (gasket == null)
				return;

			this.IsEditEnabled = gasket.isEditEnabled;
			searchBox.Text = "";
			
			TextField.ExtensionList = gasket.GetSimpleExtensions();

			TextField.FxExtensionList = gasket.GetFxExtensions();

			bool wasEditProgress = IsEditProgress;
			TextField.IsEnabled = false;
			IsEditProgress = false;

			IsEnableValidatingOnFly = true;
			IsHighlightEnabled = false;

			ValidationType = gasket.validationType;
			if (m_Gasket.owner != null && wasEditProgress)
				ApplyChanges();
			m_Gasket = gasket;
			initialTextValue = gasket.ScriptValue;
			setScriptText(gasket.ScriptValue);

			// The search box shows the owner's title, with "<C>" in front for conditions. The
			// field is enabled again only for an owner that is not read-only; with no owner it
			// stays disabled.
			if (gasket.owner != null)
			{
				string prefix = "";
				if (gasket.owner != null)
					prefix = gasket.owner.title;
				searchBox.Text = prefix;
				if (gasket.isCondition)
					searchBox.Text = "<C>" + prefix;

				TextField.IsEnabled = !gasket.owner.IsReadOnly;
			}
		}

		/// <summary>
		/// The debounce timer, created on the first text change and stopped on each tick before
		/// Validate runs.
		/// </summary>
		private DispatcherTimer dt;
		private void DtOnTick(object sender, EventArgs args)
		{
			dt.Stop();
			Validate();
		}

		public void Validate(bool forced = false)
		{
			// ignore ends up true when this gasket's slot or column is not an expression editor
			// for its owner type. In that case no expression is checked and any error is cleared.
			bool ignore = false;
			if (m_Gasket.owner is ShapeGrid)
			{
				if (m_Gasket.colIdx != 1 && m_Gasket.colIdx != 10 && m_Gasket.colIdx != 11) //filter and trigger
					ignore = true;
			}
			else if (m_Gasket.owner is ShapeGridLookup)
			{
				if ((m_Gasket.owner.type == EShapeTypes.SubType.xTranslatorSplitString && m_Gasket.slotIdx != 0)	//no input slot
					|| (m_Gasket.owner.type == EShapeTypes.SubType.xXSLTDBLookup_SQL && m_Gasket.slotIdx < 2)		//slot 0 and 1 are not editors
					|| (m_Gasket.owner.type == EShapeTypes.SubType.xTranslatorParameter)
					|| (m_Gasket.owner.type == EShapeTypes.SubType.xTranslatorProcessInStream))
					ignore = true;
			}
			else if (m_Gasket.owner is ShapeXSLTEditCheck)
			{
				// A slot is validated only when its index is in range, it is marked as an
				// expression, and its type is not xSwitch.
				if (!(m_Gasket.slotIdx >= 0 && ShapeXSLTEditCheck.shape_def.InSlots.Count > m_Gasket.slotIdx && ShapeXSLTEditCheck.shape_def.InSlots[m_Gasket.slotIdx].IsExpression) || ShapeXSLTEditCheck.shape_def.InSlots[m_Gasket.slotIdx].type == ShapeSpecial.ShapeSpecialSlotDef.SlotType.xSwitch)
					ignore = true;
			}
			else if (m_Gasket.owner is ShapeEditCheck)
			{
				if (!(m_Gasket.slotIdx >= 0 && ShapeEditCheck.shape_def.InSlots.Count > m_Gasket.slotIdx && ShapeEditCheck.shape_def.InSlots[m_Gasket.slotIdx].IsExpression) || ShapeEditCheck.shape_def.InSlots[m_Gasket.slotIdx].type == ShapeSpecial.ShapeSpecialSlotDef.SlotType.xSwitch)
					ignore = true;
			}
			else if (m_Gasket.owner is ShapeRaiseException)
			{
				if (!(m_Gasket.slotIdx >= 0 && ShapeRaiseException.shape_def.InSlots.Count > m_Gasket.slotIdx && ShapeRaiseException.shape_def.InSlots[m_Gasket.slotIdx].IsExpression) || ShapeRaiseException.shape_def.InSlots[m_Gasket.slotIdx].type == ShapeSpecial.ShapeSpecialSlotDef.SlotType.xSwitch)
					ignore = true;
			}
			else if ( m_Gasket.owner is ShapeSpecial 
				&& ((ShapeSpecial)m_Gasket.owner).Def != null)
			{
				if (!(m_Gasket.slotIdx >= 0 && ((ShapeSpecial)m_Gasket.owner).Def.InSlots.Count > m_Gasket.slotIdx && ((ShapeSpecial)m_Gasket.owner).Def.InSlots[m_Gasket.slotIdx].IsExpression) || ((ShapeSpecial)m_Gasket.owner).Def.InSlots[m_Gasket.slotIdx].type == ShapeSpecial.ShapeSpecialSlotDef.SlotType.xSwitch)
					ignore = true;
			}

			// Any gasket with a column index other than -1 is validated only in columns 1, 10 and
			// 11, whatever its owner type.
			if(m_Gasket.colIdx != -1 ) //not title
			{ 
			   if ( m_Gasket.colIdx != 1 && m_Gasket.colIdx != 10 && m_Gasket.colIdx != 11)
					ignore = true;
			}

			// forced overrides only the on-the-fly switch, never ignore. For example, forced true
			// with ignore true still clears the errors and returns.
			if (!IsEnableValidatingOnFly && !forced || ignore == true)
			{
				ValidatingErrors = "";
				return;
			}

			string sc = TextField.Text;
			string comment = "";
			string contextContentPath = "";
			string Errors = "";

			SolmeNex.Interfaces.IWorkSheet  ws = null;
			if(m_Gasket.owner != null)
				ws = (m_Gasket.owner.ctx as CanvasLib.CanvasObject.DrawingCanvas).GetWorksheet();

			// The validator reports problems through the Errors ref string; an empty result means
			// valid.
			ErrorsManager.ValidateExpression(sc, comment, ref contextContentPath, ref Errors, m_Gasket.validationType, ws!=null?ws.GetValidationId():null);
			if (string.IsNullOrEmpty(Errors) == false)
			{
				ValidatingErrors = Errors;
				return;
			}
			else
			{
				ValidatingErrors = "";
			}
		}

		private void TextField_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Errors are cleared at once, so a stale message does not linger while the user types.
			ValidatingErrors = "";

			TextBox tBox = TextField;
			if (tBox.Text != "")
			{
				string str = tBox.Text;
				SetFormattedForTextField(str);

				if (str.EndsWith("\r\n"))
					str = str.Substring(0, str.LastIndexOf("\r"));
			}
			CheckHeight();
   
			//debounced
			if (dt == null)
			{
				dt = new DispatcherTimer();
				dt.Tick += DtOnTick;
			}

			//reset timer
			if (dt.IsEnabled)
			{
				dt.Interval = TimeSpan.FromSeconds(0.2);
			}
			else
			{
				dt.Interval = TimeSpan.FromSeconds(0.2);
				dt.Start();
			}
		}

		private void SetFormattedForTextField(string expression)
		{
			// Values starting with XSL# get the XML scheme and wrapping. Otherwise, Nothing and
			// EagleMC validation types get no decoration and all other types get
			// EagleMCDecorationScheme. Wrapping is kept only when it is already on and the editor
			// is expanded; every other case forces NoWrap.
			if (expression.StartsWith("XSL#"))
			{
				TextField.DecorationScheme = XmlDecorationScheme;
				TextField.TextWrapping = TextWrapping.Wrap;
			}
			else
			{
				if (ValidationType == ErrorsManager.ValidationTypes.Nothing || ValidationType == ErrorsManager.ValidationTypes.EagleMC)
					TextField.DecorationScheme = NoneDecorationScheme;
				else
					TextField.DecorationScheme = EagleMCDecorationScheme;

				if (TextField.TextWrapping == TextWrapping.Wrap && IsExpanded) return;
				TextField.TextWrapping = TextWrapping.NoWrap;
			}
		}
		
		private void CheckHeight()
		{
		}

		public void PasteVar(string var)
		{
			TextBox tb = TextField;
			// Inserts var over the current selection and leaves the caret just after it. For
			// example, "a+b" with "b" selected and var "x" becomes "a+x" with the caret at 3.
			// Nothing happens for empty text, an empty var, or an owner with no inSlotAreas.
			if(tb.Text != "" )
			if (string.IsNullOrEmpty(var) == false)
			{
				if(m_Gasket != null && m_Gasket.owner != null)
				if (m_Gasket.owner != null)
					if (m_Gasket.owner.inSlotAreas.Count == 0)
						return;

				tb.SelectedText = var;
				tb.Select(tb.SelectionStart + tb.SelectionLength, 0);
			}
		}

		private void expandcollapse()
		{
		}
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Reformatting after the toggle forces NoWrap when collapsing, matching the menu item,
			// which is disabled in that state.
			IsExpanded = !IsExpanded;
			SetFormattedForTextField(TextField.Text);
		}

		/// <summary>
		/// handler for small play button on the right of editor
		/// </summary>
		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
			// Intellisense opens only for a gasket with an owner while editing is allowed.
			if (m_Gasket.owner != null)
			{
				if (IsEditEnabled == false)
					return;
				else
					TextField.ShowIntellisense(true, true);
			}
		}

		private void TextField_Loaded(object sender, RoutedEventArgs e)
		{

		}
	}
}
