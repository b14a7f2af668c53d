// Stand-in for the AVConverter module's tag writer: writes the tags of a converted file with the TagLibSharp package.
using System;
using System.IO;
using AlnoZa.Utils;

namespace AlnoZa.AVConverter
{
	public interface IMediaTagsWriter
	{
		bool Initialized { get; }
		void Init(object licenseKey);
		void Write(string fileName, ConversionInfo info);
	}

	public class MediaTagsWriter : IMediaTagsWriter
	{
		public bool Initialized { get; private set; }

		public void Init(object licenseKey)
		{
			Initialized = true;
		}

		/// <summary>Writes the tags (and the picture, when AttachPicture) into the file; a format without tags is left as it is.</summary>
		public void Write(string fileName, ConversionInfo info)
		{
			if (info == null || !File.Exists(fileName))
			{
				return;
			}
			try
			{
				using (TagLib.File file = TagLib.File.Create(fileName))
				{
					TagLib.Tag tag = file.Tag;
					tag.Title = info.Title;
					tag.Performers = string.IsNullOrEmpty(info.Artist) ? new string[0] : new[] { info.Artist };
					tag.Album = info.Album;
					tag.Genres = string.IsNullOrEmpty(info.Genre) ? new string[0] : new[] { info.Genre };
					tag.Comment = info.Comment;
					tag.Track = (uint)Math.Max(0, info.Track);
					uint year;
					tag.Year = uint.TryParse(info.Year, out year) ? year : 0;
					if (info.AttachPicture && File.Exists(info.ArtworkFileName))
					{
						tag.Pictures = new TagLib.IPicture[] { new TagLib.Picture(TagLib.ByteVector.FromPath(info.ArtworkFileName)) { Type = TagLib.PictureType.FrontCover } };
					}
					file.Save();
				}
			}
			catch (TagLib.UnsupportedFormatException)
			{
			}
		}
	}
}
