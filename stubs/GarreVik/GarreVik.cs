// Stand-in for the native GarreVik downloader library (COM classes CVideoDownloaderClass, VideoPlaylistClass):
// finds links in text, tells their type, reads the descriptions of videos and playlists from the video site
// (here the MediaSite stand-in, stubs/MediaSite) and downloads bytes over HTTP through the proxy that is set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace AlnoZa.GarreVik
{
	public enum URLType
	{
		Unknown,
		/// <summary>One video of the site.</summary>
		Youtube,
		Playlist,
		VideoInPlaylist,
		Vimeo,
		Dailymotion,
		Facebook,
		Instagram,
		SoundCloud
	}

	public interface IVideoPlaylistItem
	{
		string URL { get; }
		string Title { get; }
		uint Duration { get; }
	}

	/// <summary>An error of the site or of the connection: ErrorCode is the program's error code, HttpStatus the answer's.</summary>
	public class GarreVikException : Exception
	{
		public readonly ulong ErrorCode;
		public readonly int HttpStatus;

		public GarreVikException(ulong errorCode, int httpStatus, string message) : base(message)
		{
			ErrorCode = errorCode;
			HttpStatus = httpStatus;
		}
	}

	/// <summary>A video's description as the site gives it.</summary>
	public class VideoInfo
	{
		public string Title;
		public uint Duration;
		public DateTime UploadDate;
		public string CoverUrl;
		public List<VideoFile> Files = new List<VideoFile>();
	}

	public class VideoFile
	{
		public uint Id;
		public WebMediaFormatType FormatType;
		public string Extension;
		public uint Width;
		public uint Height;
		public ulong Size;
		public string Url;
	}

	/// <summary>Proxy settings and the HTTP requests that honour them.</summary>
	internal class GarreVikConnection
	{
		string proxyHost = "";
		int proxyPort;
		string proxyUser = "";
		string proxyPassword = "";

		public void SetProxy(string host, int port, string user, string password)
		{
			proxyHost = host ?? "";
			proxyPort = port;
			proxyUser = user ?? "";
			proxyPassword = password ?? "";
		}

		HttpWebRequest CreateRequest(string url)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Timeout = 30000;
			request.ReadWriteTimeout = 30000;
			if (proxyHost.Trim().Length == 0)
			{
				request.Proxy = null;
			}
			else
			{
				WebProxy proxy = new WebProxy(proxyHost.Trim(), proxyPort > 0 ? proxyPort : 80);
				if (proxyUser.Trim().Length > 0)
				{
					proxy.Credentials = new NetworkCredential(proxyUser, proxyPassword);
				}
				request.Proxy = proxy;
			}
			return request;
		}

		HttpWebResponse GetResponse(HttpWebRequest request)
		{
			try
			{
				return (HttpWebResponse)request.GetResponse();
			}
			catch (WebException ex)
			{
				HttpWebResponse response = ex.Response as HttpWebResponse;
				if (response == null)
				{
					throw new GarreVikException(400, (int)ex.Status, ex.Message);
				}
				int status = (int)response.StatusCode;
				response.Close();
				switch (status)
				{
					case 404:
					case 410:
						throw new GarreVikException(5022, status, "The requested video is not available");
					case 407:
						throw new GarreVikException(401, status, "The proxy refused the credentials");
					default:
						throw new GarreVikException(113, status, "The site answered " + status);
				}
			}
		}

		public string GetText(string url)
		{
			using (HttpWebResponse response = GetResponse(CreateRequest(url)))
			using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
			{
				return reader.ReadToEnd();
			}
		}

		/// <summary>Opens bytes from..to (inclusive) of url; length is the whole resource's length.</summary>
		public Stream OpenStream(string url, long from, long to, out long length)
		{
			HttpWebRequest request = CreateRequest(url);
			if (from > 0 || to >= 0)
			{
				if (to >= 0)
				{
					request.AddRange(from, to);
				}
				else
				{
					request.AddRange(from);
				}
			}
			HttpWebResponse response = GetResponse(request);
			length = response.ContentLength;
			string range = response.Headers["Content-Range"];
			int slash = range == null ? -1 : range.LastIndexOf('/');
			if (slash >= 0)
			{
				long.TryParse(range.Substring(slash + 1), out length);
			}
			else if (from > 0)
			{
				response.Close();
				throw new GarreVikException(113, (int)response.StatusCode, "The site does not serve parts of files");
			}
			return response.GetResponseStream();
		}

		public void SaveFile(string url, string fileName)
		{
			long length;
			using (Stream input = OpenStream(url, 0, -1, out length))
			using (FileStream output = File.Create(fileName))
			{
				input.CopyTo(output);
			}
		}
	}

	public class CVideoDownloaderClass
	{
		static readonly Regex LinkPattern = new Regex(@"https?://[^\s""'<>]+", RegexOptions.IgnoreCase);
		readonly GarreVikConnection connection = new GarreVikConnection();

		public void SetProxy(string host, int port, string user, string password)
		{
			connection.SetProxy(host, port, user, password);
		}

		/// <summary>The first http(s) link in the text, or null.</summary>
		public string ParseUrlFromText(string text)
		{
			Match match = LinkPattern.Match(text ?? "");
			return match.Success ? match.Value.TrimEnd('.', ',', ';', ')') : null;
		}

		public URLType ParseUrlType(string url)
		{
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
			{
				return URLType.Unknown;
			}
			string host = uri.Host.ToLowerInvariant();
			string[][] sites =
			{
				new[] { "vimeo.com", "Vimeo" }, new[] { "dailymotion.com", "Dailymotion" }, new[] { "facebook.com", "Facebook" },
				new[] { "instagram.com", "Instagram" }, new[] { "soundcloud.com", "SoundCloud" }
			};
			foreach (string[] site in sites)
			{
				if (host == site[0] || host.EndsWith("." + site[0]))
				{
					return (URLType)Enum.Parse(typeof(URLType), site[1]);
				}
			}
			string video = GetQueryValue(url, "v");
			string list = GetQueryValue(url, "list");
			string path = uri.AbsolutePath.ToLowerInvariant();
			if (path == "/watch" && video != null)
			{
				return list != null ? URLType.VideoInPlaylist : URLType.Youtube;
			}
			if (path == "/playlist" && list != null)
			{
				return URLType.Playlist;
			}
			return URLType.Unknown;
		}

		/// <summary>Reads the description of the video of a watch link from the site.</summary>
		public VideoInfo GetVideoInfo(string url)
		{
			string id = GetQueryValue(url, "v");
			if (id == null)
			{
				throw new GarreVikException(119, 0, "Not a video link: " + url);
			}
			VideoInfo info = new VideoInfo();
			foreach (KeyValuePair<string, string> entry in ReadDescription(connection.GetText(SiteRoot(url) + "get_video_info?video_id=" + Uri.EscapeDataString(id))))
			{
				switch (entry.Key)
				{
					case "title":
						info.Title = entry.Value;
						break;
					case "length_seconds":
						info.Duration = uint.Parse(entry.Value, CultureInfo.InvariantCulture);
						break;
					case "upload_date":
						info.UploadDate = DateTime.ParseExact(entry.Value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
						break;
					case "thumbnail_url":
						info.CoverUrl = entry.Value;
						break;
					case "file":
						// itag;extension;WIDTHxHEIGHT;size;url
						string[] parts = entry.Value.Split(new[] { ';' }, 5);
						string[] frame = parts[2].Split('x');
						VideoFile file = new VideoFile();
						file.Id = uint.Parse(parts[0], CultureInfo.InvariantCulture);
						file.Extension = "." + parts[1];
						file.FormatType = FormatFromExtension(parts[1]);
						file.Width = uint.Parse(frame[0], CultureInfo.InvariantCulture);
						file.Height = uint.Parse(frame[1], CultureInfo.InvariantCulture);
						file.Size = ulong.Parse(parts[3], CultureInfo.InvariantCulture);
						file.Url = parts[4];
						info.Files.Add(file);
						break;
				}
			}
			return info;
		}

		public Stream OpenStream(string url, long from, long to, out long length)
		{
			return connection.OpenStream(url, from, to, out length);
		}

		public void DownloadFile(string url, string fileName)
		{
			connection.SaveFile(url, fileName);
		}

		internal static WebMediaFormatType FormatFromExtension(string extension)
		{
			switch (extension.TrimStart('.').ToLowerInvariant())
			{
				case "mp4":
					return WebMediaFormatType.MEDIA_FORMAT_TYPE_MP4;
				case "flv":
					return WebMediaFormatType.MEDIA_FORMAT_TYPE_FLV;
				case "3gp":
					return WebMediaFormatType.MEDIA_FORMAT_TYPE_3GP;
				case "webm":
					return WebMediaFormatType.MEDIA_FORMAT_TYPE_WEBM;
				default:
					return WebMediaFormatType.MEDIA_FORMAT_TYPE_UNKNOWN;
			}
		}

		internal static string SiteRoot(string url)
		{
			return new Uri(url).GetLeftPart(UriPartial.Authority) + "/";
		}

		internal static string GetQueryValue(string url, string name)
		{
			int query = url.IndexOf('?');
			if (query < 0)
			{
				return null;
			}
			foreach (string pair in url.Substring(query + 1).Split('&', '#'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0 && pair.Substring(0, eq) == name && eq < pair.Length - 1)
				{
					return Uri.UnescapeDataString(pair.Substring(eq + 1));
				}
			}
			return null;
		}

		/// <summary>The site's descriptions: one "key=value" a line.</summary>
		internal static IEnumerable<KeyValuePair<string, string>> ReadDescription(string text)
		{
			foreach (string line in text.Split('\n'))
			{
				int eq = line.IndexOf('=');
				if (eq > 0)
				{
					yield return new KeyValuePair<string, string>(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
				}
			}
		}
	}

	public class VideoPlaylistClass
	{
		class Video : IVideoPlaylistItem
		{
			public string URL { get; set; }
			public string Title { get; set; }
			public uint Duration { get; set; }
		}

		readonly GarreVikConnection connection = new GarreVikConnection();
		readonly List<Video> videos = new List<Video>();
		Thread opening;
		Exception openError;

		public string Title { get; private set; }

		/// <summary>The link of the playlist's cover image.</summary>
		public string CoverUrl { get; private set; }

		public uint VideoCount
		{
			get { return (uint)videos.Count; }
		}

		public void SetProxy(string host, int port, string user, string password)
		{
			connection.SetProxy(host, port, user, password);
		}

		/// <summary>Starts reading the playlist of a playlist link (or of a video link with a list); see WaitForOpenComplete.</summary>
		public void Open(string url)
		{
			Close();
			opening = new Thread(() =>
			{
				try
				{
					Read(url);
				}
				catch (Exception ex)
				{
					openError = ex;
				}
			});
			opening.IsBackground = true;
			opening.Start();
		}

		void Read(string url)
		{
			string id = CVideoDownloaderClass.GetQueryValue(url, "list");
			if (id == null)
			{
				throw new GarreVikException(119, 0, "Not a playlist link: " + url);
			}
			string root = CVideoDownloaderClass.SiteRoot(url);
			foreach (KeyValuePair<string, string> entry in CVideoDownloaderClass.ReadDescription(connection.GetText(root + "get_playlist_info?list=" + Uri.EscapeDataString(id))))
			{
				if (entry.Key == "title")
				{
					Title = entry.Value;
				}
				else if (entry.Key == "thumbnail_url")
				{
					CoverUrl = entry.Value;
				}
				else if (entry.Key == "video")
				{
					// id;duration;title
					string[] parts = entry.Value.Split(new[] { ';' }, 3);
					Video video = new Video();
					video.URL = root + "watch?v=" + Uri.EscapeDataString(parts[0]);
					video.Duration = uint.Parse(parts[1], CultureInfo.InvariantCulture);
					video.Title = parts[2];
					videos.Add(video);
				}
			}
		}

		/// <summary>Waits for Open to finish; throws its error (a GarreVikException for the site's answers).</summary>
		public void WaitForOpenComplete()
		{
			if (opening != null)
			{
				opening.Join();
			}
			if (openError != null)
			{
				throw openError;
			}
		}

		public object get_Videos(uint index)
		{
			return videos[(int)index];
		}

		public void Close()
		{
			if (opening != null)
			{
				opening.Join();
			}
			videos.Clear();
			Title = CoverUrl = null;
			openError = null;
			opening = null;
		}
	}
}
