using System.Drawing;
using System.Windows.Forms;

namespace AlnoZa.Controls
{
	/// <summary>
	/// A framed panel showing a hint text (e.g. over the empty download list), word-wrapped and centred vertically.
	/// </summary>
	public class HintPanel : Control
	{
		public HintPanel()
		{
			// The control paints itself, double-buffered, and repaints fully on resize so the
			// wrapped text reflows to the new width.
			this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
		}

		/// <summary>
		/// The space left of and right of the text.
		/// </summary>
		public int HorizontalTextOffset { get; set; }

		protected override void OnTextChanged(System.EventArgs e)
		{
			base.OnTextChanged(e);
			this.Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear(this.BackColor);
			Rectangle bounds = new Rectangle(this.HorizontalTextOffset, 0, this.ClientSize.Width - 2 * this.HorizontalTextOffset, this.ClientSize.Height);
			TextRenderer.DrawText(e.Graphics, this.Text, this.Font, bounds, this.ForeColor, TextFormatFlags.WordBreak | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
			// The border is drawn after the text, so text reaching the edge can't cover it.
			ControlPaint.DrawBorder(e.Graphics, this.ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
		}
	}
}
