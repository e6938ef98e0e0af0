/*
 * Keeps one shared registry that maps each window UID to up to two popup child windows: key 0
 * holds the one with a scroller, key 1 the one without. Every public show overload ends in the
 * long Show. That method creates the registry on first use. When the registry has no popup for
 * that UID and scroller choice, it creates one and hands it to the window through
 * AddPopupChildWindow. It then hooks a self-removing handler on the child window's Closed event
 * that forwards to the static Closed event, and shows the popup. Failures are reported through
 * Utils.ReportException and returned as false rather than thrown. Destruct drops the registry, so
 * the next Show starts a new one.
 */
using System;
using System.Collections.Generic;

namespace SolmeNex.Core
{
	public static class PopupGlobalChildWindow
	{
		#region Constants and Member Variable Declarations and Properties

		/// <summary>
		/// The outer key is the window UID; the inner key is 0 with scroller, 1 without. Null until
		/// the first Show or CreateGlobalPopupWnd, and again after Destruct.
		/// </summary>
		private static Dictionary<string, Dictionary<int, PopupChildWindow>> gDicPopupChildWnd;
		#endregion

		#region Event Handling

		/// <summary>
		/// Static, so subscribers hear closes from every window. The sender is the popup found in
		/// the registry at close time, or null if none is found.
		/// </summary>
		public static event EventHandler Closed;
		#endregion

		#region Public Methods

		public static bool ShowFixedSize(IWindowCanPopupGlobalChildWindow windowToShowPopupWnd, string caption = "", object content = null, int initialWidth = -1, int initialHeight = -1, bool isResizable = true, bool isAlwaysInCenter = true, bool isMovable = false, bool isWithScroller = true)
		{
			// Pixel sizes only: both percent sizes go as -1, and no background, information or
			// help text is passed.
			return Show(windowToShowPopupWnd,
							caption,
							content,
							isWithScroller,
							initialWidth,
							initialHeight,
							-1,
							-1,
							isResizable,
							isAlwaysInCenter,
							isMovable);
		}
		public static bool ShowPercentSize(IWindowCanPopupGlobalChildWindow windowToShowPopupWnd, string caption = "", object content = null, double widthByParentPercent = -1, double heightByParentPercent = -1, bool isWithScroller = true)
		{
			// Percent sizes only: both pixel sizes go as -1, and the popup is fixed as not
			// resizable, centered and not movable.
			return Show(windowToShowPopupWnd,
							caption,
							content,
							isWithScroller,
							-1,
							-1,
							widthByParentPercent,
							heightByParentPercent,
							false,
							true,
							false);
		}
		public static bool Show(IWindowCanPopupGlobalChildWindow windowToShowPopupWnd, PopupShowConfig showConfig)
		{
			// showConfig must not be null. Its field defaults equal the defaults of the parameter
			// overload below.
			bool bOk = Show(windowToShowPopupWnd,
							showConfig.caption,
							showConfig.content,
							showConfig.isWithScroller,
							showConfig.initialWidth,
							showConfig.initialHeight,
							showConfig.widthByParentPercent,
							showConfig.heightByParentPercent,
							showConfig.isResizable,
							showConfig.isAlwaysInCenter,
							showConfig.isMovable,
							showConfig.backgroundWindowColor,
							showConfig.informationText,
							showConfig.helpText);
			return bOk;
		}
		public static bool Show(IWindowCanPopupGlobalChildWindow windowToShowPopupWnd, string caption = "", object content = null, bool isWithScroller = true, int initialWidth = -1, int initialHeight = -1, double widthByParentPercent = -1, double heightByParentPercent = -1, bool isResizable = false, bool isAlwaysInCenter = false, bool isMovable = true, string background = "", string infoText = "", string helpText = "")
		{
			bool bOk = true;

			if (gDicPopupChildWnd == null)
				Init_gDicPopupChildWnd();

			if (windowToShowPopupWnd != null)
			{
				string windowUID = windowToShowPopupWnd.GetWindowUID();
				if ((windowUID != null) && (windowUID.Length > 0))
				{
					bool popupWndAlreadyAddOk = true;
					// The check looks only at the registry. So Show creates a popup and adds it to
					// the window only when no entry exists for this UID and scroller choice.
					if (!IsPopupChildWindowAddToWindow(windowUID, isWithScroller))
						popupWndAlreadyAddOk = windowToShowPopupWnd.AddPopupChildWindow(CreateGlobalPopupWnd(windowUID, isWithScroller));

					if (popupWndAlreadyAddOk)
					{
						PopupChildWindow popupChildWnd = GetPopupChildWindowInstance(windowUID, isWithScroller);
						if (popupChildWnd != null)
						{
							if (popupChildWnd.GetChildWindow() != null)
							{
								// Declared as null first so the lambda can refer to itself and
								// unsubscribe, making each subscription fire once.
								EventHandler closed = null;
								closed = (s, e) =>
								{
									// Looked up again at close time rather than captured; the
									// static Closed event is raised even if this lookup gives
									// null.
									PopupChildWindow popWndClose = GetPopupChildWindowInstance(windowUID, isWithScroller);
									if (popWndClose != null && popWndClose.GetChildWindow() != null)
										popWndClose.GetChildWindow().Closed -= closed;
									if (Closed != null)
										Closed(popWndClose, new EventArgs());
								};
								popupChildWnd.GetChildWindow().Closed += closed;
							}
							// Runs even when GetChildWindow is null, in which case no close
							// handler was attached.
							popupChildWnd.Show(caption, content, initialWidth, initialHeight, widthByParentPercent, heightByParentPercent, isResizable, isAlwaysInCenter, isMovable, background, infoText, helpText);
						}
					}
					else
					{
						Utils.ReportException(new Exception("Can't add to window popup child window"), null);
						bOk = false;
					}
				}
				else
				{
					Utils.ReportException(new Exception("Can not get correctly UID of window"), null);
					bOk = false;
				}
			}
			else
			{
				Utils.ReportException(new Exception("Trying to show popup wnd in null Window"), null);
				bOk = false;
			}

			return bOk;
		}
		public static void Close(IWindowCanPopupGlobalChildWindow windowToShowPopupWnd)
		{
			// Closes whichever popup of this window is visible, preferring the one with scroller.
			// Nothing happens when none is visible.
			PopupChildWindow popupChildWnd = GetOpenPopupWindow(windowToShowPopupWnd);
			if (popupChildWnd != null)
			{
				popupChildWnd.Close();
			}
		}

		/// <summary>
		/// True only when the registry holds an entry for this UID and key; the window itself is
		/// not asked.
		/// </summary>
		public static bool IsPopupChildWindowAddToWindow(string windowUID, bool isWithScroller)
		{
			bool bOk = false;

			Dictionary<int, PopupChildWindow> dicAllPopupChildWd = GetAllPopupChildWindowsInstance(windowUID);
			if (dicAllPopupChildWd != null)
			{

				int key = 0;
				if (!isWithScroller)
					key = 1;
				bOk = dicAllPopupChildWd.ContainsKey(key);
			}

			return bOk;
		}

		public static PopupChildWindow GetOpenPopupWindow(IWindowCanPopupGlobalChildWindow windowToShowPopupWnd)
		{
			PopupChildWindow popupChildWnd = null;

			// GetInstance with true reads key 0 and with false reads key 1. Key 0 is checked
			// first, so it wins when both popups are visible.
			PopupChildWindow popupChildWndWithoutScroller = GetInstance(windowToShowPopupWnd, true);
			PopupChildWindow popupChildWndWithScroller = GetInstance(windowToShowPopupWnd, false);

			if (popupChildWndWithoutScroller != null && popupChildWndWithoutScroller.IsVisibleChildPopupWnd)
				popupChildWnd = popupChildWndWithoutScroller;
			else if (popupChildWndWithScroller != null && popupChildWndWithScroller.IsVisibleChildPopupWnd)
				popupChildWnd = popupChildWndWithScroller;

			return popupChildWnd;
		}
		public static PopupChildWindow GetInstance(string windowUID, bool isPopupWithScroller = true)
		{
			return GetPopupChildWindowInstance(windowUID, isPopupWithScroller);
		}

		/// <summary>
		/// windowToShowPopupWnd must not be null. With createIfDoesntExist, the new popup is only
		/// registered and is not handed to AddPopupChildWindow here.
		/// </summary>
		public static PopupChildWindow GetInstance(IWindowCanPopupGlobalChildWindow windowToShowPopupWnd, bool isPopupWithScroller = true, bool createIfDoesntExist = false)
		{
			PopupChildWindow popupChildWnd = GetPopupChildWindowInstance(windowToShowPopupWnd.GetWindowUID(), isPopupWithScroller);
			if (createIfDoesntExist && popupChildWnd == null)
				popupChildWnd = CreateGlobalPopupWnd(windowToShowPopupWnd.GetWindowUID(), isPopupWithScroller);
			return popupChildWnd;
		}

		/// <summary>
		/// Drops the registry only. Popups already added to windows, handlers on their child
		/// windows and subscribers of Closed stay in place. The next Show or CreateGlobalPopupWnd
		/// starts an empty registry.
		/// </summary>
		public static bool Destruct()
		{
			gDicPopupChildWnd = null;

			return true;
		}
		#endregion

		#region Private Methods

		private static Dictionary<int, PopupChildWindow> GetAllPopupChildWindowsInstance(string windowUID)
		{
			Dictionary<int, PopupChildWindow> dicAllPopupChildWnd = null;
			if (gDicPopupChildWnd != null)
			{
				// A null windowUID makes TryGetValue throw ArgumentNullException once the registry
				// exists. Show screens out null and empty UIDs before reaching here.
				if (!gDicPopupChildWnd.TryGetValue(windowUID, out dicAllPopupChildWnd))
					dicAllPopupChildWnd = null;
			}
			return dicAllPopupChildWnd;
		}

		private static PopupChildWindow GetOpenPopupChildWindowInstance(string windowUID)
		{
			PopupChildWindow popupChildWnd = null;

			Dictionary<int, PopupChildWindow> dicAllPopupChildWd = GetAllPopupChildWindowsInstance(windowUID);
			if (dicAllPopupChildWd != null)
			{
				// The indexer throws KeyNotFoundException unless both keys 0 and 1 exist, which
				// holds only once both scroller variants were created for this UID.
				if (dicAllPopupChildWd[0] != null && dicAllPopupChildWd[0].IsVisible)
					popupChildWnd = dicAllPopupChildWd[0];
				else if (dicAllPopupChildWd[1] != null && dicAllPopupChildWd[1].IsVisible)
					popupChildWnd = dicAllPopupChildWd[1];

			}
			return popupChildWnd;
		}
		private static PopupChildWindow GetPopupChildWindowInstance(string windowUID, bool isWithScroller)
		{
			PopupChildWindow popupChildWnd = null; 

			Dictionary<int, PopupChildWindow> dicAllPopupChildWd = GetAllPopupChildWindowsInstance(windowUID);
			if (dicAllPopupChildWd != null)
			{
				int key = 0;
				if (!isWithScroller)
					key = 1;
				if (!dicAllPopupChildWd.TryGetValue(key, out popupChildWnd))
					popupChildWnd = null;
			}

			return popupChildWnd;
		}

		private static void Init_gDicPopupChildWnd()
		{
			gDicPopupChildWnd = new Dictionary<string, Dictionary<int, PopupChildWindow>>();
		}

		private static PopupChildWindow CreateGlobalPopupWnd(string windowUID, bool isWithScroller)
		{
			PopupChildWindow popupChildWnd = null;

			if (gDicPopupChildWnd == null)
				Init_gDicPopupChildWnd();

			popupChildWnd = new PopupChildWindow(isWithScroller);

			Dictionary<int, PopupChildWindow> dicAllPopupChildWd = null;
			// Reuses the UID's inner map so the other scroller variant survives. An existing entry
			// under the same key is replaced by the new popup.
			if (gDicPopupChildWnd != null && gDicPopupChildWnd.ContainsKey(windowUID))
			{
				dicAllPopupChildWd = gDicPopupChildWnd[windowUID];
			}
			else
			{
				dicAllPopupChildWd = new Dictionary<int, PopupChildWindow>();
			}

			if (isWithScroller)
				dicAllPopupChildWd[0] = popupChildWnd;
			else
				dicAllPopupChildWd[1] = popupChildWnd;

			// Writing the inner map back also registers it when the UID is new.
			if (gDicPopupChildWnd != null)
				gDicPopupChildWnd[windowUID] = dicAllPopupChildWd;

			return popupChildWnd;
		}

		#endregion
	}

	/// <summary>
	/// Bundles the arguments of the long Show. Each default equals the matching default parameter
	/// there, so a fresh config shows the popup like a call that passes only the window.
	/// </summary>
	public class PopupShowConfig
	{
		#region Properties
		public string caption = "";
		public object content;
		public bool isWithScroller = true;
		public int initialWidth = -1;
		public int initialHeight = -1;
		public double widthByParentPercent = -1;
		public double heightByParentPercent = -1;
		public bool isResizable;
		public bool isAlwaysInCenter;
		public bool isMovable = true;
		public string backgroundWindowColor = "";
		public string informationText = "";
		public string helpText = "";
		#endregion
	}
}
