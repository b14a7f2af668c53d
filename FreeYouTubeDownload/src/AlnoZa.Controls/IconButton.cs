using System;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoZa.Controls
{
	/// <summary>
	/// A flat button: an image drawn at <see cref="ImageSize"/> followed by its text, with a hover look.
	/// </summary>
	public class IconButton : Control
	{
		private Image image;
		private bool hover;
		private bool pressed;
		private bool alternateState;
		private bool highlighted;

		public IconButton()
		{
			// Selectable lets the button take the focus, which the key handling and the focus
			// frame depend on.
			this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.Selectable, true);
		}

		public Image Image
		{
			get { return this.image; }
			set { this.image = value; this.Invalidate(); }
		}

		public Size ImageSize { get; set; }

		/// <summary>
		/// The background while the mouse is over the button or it is highlighted (Empty: unchanged).
		/// </summary>
		public Color HoverColor { get; set; }

		/// <summary>
		/// The text colour while the mouse is over the button or it is highlighted (Empty: unchanged).
		/// </summary>
		public Color TextHighlightColor { get; set; }

		/// <summary>
		/// Draws the button as when the mouse is over it.
		/// </summary>
		public bool Highlighted
		{
			get { return this.highlighted; }
			set { this.highlighted = value; this.Invalidate(); }
		}

		/// <summary>
		/// Draws the button pressed in, as a switched-on toggle.
		/// </summary>
		public bool AlternateState
		{
			get { return this.alternateState; }
			set { this.alternateState = value; this.Invalidate(); }
		}

		/// <summary>
		/// Draws the focus frame only while the button is pressed (otherwise whenever it has the focus).
		/// </summary>
		public bool DrawFocusOnPressed { get; set; }

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			this.hover = true;
			this.Invalidate();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			// Leaving also clears the pressed look, and re-entering with the button still held
			// doesn't bring it back.
			this.hover = this.pressed = false;
			this.Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// Only the left button presses; any other button clears the pressed look.
			this.pressed = e.Button == MouseButtons.Left;
			this.Invalidate();
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			this.pressed = false;
			this.Invalidate();
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			// Click fires on key release, so holding Space or Enter clicks once and auto-repeat
			// doesn't click again.
			if (e.KeyCode == Keys.Space || e.KeyCode == Keys.Enter)
			{
				this.OnClick(EventArgs.Empty);
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			this.Invalidate();
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged(e);
			this.Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			// A disabled button never shows the hover look, even while highlighted.
			bool hot = (this.hover || this.highlighted) && this.Enabled;
			if (hot && !this.HoverColor.IsEmpty)
			{
				using (SolidBrush brush = new SolidBrush(this.HoverColor))
				{
					g.FillRectangle(brush, this.ClientRectangle);
				}
			}
			if (this.pressed || this.alternateState)
			{
				ControlPaint.DrawBorder3D(g, this.ClientRectangle, Border3DStyle.SunkenOuter);
			}
			int x = 0;
			if (this.image != null)
			{
				// An empty ImageSize draws the image at its own size.
				Size size = this.ImageSize.IsEmpty ? this.image.Size : this.ImageSize;
				// Without text the image is centred; with text it sits 2 pixels in from the left,
				// and the text starts 4 pixels after it.
				x = string.IsNullOrEmpty(this.Text) ? (this.ClientSize.Width - size.Width) / 2 : 2;
				Rectangle bounds = new Rectangle(x, (this.ClientSize.Height - size.Height) / 2, size.Width, size.Height);
				if (this.Enabled)
				{
					g.DrawImage(this.image, bounds);
				}
				else
				{
					// DrawImageDisabled draws at the image's own size, so a copy scaled to the
					// target size is drawn and then disposed.
					using (Image scaled = new Bitmap(this.image, size))
					{
						ControlPaint.DrawImageDisabled(g, scaled, bounds.X, bounds.Y, this.BackColor);
					}
				}
				x = bounds.Right + 4;
			}
			if (!string.IsNullOrEmpty(this.Text))
			{
				Color color = !this.Enabled ? SystemColors.GrayText : hot && !this.TextHighlightColor.IsEmpty ? this.TextHighlightColor : this.ForeColor;
				Rectangle bounds = new Rectangle(x, 0, this.ClientSize.Width - x, this.ClientSize.Height);
				// Without an image the text is centred horizontally; otherwise it follows the
				// image.
				TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | (this.image == null ? TextFormatFlags.HorizontalCenter : TextFormatFlags.Left);
				TextRenderer.DrawText(g, this.Text, this.Font, bounds, color, flags);
			}
			if (this.Focused && (this.pressed || !this.DrawFocusOnPressed))
			{
				// The frame is inset 2 pixels so it sits inside the sunken border.
				ControlPaint.DrawFocusRectangle(g, Rectangle.Inflate(this.ClientRectangle, -2, -2));
			}
		}
	}
}
