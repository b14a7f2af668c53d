using System.Collections.Generic;
using AlnoZa.Utils;

namespace AlnoZa.Controls
{
	public static class GuiLib
	{
		/// <summary>
		/// The items of a preset box: the presets, shown by name.
		/// </summary>
		public static object[] CreateCustomItemsList(IList<Preset> presets)
		{
			// A fresh array, so later changes to the list don't reach the box.
			return new List<Preset>(presets).ToArray();
		}
	}
}
