using System.Drawing;
using System.Windows.Forms;

namespace AlnoZa.Utils
{
	public static class WindowUtils
	{
		/// <summary>
		/// Places a form at the middle of its parent.
		/// </summary>
		public static void CenterToParent(Form form, Form parent)
		{
			// Without Manual, the form's start position would replace Location when it is shown.
			form.StartPosition = FormStartPosition.Manual;
			// A form larger than its parent gets a left and top smaller than the parent's,
			// possibly off screen.
			form.Location = new Point(parent.Left + (parent.Width - form.Width) / 2, parent.Top + (parent.Height - form.Height) / 2);
		}

		/// <summary>
		/// Makes a label of fixed width as high as its text needs, wrapped at that width.
		/// </summary>
		public static void AdjustSize(this Label label)
		{
			// A height of 0 leaves the height free, so only the width limits the text.
			label.Height = TextRenderer.MeasureText(label.Text, label.Font, new Size(label.Width, 0), TextFormatFlags.WordBreak).Height;
		}
	}
}
