using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;

namespace AlnoZa.AppFx
{
	/// <summary>
	/// Where a provider's values are kept between runs.
	/// </summary>
	public interface IPropsReader
	{
		IDictionary<string, object> Read();
		void Write(IDictionary<string, object> values);
	}

	/// <summary>
	/// Takes the defaults of the values a program keeps.
	/// </summary>
	public interface IPropsSaveToHelper
	{
		/// <summary>Gives the value its default when it has none yet.</summary>
		void AddStorableValue(string name, object defaultValue);
	}

	/// <summary>
	/// The program's settings: values by name, names compared without case (as the registry does).
	/// It reads its store when made; <see cref="Save"/> writes every value back.
	/// </summary>
	public class PropsProvider : IPropsSaveToHelper
	{
		internal readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		private readonly IPropsReader store;

		public PropsProvider(IPropsReader store)
		{
			this.store = store;
			// The store is read once; values it gets later are not seen by this provider.
			foreach (KeyValuePair<string, object> pair in store.Read())
			{
				// Store names that differ only in case collapse into one entry; the last one read
				// wins.
				values[pair.Key] = pair.Value;
			}
		}

		public bool ContainsKey(string name)
		{
			return values.ContainsKey(name);
		}

		public void Set(string name, object value)
		{
			values[name] = value;
		}

		/// <summary>
		/// The value as a T; <paramref name="defaultValue"/> when there is none or it does not convert.
		/// </summary>
		public T Get<T>(string name, T defaultValue = default(T))
		{
			object value;
			// A stored null counts as no value.
			if (!values.TryGetValue(name, out value) || value == null)
			{
				return defaultValue;
			}
			if (value is T)
			{
				return (T)value;
			}
			int number;
			// Booleans may come back as digit text: "0" is false and any other number is true.
			// "True" and "False" go on to ChangeType below.
			if (typeof(T) == typeof(bool) && value is string && int.TryParse((string)value, out number))
			{
				return (T)(object)(number != 0);
			}
			try
			{
				// Invariant culture, so "1.5" reads the same whatever the user's locale. A value
				// that does not fit T, such as "abc" as int, gives the default.
				return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
			}
			catch (FormatException)
			{
			}
			catch (InvalidCastException)
			{
			}
			catch (OverflowException)
			{
			}
			return defaultValue;
		}

		public bool GetBool(string name)
		{
			return Get(name, false);
		}

		public int GetInt(string name)
		{
			return Get(name, 0);
		}

		public string GetString(string name)
		{
			return Get(name, string.Empty);
		}

		public void AddStorableValue(string name, object defaultValue)
		{
			// Never replaces a value read from the store or set before.
			if (!values.ContainsKey(name))
			{
				values[name] = defaultValue;
			}
		}

		public void Save()
		{
			// Writes every value, changed or not.
			store.Write(values);
		}
	}

	/// <summary>
	/// Keeps values in a key under HKEY_CURRENT_USER: numbers as DWORDs, everything else as text.
	/// </summary>
	public class RegistryPropsReader : IPropsReader
	{
		private readonly string keyPath;

		public RegistryPropsReader(string keyPath)
		{
			this.keyPath = keyPath;
		}

		public IDictionary<string, object> Read()
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
			{
				// A missing key reads as no values.
				if (key != null)
				{
					foreach (string name in key.GetValueNames())
					{
						// DWORD values come back as int, text values as string.
						result[name] = key.GetValue(name);
					}
				}
			}
			return result;
		}

		public void Write(IDictionary<string, object> values)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
			{
				// Null values are skipped and names not in the dictionary are left alone, so Write
				// never deletes anything from the key.
				foreach (KeyValuePair<string, object> pair in values)
				{
					// Only int becomes a DWORD. bool, long and the rest are written as invariant
					// text, e.g. true as "True".
					if (pair.Value is int)
					{
						key.SetValue(pair.Key, pair.Value);
					}
					else if (pair.Value != null)
					{
						key.SetValue(pair.Key, Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
					}
				}
				key.Flush();
			}
		}
	}

	/// <summary>
	/// A store in memory holding a copy of a provider's values: a provider made over it leaves the first one alone.
	/// </summary>
	public class PropsBuffer : IPropsReader
	{
		private readonly Dictionary<string, object> values;

		public PropsBuffer(PropsProvider source)
		{
			// The dictionary is copied; the objects it holds are shared.
			values = new Dictionary<string, object>(source.values, StringComparer.OrdinalIgnoreCase);
		}

		public IDictionary<string, object> Read()
		{
			// A fresh copy each time, so a provider made over the buffer changes it only through
			// Write.
			return new Dictionary<string, object>(values);
		}

		public void Write(IDictionary<string, object> newValues)
		{
			// The whole content is replaced, as Save hands over every value.
			values.Clear();
			foreach (KeyValuePair<string, object> pair in newValues)
			{
				values[pair.Key] = pair.Value;
			}
		}
	}
}
