/*
 * Wraps one registry key under the current-user or local-machine root. The constructor only
 * records the root, the path and the create flag. Open must run first, since IsValueExists and
 * DeleteValue use the key it leaves. ReadInt and WriteInt stand apart: each opens its own key and
 * disposes it when done.
 */
using System;
using Microsoft.Win32;

namespace AlnoZa.Utils
{
	/// <summary>
	/// A registry key (Mono keeps a registry of its own off Windows).
	/// </summary>
	public class Regedit
	{
		public enum HKEY
		{
			HKEY_CURRENT_USER,
			HKEY_LOCAL_MACHINE
		}

		private RegistryKey root;

		private string keyName;

		private bool create;

		private RegistryKey key;

		/// <param name="create">Open creates the key when it is missing.</param>
		public Regedit(HKEY root, string keyName, bool create)
		{
			this.root = root == HKEY.HKEY_LOCAL_MACHINE ? Registry.LocalMachine : Registry.CurrentUser;
			this.keyName = keyName;
			this.create = create;
		}

		public void Open(bool writable)
		{
			// OpenSubKey gives null for a missing key; with create set, CreateSubKey makes it and
			// opens it writable, whatever writable asked for.
			key = root.OpenSubKey(keyName, writable);
			if (key == null && create)
			{
				key = root.CreateSubKey(keyName);
			}
		}

		public bool IsValueExists(string name)
		{
			return key != null && key.GetValue(name) != null;
		}

		public void DeleteValue(string name, bool throwOnMissingValue)
		{
			key.DeleteValue(name, throwOnMissingValue);
		}

		public static int ReadInt(bool localMachine, string keyName, string name, int defaultValue)
		{
			try
			{
				using (RegistryKey key = (localMachine ? Registry.LocalMachine : Registry.CurrentUser).OpenSubKey(keyName))
				{
					// A missing value yields defaultValue. A stored value that Convert cannot read
					// as an int throws, and the catch below also returns defaultValue.
					return key == null ? defaultValue : Convert.ToInt32(key.GetValue(name, defaultValue));
				}
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}

		public static void WriteInt(bool localMachine, string keyName, string name, int value)
		{
			using (RegistryKey key = (localMachine ? Registry.LocalMachine : Registry.CurrentUser).CreateSubKey(keyName))
			{
				key.SetValue(name, value);
			}
		}
	}
}
