/*
 * Draws the download list row by row and turns mouse and keyboard input into selection changes and
 * row actions. DliItemCollection holds the rows and calls back into the view on every change, so
 * that selection, focus and the scroll bar stay consistent. GetRowLayout computes where each part
 * of a row and each button sits from the row's index, the scroll offset and the item's state.
 * Painting, hit testing, GetRowSpecialPoint and the accessibility objects all call it, so a change
 * to it moves drawing and clicking together. A click runs in two steps: mouse down selects and
 * records the button under the pointer, and mouse up raises RowAction only if the same button is
 * still under it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using AlnoZa.Utils;

namespace AlnoZa.Controls
{
	public delegate void VoidDelegate();

	/// <summary>
	/// What a row of a <see cref="DliView"/> reports through <see cref="DliView.RowAction"/>.
	/// </summary>
	public enum ListItemActionType
	{
		Click,
		DoubleClick,
		MouseRightButtonClicked,
		ComboIndexChanged,
		SelectedStateChanged,
		SelectionChanged,
		CheckClicked,
		StartButtonClicked,
		PauseButtonClicked,
		StopButtonClicked,
		RemoveButtonClicked,
		FormatButtonClicked,
		OutputFolderButtonClicked,
		LearnMoreButtonClicked
	}

	/// <summary>
	/// The download list: an owner-drawn list of <see cref="DliItem"/> rows, each with its thumbnail, title, duration,
	/// format, size, status and progress, and the buttons that its state allows. Button clicks raise <see cref="RowAction"/>.
	/// </summary>
	public class DliView : Control
	{
		/// <summary>
		/// Events of the hosting form that the view must be told about; the form calls
		/// NotifyParentEvent with them.
		/// </summary>
		public enum ParentEvent
		{
			Activated
		}

		public class RowActionEventArgs : EventArgs
		{
			public RowActionEventArgs(DliItem item, ListItemActionType actionType, object param)
			{
				// Param is null for every action except CheckClicked, which OnMouseUp fills in.
				this.Item = item;
				this.ActionType = actionType;
				this.Param = param;
			}

			public DliItem Item { get; }

			public ListItemActionType ActionType { get; }

			/// <summary>
			/// For <see cref="ListItemActionType.CheckClicked"/>: the check state the user asks for.
			/// </summary>
			public object Param { get; }
		}

		/// <summary>
		/// The rows of the view. A change of the count redraws the view when <see cref="RefreshUpdateOnItemCountChanged"/> is set.
		/// </summary>
		public class DliItemCollection : IEnumerable<DliItem>
		{
			private readonly List<DliItem> items = new List<DliItem>();
			private readonly DliView owner;

			internal DliItemCollection(DliView owner)
			{
				this.owner = owner;
			}

			public int Count
			{
				get { return this.items.Count; }
			}

			public DliItem this[int index]
			{
				get { return this.items[index]; }
			}

			public int IndexOf(DliItem item)
			{
				return this.items.IndexOf(item);
			}

			public void Add(DliItem item)
			{
				// Every change goes through the owner, so the view can redraw and, on removal, fix
				// its selection and focus.
				this.items.Add(item);
				this.owner.OnItemCountChanged(false);
			}

			/// <summary>
			/// Puts a new item at the top of the list.
			/// </summary>
			public void Insert(DliItem item)
			{
				// New rows go in at index 0, so every row already shown moves down one row height.
				this.items.Insert(0, item);
				this.owner.OnItemCountChanged(false);
			}

			/// <summary>
			/// Removes an item; with <paramref name="deferRefresh"/> the view is redrawn later by the caller.
			/// </summary>
			public void Remove(DliItem item, bool deferRefresh)
			{
				// An item that is not in the list is ignored and raises no event.
				int index = this.items.IndexOf(item);
				if (index < 0)
				{
					return;
				}
				this.items.RemoveAt(index);
				this.owner.OnItemRemoved(item, index, deferRefresh);
			}

			public void Clear()
			{
				// Passing a null item tells OnItemRemoved to reset the whole selection, focus and
				// anchor.
				this.items.Clear();
				this.owner.OnItemRemoved(null, 0, false);
			}

			public IEnumerator<DliItem> GetEnumerator()
			{
				return this.items.GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return this.items.GetEnumerator();
			}
		}

		/// <summary>
		/// IsLink buttons are drawn as underlinable text in the link colour; the others as square
		/// icon buttons whose Text is used only for measuring and accessibility.
		/// </summary>
		private class RowButton
		{
			public ListItemActionType Action;
			public Rectangle Bounds;
			public string Text;
			public bool IsLink;
		}

		/// <summary>
		/// All rectangles are in client coordinates with the scroll offset already applied; a
		/// layout is rebuilt on each use and is never cached.
		/// </summary>
		private class RowLayout
		{
			public Rectangle Bounds;
			public Rectangle Check;
			public Rectangle Thumb;
			public Rectangle Title;
			public Rectangle Duration;
			public Rectangle EstimatedSize;
			public Rectangle Status;
			public Rectangle Progress;
			public List<RowButton> Buttons = new List<RowButton>();
		}

		/// <summary>
		/// Row height for normal rows; blind rows use the font height instead, see
		/// CurrentRowHeight.
		/// </summary>
		private const int RowHeight = 64;
		private const int ButtonSize = 24;
		private const int StatusWidth = 170;

		/// <summary>
		/// Indexed by the numeric value of the item's state, so there must be one entry per state,
		/// in the order the states are declared.
		/// </summary>
		private static readonly string[] StateTexts = { "Ready", "Ready", "Opening...", "Waiting", "Downloading", "Converting", "Processing", "Paused", "Completed", "Cancelled", "Failed" };
		private static readonly Color LinkColor = Color.FromArgb(0, 102, 204);
		private static readonly Color SelectedColor = Color.FromArgb(204, 228, 247);
		private static readonly Color LineColor = Color.FromArgb(230, 230, 230);

		private readonly DliItemCollection items;
		/// <summary>
		/// Holds items, not indexes, so a selection survives inserts and removals; SelectedItems
		/// gives it back in list order.
		/// </summary>
		private readonly List<DliItem> selected = new List<DliItem>();
		private readonly VScrollBar scrollBar = new VScrollBar();
		private readonly Timer repaintTimer = new Timer();
		/// <summary>
		/// focusedItem is the row with the focus frame that arrow keys move from; anchorItem is
		/// where a Shift-range starts.
		/// </summary>
		private DliItem focusedItem;
		private DliItem anchorItem;
		/// <summary>
		/// Scroll offset in pixels from the top of the first row; SetOffset keeps it between 0 and
		/// the content height minus the client height.
		/// </summary>
		private int offset;
		private bool itemsShown = true;
		private bool checksEnabled = true;
		private bool blind;
		private bool checkingMode;
		private Font boldFont;
		/// <summary>
		/// pressedItem and pressedAction record the row and button under a left mouse down; hotItem
		/// and hotAction record those under the pointer.
		/// </summary>
		private DliItem pressedItem;
		private ListItemActionType? pressedAction;
		private DliItem hotItem;
		private ListItemActionType? hotAction;

		public DliView()
		{
			this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			this.items = new DliItemCollection(this);
			this.scrollBar.Dock = DockStyle.Right;
			this.scrollBar.Visible = false;
			// Scroll bar values are pixels, the same unit as offset, so the value is taken over
			// unchanged; SetOffset writing Value back comes here again with the same number.
			this.scrollBar.ValueChanged += (sender, e) => { this.offset = this.scrollBar.Value; this.Invalidate(); };
			this.Controls.Add(this.scrollBar);
			this.DisplayProgressInStatus = true;
			this.RefreshUpdateOnItemCountChanged = true;
			// The items tell nobody when they change: the rows are drawn again a few times a second.
			this.repaintTimer.Interval = 300;
			this.repaintTimer.Tick += (sender, e) => this.Invalidate();
			this.repaintTimer.Start();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The repaint timer would otherwise keep invalidating a disposed control; the bold
				// font is created lazily in OnPaint.
				this.repaintTimer.Dispose();
				if (this.boldFont != null)
				{
					this.boldFont.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		public event VoidDelegate SelectionChanged;

		public event EventHandler<RowActionEventArgs> RowAction;

		public DliItemCollection Items
		{
			get { return this.items; }
		}

		/// <summary>
		/// The selected items, in list order; a copy that the caller may keep while the list changes.
		/// </summary>
		public IList<DliItem> SelectedItems
		{
			get
			{
				// Walks the rows rather than the selected list, so the result follows screen order
				// and not click order.
				List<DliItem> list = new List<DliItem>();
				foreach (DliItem item in this.items)
				{
					if (this.selected.Contains(item))
					{
						list.Add(item);
					}
				}
				return list;
			}
		}

		public int FocusedIndex
		{
			// The index is looked up each time, because inserts and removals shift it.
			get { return this.focusedItem == null ? -1 : this.items.IndexOf(this.focusedItem); }
		}

		/// <summary>
		/// Plain text rows, for screen readers.
		/// </summary>
		public bool Blind
		{
			get { return this.blind; }
			// Refresh(true) refits the scroll bar, because switching changes the row height and
			// with it the content height.
			set { this.blind = value; this.Refresh(true); }
		}

		/// <summary>
		/// Rows show a check box that raises <see cref="ListItemActionType.CheckClicked"/>.
		/// </summary>
		public bool CheckingMode
		{
			get { return this.checkingMode; }
			set { this.checkingMode = value; this.Invalidate(); }
		}

		/// <summary>
		/// The status of a running item ends with its progress in percent.
		/// </summary>
		public bool DisplayProgressInStatus { get; set; }

		/// <summary>
		/// Drawn stretched behind every row.
		/// </summary>
		public Image ItemBackgroundImage { get; set; }

		public bool RefreshUpdateOnItemCountChanged { get; set; }

		/// <summary>
		/// The scroll position: the index of the row at the top, with the part of it scrolled away.
		/// </summary>
		public float Position
		{
			// Offset divided by row height: an offset of 96 with 64-pixel rows gives 1.5, the
			// middle of the second row.
			get { return (float)this.offset / this.CurrentRowHeight; }
			set { this.SetOffset((int)(value * this.CurrentRowHeight)); }
		}

		/// <summary>
		/// True when the rows do not fit and the scroll bar is shown.
		/// </summary>
		public bool InScrollMode
		{
			get { return this.scrollBar.Visible; }
		}

		/// <summary>
		/// How many whole rows the view shows at once.
		/// </summary>
		public int VisibleCount
		{
			// Integer division counts only whole rows: a 200-pixel client with 64-pixel rows gives
			// 3.
			get { return this.ClientSize.Height / this.CurrentRowHeight; }
		}

		private int CurrentRowHeight
		{
			// Blind rows hold one line of text: the font height plus 6 pixels above and below.
			get { return this.blind ? this.Font.Height + 12 : RowHeight; }
		}

		private int RowsWidth
		{
			// The scroll bar is docked inside the control, so rows must stop at its left edge
			// while it is shown.
			get { return this.ClientSize.Width - (this.scrollBar.Visible ? this.scrollBar.Width : 0); }
		}

		public void SetChecksEnabled(bool enabled)
		{
			this.checksEnabled = enabled;
			this.Invalidate();
		}

		/// <summary>
		/// While hidden, the rows are not drawn and count changes do not redraw, so that many changes show at once.
		/// </summary>
		public void ShowItems(bool show)
		{
			this.itemsShown = show;
			this.Invalidate();
		}

		/// <summary>
		/// Redraws the rows; with <paramref name="updateLayout"/> also fits the scroll bar to the item count.
		/// </summary>
		public void Refresh(bool updateLayout)
		{
			if (updateLayout)
			{
				this.UpdateScrollBar();
			}
			// Control.Refresh repaints at once instead of waiting for the next paint message.
			this.Refresh();
		}

		public void SelectItem(DliItem item)
		{
			int index = this.items.IndexOf(item);
			// An item not in the list gives -1, which SelectRow treats as a click on empty space
			// and clears the selection.
			this.SelectRow(index, Keys.None);
		}

		/// <summary>
		/// Selects the row under a screen point unless it is selected already (as a context menu opens).
		/// </summary>
		public void SelectItemAtPoint(Point screenPoint)
		{
			int index = this.HitRow(this.PointToClient(screenPoint));
			// A right click on a row that is already selected keeps a multiple selection, so a
			// context menu acts on all of it.
			if (index >= 0 && !this.selected.Contains(this.items[index]))
			{
				this.SelectRow(index, Keys.None);
			}
		}

		/// <summary>
		/// The screen point below the item's format button (or its title), where a dialog about the item may open.
		/// </summary>
		public Point GetRowSpecialPoint(DliItem item)
		{
			int index = this.items.IndexOf(item);
			if (index < 0)
			{
				// An item not in the list gives the control's top-left corner in screen
				// coordinates.
				return this.PointToScreen(Point.Empty);
			}
			RowLayout layout = this.GetRowLayout(index);
			Rectangle target = layout.Title;
			// The format link wins over the title when there is one; in a blind row it is one of
			// the text links.
			foreach (RowButton button in layout.Buttons)
			{
				if (button.Action == ListItemActionType.FormatButtonClicked)
				{
					target = button.Bounds;
				}
			}
			return this.PointToScreen(new Point(target.Left, target.Bottom));
		}

		public void NotifyParentEvent(ParentEvent parentEvent)
		{
			if (parentEvent == ParentEvent.Activated)
			{
				// A dialog may have taken the mouse away: forget pressed and hovered buttons.
				this.pressedAction = null;
				// Clearing pressedAction also stops the next mouse up from raising an action begun
				// before the dialog opened.
				this.hotAction = null;
				this.Cursor = Cursors.Default;
				this.Invalidate();
			}
		}

		internal void OnItemCountChanged(bool deferRefresh)
		{
			// Changes made while items are hidden or with deferred refresh leave the scroll bar as
			// it is until the caller calls Refresh(true).
			if (this.RefreshUpdateOnItemCountChanged && this.itemsShown && !deferRefresh)
			{
				this.Refresh(true);
			}
		}

		internal void OnItemRemoved(DliItem item, int index, bool deferRefresh)
		{
			bool selectionChanged;
			if (item == null)
			{
				// A clear counts as a selection change only if something was selected before.
				selectionChanged = this.selected.Count > 0;
				this.selected.Clear();
				this.focusedItem = this.anchorItem = null;
			}
			else
			{
				selectionChanged = this.selected.Remove(item);
				if (this.focusedItem == item)
				{
					// Focus moves to the row now at the removed index, or to the new last row:
					// removing index 4 of 5 rows leaves 4 and focuses index min(4, 3) = 3.
					this.focusedItem = this.items.Count == 0 ? null : this.items[Math.Min(index, this.items.Count - 1)];
				}
				if (this.anchorItem == item)
				{
					// Keeps a later Shift-click from ranging from an item that is no longer in the
					// list.
					this.anchorItem = this.focusedItem;
				}
			}
			// The redraw runs before SelectionChanged, so handlers see a scroll bar that fits the
			// new count unless the refresh was deferred.
			this.OnItemCountChanged(deferRefresh);
			if (selectionChanged && this.SelectionChanged != null)
			{
				this.SelectionChanged();
			}
		}

		/// <summary>
		/// Selects as a click with these modifier keys does: alone, Ctrl toggles a row, Shift takes the rows from the
		/// last clicked one. Index -1 (no row) clears the selection.
		/// </summary>
		internal void SelectRow(int index, Keys modifiers)
		{
			DliItem item = index >= 0 && index < this.items.Count ? this.items[index] : null;
			// A copy of the old selection, compared at the end so SelectionChanged is raised only
			// when the set of items really changed.
			List<DliItem> before = new List<DliItem>(this.selected);
			if (item == null)
			{
				// A modified click on empty space keeps the selection; a plain one clears it.
				if ((modifiers & (Keys.Control | Keys.Shift)) == Keys.None)
				{
					this.selected.Clear();
				}
			}
			else if ((modifiers & Keys.Shift) != Keys.None && this.items.IndexOf(this.anchorItem) >= 0)
			{
				// Shift works only while the anchor is still in the list; otherwise the click is
				// handled as a plain or Ctrl click below.
				int from = this.items.IndexOf(this.anchorItem);
				if ((modifiers & Keys.Control) == Keys.None)
				{
					// Shift alone replaces the selection with the range; Ctrl+Shift adds the range
					// to what is selected.
					this.selected.Clear();
				}
				// The range includes both ends in either direction: anchor 5 and click 2 select
				// rows 2 to 5. The anchor stays put, so repeated Shift-clicks all range from it.
				for (int i = Math.Min(from, index); i <= Math.Max(from, index); i++)
				{
					if (!this.selected.Contains(this.items[i]))
					{
						this.selected.Add(this.items[i]);
					}
				}
				this.focusedItem = item;
			}
			else
			{
				if ((modifiers & Keys.Control) == Keys.None)
				{
					this.selected.Clear();
					this.selected.Add(item);
				}
				else if (!this.selected.Remove(item))
				{
					this.selected.Add(item);
				}
				this.focusedItem = this.anchorItem = item;
			}
			if (item != null)
			{
				this.EnsureVisible(index);
			}
			this.Invalidate();
			// Same count and every old item still selected means the same set, since the list
			// holds no duplicates.
			bool changed = before.Count != this.selected.Count || !before.TrueForAll(this.selected.Contains);
			if (changed && this.SelectionChanged != null)
			{
				this.SelectionChanged();
			}
			if (changed)
			{
				this.AccessibilityNotifyClients(AccessibleEvents.Focus, index);
			}
		}

		private void EnsureVisible(int index)
		{
			int height = this.CurrentRowHeight;
			// Scrolls just enough to show the whole row: with 64-pixel rows, a 200-pixel client
			// and offset 0, row 3 ends at 256, so the offset becomes 56.
			if (index * height < this.offset)
			{
				this.SetOffset(index * height);
			}
			else if ((index + 1) * height > this.offset + this.ClientSize.Height)
			{
				this.SetOffset((index + 1) * height - this.ClientSize.Height);
			}
		}

		private void SetOffset(int value)
		{
			// With 10 rows of 64 pixels and a 200-pixel client, the offset stays between 0 and
			// 440; content shorter than the client gives a maximum of 0.
			int max = Math.Max(0, this.items.Count * this.CurrentRowHeight - this.ClientSize.Height);
			this.offset = Math.Max(0, Math.Min(max, value));
			if (this.scrollBar.Visible)
			{
				// Written only while the bar is visible; a hidden bar keeps its old range, which
				// the new offset could be outside.
				this.scrollBar.Value = this.offset;
			}
			this.Invalidate();
		}

		private void UpdateScrollBar()
		{
			int content = this.items.Count * this.CurrentRowHeight;
			int page = Math.Max(1, this.ClientSize.Height);
			// Shown only when the rows are taller than the client; a client of zero height counts
			// as 1 pixel.
			this.scrollBar.Visible = content > page;
			if (this.scrollBar.Visible)
			{
				// A scroll bar reaches at most Maximum - LargeChange + 1, here content - page, the
				// same limit SetOffset uses.
				this.scrollBar.Maximum = content - 1;
				this.scrollBar.LargeChange = page;
				this.scrollBar.SmallChange = this.CurrentRowHeight;
			}
			// Clamps the current offset to the new range, so shrinking the list or enlarging the
			// control does not leave empty space at the bottom.
			this.SetOffset(this.offset);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			this.UpdateScrollBar();
		}

		protected override void OnFontChanged(EventArgs e)
		{
			if (this.boldFont != null)
			{
				this.boldFont.Dispose();
			}
			this.boldFont = null;
			base.OnFontChanged(e);
			this.Refresh(true);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			// The wheel delta counts notches of 120: +120 scrolls one row up, -240 two rows down.
			this.SetOffset(this.offset - e.Delta / 120 * this.CurrentRowHeight);
		}

		private int HitRow(Point point)
		{
			// Points over the scroll bar, left of the control or above it hit no row.
			if (point.X < 0 || point.X >= this.RowsWidth || point.Y < 0)
			{
				return -1;
			}
			// With offset 56 and 64-pixel rows, a click at Y = 10 lands at 66, row 1; points below
			// the last row give -1.
			int index = (point.Y + this.offset) / this.CurrentRowHeight;
			return index < this.items.Count ? index : -1;
		}

		private ListItemActionType? HitAction(int index, Point point)
		{
			if (index < 0)
			{
				return null;
			}
			RowLayout layout = this.GetRowLayout(index);
			DliItem item = this.items[index];
			// The check box target is grown by 3 pixels on each side, so a 14-pixel box takes
			// clicks over 20 pixels; disabled items and disabled checks ignore it.
			if (this.checkingMode && this.checksEnabled && item.Enabled && Rectangle.Inflate(layout.Check, 3, 3).Contains(point))
			{
				return ListItemActionType.CheckClicked;
			}
			// Buttons are tested in layout order; their bounds do not overlap, so the first hit is
			// the only one.
			foreach (RowButton button in layout.Buttons)
			{
				if (button.Bounds.Contains(point))
				{
					return button.Action;
				}
			}
			return null;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			this.Focus();
			int index = this.HitRow(e.Location);
			if (e.Button == MouseButtons.Left)
			{
				// Selection changes on the press itself, before the button under the pointer is
				// recorded, so clicking a row's button also selects that row.
				this.SelectRow(index, Control.ModifierKeys);
				this.pressedItem = index >= 0 ? this.items[index] : null;
				this.pressedAction = this.HitAction(index, e.Location);
			}
			else if (e.Button == MouseButtons.Right && index >= 0 && !this.selected.Contains(this.items[index]))
			{
				// A right click on an unselected row makes it the only selection; on a selected
				// row it keeps the selection as it is.
				this.SelectRow(index, Keys.None);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			int index = this.HitRow(e.Location);
			ListItemActionType? action = this.pressedAction;
			this.pressedAction = null;
			// The action fires only when the release is over the same button of the same item that
			// was pressed; anything else cancels the click.
			if (action == null || index < 0 || this.items[index] != this.pressedItem || this.HitAction(index, e.Location) != action)
			{
				this.Invalidate();
				return;
			}
			DliItem item = this.items[index];
			// The requested state is the opposite of the current one; the view only reads Checked,
			// so a handler has to set it for the box to change.
			object param = action == ListItemActionType.CheckClicked ? (object)!item.Checked : null;
			this.OnRowAction(new RowActionEventArgs(item, action.Value, param));
			this.Invalidate();
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			int index = this.HitRow(e.Location);
			// A double click on a button or link does not also raise DoubleClick; the two clicks
			// have already raised the button's action.
			if (e.Button == MouseButtons.Left && index >= 0 && this.HitAction(index, e.Location) == null)
			{
				this.OnRowAction(new RowActionEventArgs(this.items[index], ListItemActionType.DoubleClick, null));
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			int index = this.HitRow(e.Location);
			ListItemActionType? action = this.HitAction(index, e.Location);
			DliItem item = index >= 0 ? this.items[index] : null;
			// Repaints only when the hovered button or row changes, not on every move within the
			// same button.
			if (action != this.hotAction || item != this.hotItem)
			{
				this.hotAction = action;
				this.hotItem = item;
				this.Cursor = action != null ? Cursors.Hand : Cursors.Default;
				this.Invalidate();
			}
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			// Leaving the control drops the hover and the press, so releasing the button outside
			// it and coming back raises nothing.
			this.NotifyParentEvent(ParentEvent.Activated);
		}

		protected virtual void OnRowAction(RowActionEventArgs e)
		{
			if (this.RowAction != null)
			{
				this.RowAction(this, e);
			}
		}

		protected override bool IsInputKey(Keys keyData)
		{
			Keys key = keyData & Keys.KeyCode;
			// Up and Down would otherwise move the focus to the next control instead of reaching
			// OnKeyDown.
			return key == Keys.Up || key == Keys.Down || base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if ((e.KeyCode == Keys.Up || e.KeyCode == Keys.Down) && this.items.Count > 0)
			{
				// With no focused row FocusedIndex is -1: Down goes to row 0, and Up also gives
				// row 0 after the clamp.
				int index = this.FocusedIndex + (e.KeyCode == Keys.Up ? -1 : 1);
				// Only Shift is passed on, so Shift+arrow extends from the anchor and Ctrl+arrow
				// acts like a plain arrow.
				this.SelectRow(Math.Max(0, Math.Min(this.items.Count - 1, index)), e.Modifiers & Keys.Shift);
				e.Handled = true;
			}
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			this.Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			this.Invalidate();
		}

		/// <summary>
		/// The actions a row offers, as its item's state allows.
		/// </summary>
		private List<ListItemActionType> GetRowActions(DliItem item)
		{
			List<ListItemActionType> actions = new List<ListItemActionType>();
			DliItem.ItemState state = item.State;
			// Remove comes first, so in normal rows it is placed at the far right; checking mode
			// has no Remove button.
			if (!this.checkingMode)
			{
				actions.Add(ListItemActionType.RemoveButtonClicked);
			}
			// The state tests give at most three actions with Remove: for example a paused item
			// gets Remove, Stop and Start, a downloading one Remove, Stop and Pause.
			if (state == DliItem.ItemState.Downloading || state == DliItem.ItemState.Converting || state == DliItem.ItemState.Processing || state == DliItem.ItemState.Enqueued || state == DliItem.ItemState.Paused)
			{
				actions.Add(ListItemActionType.StopButtonClicked);
			}
			if (state == DliItem.ItemState.Ready || state == DliItem.ItemState.PreReady || state == DliItem.ItemState.Paused)
			{
				actions.Add(ListItemActionType.StartButtonClicked);
			}
			if (state == DliItem.ItemState.Downloading || state == DliItem.ItemState.Processing || state == DliItem.ItemState.Enqueued)
			{
				actions.Add(ListItemActionType.PauseButtonClicked);
			}
			if (state == DliItem.ItemState.Completed)
			{
				actions.Add(ListItemActionType.OutputFolderButtonClicked);
			}
			if (state == DliItem.ItemState.Failed)
			{
				actions.Add(ListItemActionType.LearnMoreButtonClicked);
			}
			return actions;
		}

		private static string GetButtonText(ListItemActionType action)
		{
			switch (action)
			{
				case ListItemActionType.StartButtonClicked: return "Start";
				case ListItemActionType.PauseButtonClicked: return "Pause";
				case ListItemActionType.StopButtonClicked: return "Stop";
				case ListItemActionType.RemoveButtonClicked: return "Remove";
				case ListItemActionType.OutputFolderButtonClicked: return "Open folder";
				default: return "Learn more";
			}
		}

		private static bool IsRunning(DliItem item)
		{
			return item.State == DliItem.ItemState.Downloading || item.State == DliItem.ItemState.Converting || item.State == DliItem.ItemState.Processing;
		}

		private string GetFormatText(DliItem item)
		{
			if (item.State == DliItem.ItemState.Opening || item.State == DliItem.ItemState.Failed)
			{
				return null;
			}
			if (item.IsMultiItem)
			{
				return string.Format("{0} of {1} videos", item.CheckedVideoCount, item.VideoCount);
			}
			return string.IsNullOrEmpty(item.SelectedFormat) ? null : item.SelectedFormat;
		}

		private string GetStateText(DliItem item)
		{
			// A failed item with a status shows that status in place of the state text.
			string text = StateTexts[(int)item.State];
			if (item.State == DliItem.ItemState.Failed && !string.IsNullOrEmpty(item.Status))
			{
				return item.Status;
			}
			if (this.DisplayProgressInStatus && (IsRunning(item) || item.State == DliItem.ItemState.Paused))
			{
				// The progress is clamped to 0..100 and rounded: 42.6 appends " 43%", 130 appends
				// " 100%".
				text += string.Format(" {0:F0}%", Math.Max(0f, Math.Min(100f, item.Progress)));
			}
			return text;
		}

		/// <summary>
		/// The row as one line of text: what a blind row shows and what a screen reader reads.
		/// </summary>
		private string GetRowText(DliItem item)
		{
			List<string> parts = new List<string>();
			// Rows without a title fall back to their URL; empty parts are skipped, and a failed
			// item's status is not repeated after the state text that already holds it.
			parts.Add(string.IsNullOrEmpty(item.Title) ? item.Url : item.Title);
			foreach (string part in new string[] { item.Duration, this.GetFormatText(item), item.EstimatedSize, this.GetStateText(item), item.State == DliItem.ItemState.Failed ? null : item.Status })
			{
				if (!string.IsNullOrEmpty(part))
				{
					parts.Add(part);
				}
			}
			return string.Join(", ", parts.ToArray());
		}

		private RowLayout GetRowLayout(int index)
		{
			DliItem item = this.items[index];
			int height = this.CurrentRowHeight;
			RowLayout layout = new RowLayout();
			// Row tops move up by the scroll offset, so rows above the view get negative
			// coordinates.
			layout.Bounds = new Rectangle(0, index * height - this.offset, this.RowsWidth, height);
			Rectangle row = layout.Bounds;
			int x = row.Left + 8;
			int right = row.Right - 8;
			if (this.checkingMode)
			{
				// The check box is centred vertically and takes 22 pixels, the box and a gap, from
				// the left of the row.
				layout.Check = new Rectangle(x, row.Top + (height - 14) / 2, 14, 14);
				x += 22;
			}
			string format = this.GetFormatText(item);
			if (this.blind)
			{
				// Every action is a text link at the right of the row's line of text.
				List<ListItemActionType> actions = this.GetRowActions(item);
				if (format != null)
				{
					actions.Add(ListItemActionType.FormatButtonClicked);
				}
				foreach (ListItemActionType action in actions)
				{
					string text = action == ListItemActionType.FormatButtonClicked ? format : GetButtonText(action);
					Size size = TextRenderer.MeasureText(text, this.Font);
					// Links are placed from the right edge leftward with 8 pixels between them, so
					// the first action ends up rightmost.
					layout.Buttons.Add(new RowButton { Action = action, Text = text, IsLink = true, Bounds = new Rectangle(right - size.Width, row.Top + (height - size.Height) / 2, size.Width, size.Height) });
					right -= size.Width + 8;
				}
				// The line of text gets whatever width the links leave, never less than zero.
				layout.Title = new Rectangle(x, row.Top, Math.Max(0, right - x), height);
				return layout;
			}
			foreach (ListItemActionType action in this.GetRowActions(item))
			{
				// Learn more is not a square button here; it becomes a link under the status
				// below.
				if (action != ListItemActionType.LearnMoreButtonClicked)
				{
					// Square buttons are 24 pixels, centred vertically, with 4 pixels between
					// them, placed from the right edge leftward.
					layout.Buttons.Add(new RowButton { Action = action, Text = GetButtonText(action), Bounds = new Rectangle(right - ButtonSize, row.Top + (height - ButtonSize) / 2, ButtonSize, ButtonSize) });
					right -= ButtonSize + 4;
				}
			}
			// The status column stays in place whatever the number of buttons: room for three (two without Remove).
			int buttonsLeft = row.Right - 8 - (this.checkingMode ? 2 : 3) * (ButtonSize + 4);
			// With a 600-pixel row and no checking, buttonsLeft is 600 - 8 - 84 = 508, so the
			// status starts at 508 - 6 - 170 = 332 whatever the number of buttons.
			layout.Status = new Rectangle(Math.Min(right, buttonsLeft) - 6 - StatusWidth, row.Top + 10, StatusWidth, 18);
			// The progress bar sits under the status text, 10 pixels narrower than it.
			layout.Progress = new Rectangle(layout.Status.Left, row.Top + 36, StatusWidth - 10, 10);
			if (item.State == DliItem.ItemState.Failed)
			{
				string text = GetButtonText(ListItemActionType.LearnMoreButtonClicked);
				// The link sits where the progress bar would be, as failed items have no bar.
				layout.Buttons.Add(new RowButton { Action = ListItemActionType.LearnMoreButtonClicked, Text = text, IsLink = true, Bounds = new Rectangle(new Point(layout.Status.Left, row.Top + 34), TextRenderer.MeasureText(text, this.Font)) });
			}
			layout.Thumb = new Rectangle(x, row.Top + 6, 92, height - 12);
			x = layout.Thumb.Right + 10;
			// The title fills from the thumbnail to 10 pixels before the status: in the 600-pixel
			// example from x = 110 to 322, 212 pixels.
			layout.Title = new Rectangle(x, row.Top + 10, Math.Max(0, layout.Status.Left - 10 - x), 18);
			// The second line: duration, format link, estimated size.
			int infoRight = layout.Title.Right;
			string[] parts = { item.Duration, format, item.EstimatedSize };
			Rectangle[] bounds = new Rectangle[parts.Length];
			for (int i = 0; i < parts.Length; i++)
			{
				// Each part is measured and cut off at the title's right edge; empty parts, and
				// parts that would start past that edge, get an empty rectangle.
				if (!string.IsNullOrEmpty(parts[i]) && x < infoRight)
				{
					Size size = TextRenderer.MeasureText(parts[i], this.Font);
					bounds[i] = new Rectangle(x, row.Top + 34, Math.Min(size.Width, infoRight - x), size.Height);
					x = bounds[i].Right + 10;
				}
			}
			layout.Duration = bounds[0];
			layout.EstimatedSize = bounds[2];
			// The format text is a link only when it was given room; an empty rectangle has width
			// 0.
			if (bounds[1].Width > 0)
			{
				layout.Buttons.Add(new RowButton { Action = ListItemActionType.FormatButtonClicked, Text = format, IsLink = true, Bounds = bounds[1] });
			}
			return layout;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.Clear(this.BackColor);
			if (!this.itemsShown)
			{
				return;
			}
			// Created on first paint and disposed on font change, so it always follows the current
			// font.
			if (this.boldFont == null)
			{
				this.boldFont = new Font(this.Font, FontStyle.Bold);
			}
			int height = this.CurrentRowHeight;
			// Starts at the row under the top edge: offset 96 with 64-pixel rows begins at row 1.
			int first = this.offset / height;
			// Stops at the first row whose top is below the client area, so only visible rows get
			// laid out.
			for (int index = first; index < this.items.Count && index * height - this.offset < this.ClientSize.Height; index++)
			{
				RowLayout layout = this.GetRowLayout(index);
				// Rows outside the area being repainted are skipped, which keeps the timer's
				// frequent repaints cheap.
				if (layout.Bounds.IntersectsWith(e.ClipRectangle))
				{
					this.PaintRow(g, this.items[index], layout);
				}
			}
		}

		private void PaintRow(Graphics g, DliItem item, RowLayout layout)
		{
			Rectangle row = layout.Bounds;
			bool isSelected = this.selected.Contains(item);
			// Drawing order matters: background image, selection colour, separator line, focus
			// frame, then content and buttons on top.
			if (this.ItemBackgroundImage != null)
			{
				g.DrawImage(this.ItemBackgroundImage, row);
			}
			if (isSelected)
			{
				using (SolidBrush brush = new SolidBrush(SelectedColor))
				{
					g.FillRectangle(brush, row);
				}
			}
			using (Pen pen = new Pen(LineColor))
			{
				g.DrawLine(pen, row.Left, row.Bottom - 1, row.Right, row.Bottom - 1);
			}
			if (item == this.focusedItem && this.Focused)
			{
				ControlPaint.DrawFocusRectangle(g, new Rectangle(row.X + 1, row.Y + 1, row.Width - 2, row.Height - 3));
			}
			Color textColor = item.Enabled ? this.ForeColor : SystemColors.GrayText;
			if (this.checkingMode)
			{
				// Normal is zero, so a usable box adds nothing and a disabled one adds Inactive,
				// which draws it greyed.
				ButtonState checkState = (item.Checked ? ButtonState.Checked : ButtonState.Normal) | (this.checksEnabled && item.Enabled ? ButtonState.Normal : ButtonState.Inactive);
				ControlPaint.DrawCheckBox(g, layout.Check, checkState | ButtonState.Flat);
			}
			TextFormatFlags flags = TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter;
			if (this.blind)
			{
				TextRenderer.DrawText(g, this.GetRowText(item), this.Font, layout.Title, textColor, flags);
			}
			else
			{
				this.PaintThumbnail(g, item, layout.Thumb);
				TextRenderer.DrawText(g, string.IsNullOrEmpty(item.Title) ? item.Url : item.Title, this.boldFont, layout.Title, textColor, flags);
				TextRenderer.DrawText(g, item.Duration, this.Font, layout.Duration, SystemColors.GrayText, flags);
				TextRenderer.DrawText(g, item.EstimatedSize, this.Font, layout.EstimatedSize, SystemColors.GrayText, flags);
				this.PaintStatus(g, item, layout, flags);
			}
			foreach (RowButton button in layout.Buttons)
			{
				this.PaintButton(g, item, button);
			}
		}

		private void PaintThumbnail(Graphics g, DliItem item, Rectangle bounds)
		{
			using (SolidBrush back = new SolidBrush(Color.FromArgb(40, 40, 40)))
			{
				g.FillRectangle(back, bounds);
			}
			if (item.Image != null)
			{
				// The smaller scale keeps the aspect ratio: 320x180 into 92x52 scales by 0.2875 to
				// 92x51.75 and is centred vertically.
				float scale = Math.Min((float)bounds.Width / item.Image.Width, (float)bounds.Height / item.Image.Height);
				SizeF size = new SizeF(item.Image.Width * scale, item.Image.Height * scale);
				g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				g.DrawImage(item.Image, bounds.X + (bounds.Width - size.Width) / 2, bounds.Y + (bounds.Height - size.Height) / 2, size.Width, size.Height);
			}
			else
			{
				int cx = bounds.X + bounds.Width / 2, cy = bounds.Y + bounds.Height / 2;
				g.FillPolygon(Brushes.DimGray, new Point[] { new Point(cx - 7, cy - 9), new Point(cx + 9, cy), new Point(cx - 7, cy + 9) });
			}
			if (item.IsMultiItem)
			{
				// A half-transparent 36-pixel band over the right of the thumbnail shows how many
				// videos the item holds.
				Rectangle band = new Rectangle(bounds.Right - 36, bounds.Y, 36, bounds.Height);
				using (SolidBrush brush = new SolidBrush(Color.FromArgb(180, 0, 0, 0)))
				{
					g.FillRectangle(brush, band);
				}
				TextRenderer.DrawText(g, item.VideoCount.ToString(), this.boldFont, band, Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
			}
		}

		private void PaintStatus(Graphics g, DliItem item, RowLayout layout, TextFormatFlags flags)
		{
			Color color = item.State == DliItem.ItemState.Failed ? Color.Firebrick : item.State == DliItem.ItemState.Completed ? Color.ForestGreen : this.ForeColor;
			TextRenderer.DrawText(g, this.GetStateText(item), this.Font, layout.Status, color, flags);
			if (IsRunning(item) || item.State == DliItem.ItemState.Paused)
			{
				Rectangle bar = layout.Progress;
				g.FillRectangle(Brushes.Gainsboro, bar);
				// Filled width is the clamped percentage of the bar: a 160-pixel bar at 37.5 fills
				// 60 pixels.
				int done = (int)(bar.Width * Math.Max(0f, Math.Min(100f, item.Progress)) / 100f);
				using (SolidBrush brush = new SolidBrush(item.State == DliItem.ItemState.Paused ? Color.Goldenrod : Color.FromArgb(6, 176, 37)))
				{
					g.FillRectangle(brush, bar.X, bar.Y, done, bar.Height);
				}
				g.DrawRectangle(Pens.DarkGray, bar);
			}
			else if (item.State != DliItem.ItemState.Failed && !string.IsNullOrEmpty(item.Status))
			{
				// Without a bar, a status line takes its place, moved up 4 pixels to share its
				// centre.
				Rectangle line = new Rectangle(layout.Status.X, layout.Progress.Y - 4, layout.Status.Width, 18);
				TextRenderer.DrawText(g, item.Status, this.Font, line, SystemColors.GrayText, flags);
			}
		}

		private void PaintButton(Graphics g, DliItem item, RowButton button)
		{
			bool hot = item == this.hotItem && button.Action == this.hotAction;
			Rectangle r = button.Bounds;
			if (button.IsLink)
			{
				// A new underline or regular font is made for each link and disposed at once, so
				// hover underlining costs no cached state.
				using (Font font = new Font(this.Font, hot ? FontStyle.Underline : FontStyle.Regular))
				{
					TextRenderer.DrawText(g, button.Text, font, r, LinkColor, TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
				}
				return;
			}
			// A button shows as pressed only while the pointer is still over it, which matches
			// when OnMouseUp will raise the action.
			bool pressed = hot && item == this.pressedItem && button.Action == this.pressedAction;
			using (SolidBrush back = new SolidBrush(pressed ? Color.FromArgb(190, 215, 240) : hot ? Color.FromArgb(229, 241, 251) : Color.FromArgb(245, 245, 245)))
			{
				g.FillRectangle(back, r);
			}
			g.DrawRectangle(hot ? Pens.SteelBlue : Pens.Silver, r.X, r.Y, r.Width - 1, r.Height - 1);
			// Anti-aliasing is used for the icon shapes only and then put back for whatever is
			// drawn next.
			SmoothingMode mode = g.SmoothingMode;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			int cx = r.X + r.Width / 2, cy = r.Y + r.Height / 2;
			switch (button.Action)
			{
				case ListItemActionType.StartButtonClicked:
					g.FillPolygon(Brushes.ForestGreen, new Point[] { new Point(cx - 4, cy - 6), new Point(cx + 6, cy), new Point(cx - 4, cy + 6) });
					break;
				case ListItemActionType.PauseButtonClicked:
					g.FillRectangle(Brushes.DimGray, cx - 5, cy - 6, 4, 12);
					g.FillRectangle(Brushes.DimGray, cx + 1, cy - 6, 4, 12);
					break;
				case ListItemActionType.StopButtonClicked:
					g.FillRectangle(Brushes.DimGray, cx - 5, cy - 5, 10, 10);
					break;
				case ListItemActionType.RemoveButtonClicked:
					using (Pen pen = new Pen(Color.Firebrick, 2f))
					{
						g.DrawLine(pen, cx - 5, cy - 5, cx + 5, cy + 5);
						g.DrawLine(pen, cx - 5, cy + 5, cx + 5, cy - 5);
					}
					break;
				case ListItemActionType.OutputFolderButtonClicked:
					g.FillPolygon(Brushes.Goldenrod, new Point[] { new Point(cx - 7, cy - 5), new Point(cx - 2, cy - 5), new Point(cx, cy - 3), new Point(cx + 7, cy - 3), new Point(cx + 7, cy + 6), new Point(cx - 7, cy + 6) });
					break;
			}
			g.SmoothingMode = mode;
		}

		protected override AccessibleObject CreateAccessibilityInstance()
		{
			return new ViewAccessibleObject(this);
		}

		private class ViewAccessibleObject : ControlAccessibleObject
		{
			private readonly DliView view;

			public ViewAccessibleObject(DliView view) : base(view)
			{
				this.view = view;
			}

			public override AccessibleRole Role
			{
				get { return AccessibleRole.List; }
			}

			public override int GetChildCount()
			{
				return this.view.items.Count;
			}

			public override AccessibleObject GetChild(int index)
			{
				// A new row object is made on each call; out-of-range indexes give null.
				return index >= 0 && index < this.view.items.Count ? new RowAccessibleObject(this, this.view, this.view.items[index]) : null;
			}
		}

		private class RowAccessibleObject : AccessibleObject
		{
			private readonly AccessibleObject parent;
			private readonly DliView view;
			private readonly DliItem item;

			public RowAccessibleObject(AccessibleObject parent, DliView view, DliItem item)
			{
				this.parent = parent;
				this.view = view;
				this.item = item;
			}

			public override string Name
			{
				// Screen readers get the same one-line text that blind rows draw.
				get { return this.view.GetRowText(this.item); }
				set { }
			}

			public override AccessibleRole Role
			{
				get { return AccessibleRole.ListItem; }
			}

			public override AccessibleObject Parent
			{
				get { return this.parent; }
			}

			public override AccessibleStates State
			{
				get
				{
					AccessibleStates state = AccessibleStates.Selectable | AccessibleStates.Focusable;
					if (this.view.selected.Contains(this.item))
					{
						state |= AccessibleStates.Selected;
					}
					if (this.view.focusedItem == this.item)
					{
						state |= AccessibleStates.Focused;
					}
					return state;
				}
			}

			public override Rectangle Bounds
			{
				get
				{
					int index = this.view.items.IndexOf(this.item);
					// A row removed since the object was made gives an empty rectangle; otherwise
					// the row's bounds in screen coordinates, including the scroll offset.
					return index < 0 ? Rectangle.Empty : this.view.RectangleToScreen(this.view.GetRowLayout(index).Bounds);
				}
			}
		}
	}
}
