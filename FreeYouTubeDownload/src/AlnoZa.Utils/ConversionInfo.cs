namespace AlnoZa.Utils
{
	/// <summary>
	/// Tags written into a converted file.
	/// </summary>
	public class TagsInfo
	{
		public TagsInfo()
		{
		}

		public TagsInfo(string title, string artist, int track, string album, string year, string genre, string comment)
		{
			this.Title = title;
			this.Artist = artist;
			this.Track = track;
			this.Album = album;
			this.Year = year;
			this.Genre = genre;
			this.Comment = comment;
		}

		public string Title { get; set; }

		public string Artist { get; set; }

		public string Album { get; set; }

		public string Genre { get; set; }

		public string Year { get; set; }

		public int Track { get; set; }

		public string Comment { get; set; }

		public string ArtworkFileName { get; set; }
	}

	/// <summary>
	/// Tags of a conversion, and whether the cover picture goes into the file.
	/// </summary>
	public class ConversionInfo : TagsInfo
	{
		public ConversionInfo()
		{
		}

		/// <summary>
		/// Copies all tags and the artwork file. AttachPicture is taken only from another
		/// ConversionInfo, so plain tags keep the default true.
		/// </summary>
		public ConversionInfo(TagsInfo tags)
			: base(tags.Title, tags.Artist, tags.Track, tags.Album, tags.Year, tags.Genre, tags.Comment)
		{
			this.ArtworkFileName = tags.ArtworkFileName;
			ConversionInfo conversion = tags as ConversionInfo;
			if (conversion != null)
			{
				this.AttachPicture = conversion.AttachPicture;
			}
		}

		/// <summary>
		/// True by default, so a conversion made without settings embeds the cover.
		/// </summary>
		public bool AttachPicture { get; set; } = true;
	}

	/// <summary>
	/// What the tags dialog remembers for a playlist.
	/// </summary>
	public class TagsFormStateData
	{
		public TagsFormStateData()
		{
		}

		/// <summary>
		/// Copies both flags, so the copy can change without touching the source.
		/// </summary>
		public TagsFormStateData(TagsFormStateData other)
		{
			this.AutoNumberTracks = other.AutoNumberTracks;
			this.UseYear = other.UseYear;
		}

		public bool AutoNumberTracks { get; set; }

		public bool UseYear { get; set; }
	}

	/// <summary>
	/// The conversion of one downloaded file: its output file and its tags.
	/// </summary>
	public class ConversionItem
	{
		/// <summary>
		/// Starts with fresh dialog state, with both flags false.
		/// </summary>
		public ConversionItem(string inFileName, string outFileName, TagsInfo info, object preset)
			: this(inFileName, outFileName, info, preset, new TagsFormStateData())
		{
		}

		public ConversionItem(string inFileName, string outFileName, TagsInfo info, object preset, TagsFormStateData stateData)
		{
			this.OutFileName = outFileName;
			this.Info = info;
			this.StateData = stateData;
		}

		public string OutFileName { get; set; }

		public TagsInfo Info { get; set; }

		public TagsFormStateData StateData { get; set; }
	}
}
