/*
 * Drives a DliView subclass with simulated clicks, modifier-key selection, a double click and a
 * row removal, then checks the selection, focus, counted selection events and recorded row
 * actions. The test's click points assume rows 64 pixels tall, starting at the top.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AlnoZa.Controls;
using AlnoZa.Utils;
using Xunit;

namespace FreeYouTubeDownload.Tests
{
	public class DliViewTests
	{
		private class TestView : DliView
		{
			public readonly List<DliView.RowActionEventArgs> Actions = new List<DliView.RowActionEventArgs>();
			public int SelectionChanges;

			public TestView()
			{
				this.Size = new Size(700, 300);
				this.RowAction += (sender, e) => this.Actions.Add(e);
				this.SelectionChanged += () => this.SelectionChanges++;
				foreach (DliItem.ItemState state in new[] { DliItem.ItemState.Downloading, DliItem.ItemState.Completed, DliItem.ItemState.Failed, DliItem.ItemState.Ready })
				{
					// The four rows come in the order Downloading, Completed, Failed, Ready, and
					// each row's title is its state's name.
					this.Items.Add(new DliItem("http://127.0.0.1/watch?v=" + state) { Title = state.ToString(), Duration = "0:01:00", SelectedFormat = "MP4 640x360", State = state, Progress = 30f });
				}
			}

			/// <summary>
			/// Sends mouse down and then mouse up to the protected handlers at one point, which
			/// together count as a click.
			/// </summary>
			public void ClickAt(Point point)
			{
				MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0);
				this.OnMouseDown(e);
				this.OnMouseUp(e);
			}

			public void DoubleClickAt(Point point)
			{
				this.OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, point.X, point.Y, 0));
			}
		}

		[Fact]
		public void ClicksSelectRowsWithCtrlAndShiftAndRemovalDropsThem()
		{
			TestView view = new TestView();
			// With 64-pixel rows, y = 64 + 20 = 84 lies in the second row, so Items[1] alone is
			// selected.
			view.ClickAt(new Point(300, 64 * 1 + 20));
			Assert.Equal(new[] { view.Items[1] }, view.SelectedItems);
			view.SelectRow(3, Keys.Control);
			Assert.Equal(new[] { view.Items[1], view.Items[3] }, view.SelectedItems);
			// Shift selects the range from the Ctrl-clicked row 3 back to row 2. It drops row 1
			// and moves the focus to row 2.
			view.SelectRow(2, Keys.Shift);
			Assert.Equal(new[] { view.Items[2], view.Items[3] }, view.SelectedItems);
			Assert.Equal(2, view.FocusedIndex);
			// The click, the Ctrl selection and the Shift selection each raise one change.
			Assert.Equal(3, view.SelectionChanges);

			view.DoubleClickAt(new Point(300, 20));
			Assert.Equal(ListItemActionType.DoubleClick, view.Actions[0].ActionType);
			Assert.Equal(view.Items[0], view.Actions[0].Item);

			// Removing row 2 moves the old row 3 to index 2, so the selection keeps that item and
			// the focus index stays 2.
			view.Items.Remove(view.Items[2], false);
			Assert.Equal(new[] { view.Items[2] }, view.SelectedItems);
			Assert.Equal(2, view.FocusedIndex);
			// After the removal, the three rows end at y = 192, so y = 290 hits empty space and
			// clears the selection.
			view.ClickAt(new Point(300, 290));
			Assert.Empty(view.SelectedItems);
		}
	}
}
