// Stand-in for RockId, the maker's online music recognition service (it cannot be had here). It recognises nothing:
// every request is answered at once, through the error callback, with "not recognised".
using System;
using System.Collections.Generic;

namespace AlnoZa.RockIdHelper
{
	public class RockIdHelper
	{
		public const int NotRecognised = 1;

		/// <summary>Recognises the music of a file and answers through the callback.</summary>
		public void Analyze(string fileName, RockIdCallbackHelper callback, DictHelper result)
		{
			callback.OnError(fileName, NotRecognised, IntPtr.Zero);
		}
	}

	/// <summary>
	/// The two answers of a recognition: an error (file, error code, result) or the result (file, result).
	/// </summary>
	public class RockIdCallbackHelper
	{
		public delegate void ErrorDelegate(string fileName, int error, IntPtr result);
		public delegate void FinishDelegate(string fileName, IntPtr result);

		public readonly ErrorDelegate OnError;
		public readonly FinishDelegate OnFinish;

		public RockIdCallbackHelper(ErrorDelegate onError, FinishDelegate onFinish)
		{
			OnError = onError;
			OnFinish = onFinish;
		}
	}

	/// <summary>
	/// The tags a recognition found (artist, title, album, genre, track_number, artwork), by name.
	/// Made over the result of an answer; the stand-in's results are always empty.
	/// </summary>
	public class DictHelper
	{
		private readonly Dictionary<string, string> entries = new Dictionary<string, string>();

		public DictHelper()
		{
		}

		public DictHelper(IntPtr result)
		{
		}

		public void Clear()
		{
			entries.Clear();
		}

		/// <summary>The value of the tag; null when the recognition did not find it.</summary>
		public string Find(string name)
		{
			string value;
			return entries.TryGetValue(name, out value) ? value : null;
		}
	}
}
