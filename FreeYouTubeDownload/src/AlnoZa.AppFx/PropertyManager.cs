using System;
using System.Collections.Generic;

namespace AlnoZa.AppFx
{
	/// <summary>
	/// The properties of the application (its title, what this build allows...) and its code modules, by name
	/// (names compared without case). The program registers them at start.
	/// </summary>
	public class PropertyManager
	{
		private readonly Dictionary<string, object> objects = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		/// <summary>The property as text; null when there is none.</summary>
		public string this[string name]
		{
			get
			{
				object value = GetObject(name);
				// A name registered with null reads as missing here, although ContainsKey is true
				// for it.
				return value == null ? null : value.ToString();
			}
		}

		public void Add(string name, object value)
		{
			// A second Add under the same name, in any case, replaces the value.
			objects[name] = value;
		}

		public bool ContainsKey(string name)
		{
			return objects.ContainsKey(name);
		}

		public object GetObject(string name)
		{
			object value;
			return objects.TryGetValue(name, out value) ? value : null;
		}

		/// <summary>The code module registered under the name; null when the build has none.</summary>
		public object GetCodeObject(string name)
		{
			// The same lookup as GetObject.
			return GetObject(name);
		}
	}
}
