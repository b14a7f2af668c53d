using System.Drawing;
using System.Windows.Forms;

namespace AlnoZa.Controls
{
	public static class WinApi
	{
		/// <summary>
		/// The mouse pointer's position in screen coordinates.
		/// </summary>
		public static Point GetCursorPos()
		{
			return Cursor.Position;
		}
	}
}
