using System.Drawing;

namespace AlnoZa.Utils
{
	/// <summary>
	/// One row of the download list: a video or a playlist, or a video of a playlist.
	/// </summary>
	public class DliItem
	{
		public enum ItemState
		{
			Ready,
			PreReady,
			Opening,
			Enqueued,
			Downloading,
			Converting,
			Processing,
			Paused,
			Completed,
			Cancelled,
			Failed,
			/// <summary>
			/// Same value as Enqueued, so a switch may list only one of the two names.
			/// </summary>
			Queued = Enqueued
		}

		/// <summary>
		/// Kind 0 is a single video; Download and MultiItem are the older names of Video and Playlist.
		/// </summary>
		public enum ItemKind
		{
			Video,
			Playlist,
			/// <summary>
			/// These names share the values of Video and Playlist, so code comparing Kind cannot
			/// tell them apart.
			/// </summary>
			Download = Video,
			MultiItem = Playlist
		}

		public DliItem(string url)
		{
			Url = url;
		}

		public string Url { get; }

		public string Title { get; set; }

		public string Duration { get; set; }

		public string Status { get; set; }

		public string SelectedFormat { get; set; }

		public string EstimatedSize { get; set; }

		public Image Image { get; set; }

		/// <summary>
		/// A percentage from 0 to 100, as GetWeightedProgress reads it.
		/// </summary>
		public float Progress { get; set; }

		public ItemState State { get; set; }

		public ItemKind Kind { get; set; }

		public bool IsMultiItem
		{
			get { return Kind == ItemKind.Playlist; }
		}

		public bool Checked { get; set; }

		/// <summary>
		/// False for an item that is shown greyed out and counts as done.
		/// </summary>
		public bool Enabled { get; set; } = true;

		public int VideoCount { get; set; }

		public int CheckedVideoCount { get; set; }

		/// <summary>
		/// The item's <see cref="DliItemInfo"/>.
		/// </summary>
		public object UserData { get; set; }
	}
}
