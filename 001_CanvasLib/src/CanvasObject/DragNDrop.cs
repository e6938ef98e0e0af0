/*
 * Drags a typed payload from a source element onto drop spots with the mouse. A left press on the
 * source records an origin. Moving past DraggingEnabledDistance from it opens a popup showing the
 * source's DragCursor and captures the mouse on the popup, which then receives the move and
 * release events. Moves keep the popup centred on the pointer and raise enter and exit on the drop
 * spot beneath it. Release closes the popup and hands the payload to any drop spot under the
 * pointer.
 */
using SolmeNex.Core;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace CanvasLib.CanvasObject
{
	public class DragNDrop<PayloadType>
	{
		#region Drag Objects
		public interface IThumbnailDragSource
		{
			FrameworkElement DragCursor { get; }
			PayloadType Payload { get; }
		}

		public interface IThumbnailDropSpot
		{
			void DragDropEnter();
			void DragDropExit();
			void ThumbnailDroping(PayloadType dataContext, FrameworkElement cursor, Point cursorPosition, MouseEventArgs e);
		}
		#endregion

		bool _dragging;
		Point? _dragOrigin;
		Popup _popup;
		IThumbnailDragSource _dragSource;
		IThumbnailDropSpot _currentDropSpot;

		public double DraggingEnabledDistance { get; set; }

		/// <summary>
		/// Mouse handlers are attached only if the source is a UIElement; otherwise no press or
		/// move on it reaches this instance.
		/// </summary>
		public DragNDrop(IThumbnailDragSource source)
		{
			CreatePopup();
			AssignDragSource(source);
			DraggingEnabledDistance = 10;
		}

		private void CreatePopup()
		{
			_popup = new Popup { IsOpen = false };
			// After the popup captures the mouse, moves and the release arrive through these
			// handlers rather than the source's.
			_popup.MouseMove += (sender, e) => MoveMouse(e);
			_popup.MouseLeftButtonUp += (sender, e) => MouseUp(e);
		}

		private void AssignDragSource(IThumbnailDragSource dragSource)
		{
			if (_dragSource == dragSource) return;            // already hooked up
			if (dragSource == null) return;

			_dragSource = dragSource;
			HookupSourceHandlers(_dragSource as UIElement);
		}

		private void HookupSourceHandlers(UIElement element)
		{
			if (element == null) return;

			element.MouseLeftButtonDown += (sender, e) => MouseDown(e);
			element.MouseMove += (sender, e) => MoveMouse(e);
			element.MouseLeftButtonUp += (sender, e) => Cancel();
			element.MouseLeave += (sender, e) => Cancel();   // come out the source - might happen during drag :)
		}

		private void MouseDown(MouseEventArgs mouseEvent)
		{
			_dragOrigin = mouseEvent.GetPosition(null);
		}

		/// <summary>
		/// Walks up the visual tree from the element under the pointer and returns the first one
		/// implementing the source interface, or null at the root.
		/// </summary>
		private static IThumbnailDragSource FindAnchestor(DependencyObject current)
		{
			do
			{
				// looking for attached interface or attached data context
				if (current is IThumbnailDragSource)
				{
					return (IThumbnailDragSource)current; ;
				}
				current = VisualTreeHelper.GetParent(current);
			}
			while (current != null);

			return null;
		}

		private void MoveMouse(MouseEventArgs mouseEvent)
		{
			if (!_dragging && _dragOrigin != null)
			{
				// possibly start dragging
				var mousePosition = mouseEvent.GetPosition(null);

				var dragSource = FindAnchestor((DependencyObject)mouseEvent.OriginalSource);
				if (dragSource == null) return;

				// With the default distance of 10, a press at (0,0) starts a drag at (8,7), about
				// 10.6 away, but not at (6,6), about 8.5 away.
				if (mouseEvent.GetPosition(null).Distance(_dragOrigin.Value) > DraggingEnabledDistance)
					BeginDragDrop(dragSource, mouseEvent.AbsolutePosition());
			}
			else if (_dragging)
			{
				MoveAndCenterPopup(mouseEvent.AbsolutePosition());
				UpdateDropSpot(mouseEvent);
			}
		}

		private void MouseUp(MouseEventArgs mouseEvent)
		{
			_dragOrigin = null;
			_popup.Cursor = Cursors.Arrow;
			if (!_dragging) return;

			_dragging = false;
			ExitDropSpot();
			_popup.ReleaseMouseCapture();
			_popup.IsOpen = false;
			// The drop spot is looked up again at the release point, so a drop happens even where
			// no enter was raised.
			var dropSpot = mouseEvent.GetPosition(null).FindElementBelow<IThumbnailDropSpot>();
			if (dropSpot != null)
			{
				// Passes the popup's top-left offset, which is the pointer minus half the cursor's
				// size, not the raw pointer.
				var mouseLocation = new Point(_popup.HorizontalOffset, _popup.VerticalOffset);
				dropSpot.ThumbnailDroping(_dragSource.Payload, _dragSource.DragCursor, mouseLocation, mouseEvent);
			}
		}

		private void BeginDragDrop(IThumbnailDragSource dragSource, Point mouseLocation)
		{
			_dragging = true;
			_popup.Child = dragSource.DragCursor;
			_popup.CaptureMouse();
			// Layout is refreshed before MoveAndCenterPopup reads the cursor's ActualWidth and
			// ActualHeight.
			_popup.UpdateLayout();
			MoveAndCenterPopup(mouseLocation);
			_popup.Cursor = Cursors.Hand;
			_popup.IsOpen = true;
		}

		private void MoveAndCenterPopup(Point mouseLocation)
		{
			// Example: a pointer at (200,150) and a 40 by 20 cursor put the popup at (180,140).
			_popup.HorizontalOffset = mouseLocation.X - _dragSource.DragCursor.ActualWidth / 2;
			_popup.VerticalOffset = mouseLocation.Y - _dragSource.DragCursor.ActualHeight / 2;
		}

		private void UpdateDropSpot(MouseEventArgs mouseEvent)
		{
			var dropSpot = mouseEvent.GetPosition(null).FindElementBelow<IThumbnailDropSpot>();

			// entering
			if (dropSpot != null && _currentDropSpot == null)
			{
				EnterDropSopt(dropSpot);
			}

			// exiting
			if (dropSpot == null || dropSpot != _currentDropSpot)
			{
				ExitDropSpot();
			}
		}

		private void EnterDropSopt(IThumbnailDropSpot dropSpot)
		{
			_currentDropSpot = dropSpot;
			_currentDropSpot.DragDropEnter();
		}

		private void ExitDropSpot()
		{
			if (_currentDropSpot != null)
			{
				_currentDropSpot.DragDropExit();
				_currentDropSpot = null;
			}
		}

		private void Cancel()
		{
			// Returns during a drag, so only a pending press is reset and the popup keeps its
			// capture.
			if (_dragging) return;
			_dragging = false;
			_dragOrigin = null;
			_popup.Cursor = Cursors.Arrow;
		}
	}

}
