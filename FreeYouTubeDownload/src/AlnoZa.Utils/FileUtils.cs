using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace AlnoZa.Utils
{
	public static class FileUtils
	{
		/// <summary>
		/// Characters that no file name may hold on any system the program runs on.
		/// </summary>
		private const string InvalidNameChars = "\\/:*?\"<>|";

		/// <summary>
		/// Deletes the files and folders in a folder, except the files named in keep (full paths).
		/// </summary>
		public static void EmptyDirectory(string path, IList<string> keep)
		{
			if (!Directory.Exists(path))
			{
				return;
			}
			foreach (string file in Directory.GetFiles(path))
			{
				// keep is matched by exact string, so its paths must be spelled the way
				// Directory.GetFiles returns them for this path.
				if (keep == null || !keep.Contains(file))
				{
					try
					{
						// A file that cannot be deleted, for example one in use, is left in place
						// and the others are still deleted.
						File.Delete(file);
					}
					catch (Exception)
					{
					}
				}
			}
			// Subfolders are deleted with all their contents; keep protects only files directly in
			// the folder.
			foreach (string folder in Directory.GetDirectories(path))
			{
				try
				{
					Directory.Delete(folder, true);
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// The name with each character that a file name may not hold replaced by '_'.
		/// </summary>
		public static string MakeSafeName(string name)
		{
			// Null gives an empty name. The length never changes: "a:b?.mp3" becomes "a_b_.mp3".
			char[] chars = (name ?? string.Empty).ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				if (char.IsControl(chars[i]) || InvalidNameChars.IndexOf(chars[i]) >= 0)
				{
					chars[i] = '_';
				}
			}
			return new string(chars);
		}

		/// <summary>
		/// The path if no file or folder has it, else the first free "name (n).ext" beside it.
		/// </summary>
		public static string AppendIndexToFileName(string path)
		{
			string folder = Path.GetDirectoryName(path);
			string name = Path.GetFileNameWithoutExtension(path);
			string extension = Path.GetExtension(path);
			string result = path;
			// Counts up from 1 until the name is free: with "v.mp4" and "v (1).mp4" taken, it
			// gives "v (2).mp4".
			for (int index = 1; File.Exists(result) || Directory.Exists(result); index++)
			{
				result = Path.Combine(folder, string.Format("{0} ({1}){2}", name, index, extension));
			}
			return result;
		}

		public static bool DirectoryExists(string path)
		{
			return !string.IsNullOrEmpty(path) && Directory.Exists(path);
		}

		/// <summary>
		/// Shows a folder in the file manager.
		/// </summary>
		public static void OpenDirectory(string path)
		{
			try
			{
				Process.Start(path);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Shows the folder of a file in the file manager.
		/// </summary>
		public static void OpenContainingFolder(string fileName)
		{
			try
			{
				OpenDirectory(Path.GetDirectoryName(fileName));
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Free bytes on the drive that holds the path; 0 if not known.
		/// </summary>
		public static ulong GetFreeSpaceOnDriveEx(string path)
		{
			try
			{
				string fullPath = Path.GetFullPath(path);
				DriveInfo best = null;
				foreach (DriveInfo drive in DriveInfo.GetDrives())
				{
					string root = drive.RootDirectory.FullName;
					// The longest matching root wins, so a path under a drive mounted inside
					// another drive gets the inner drive.
					if (fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase) && (best == null || root.Length > best.RootDirectory.FullName.Length))
					{
						best = drive;
					}
				}
				// Any failure, such as a drive that is not ready, gives 0, the same as a full
				// drive.
				return best == null ? 0 : (ulong)best.AvailableFreeSpace;
			}
			catch (Exception)
			{
				return 0;
			}
		}

		public static string GetMyVideoFolderPath()
		{
			return Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
		}

		public static string GetMyMusicFolderPath()
		{
			return Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
		}

		public static string CreateTempFile()
		{
			// Creates an empty file on disk, which the caller must delete.
			return Path.GetTempFileName();
		}
	}
}
