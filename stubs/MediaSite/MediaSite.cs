// Stand-in for the video site: serves the videos and playlists described in a folder on 127.0.0.1 at the port given
// on the command line. Links look like the site's: /watch?v=ID, /playlist?list=ID, /watch?v=ID&list=ID; missing ids
// answer 404. FOLDER/videos/ID.txt describes a video (title, duration in seconds, upload date, cover colour, one
// "file=ITAG EXTENSION WIDTHxHEIGHT" line per file); FOLDER/playlists/ID.txt a playlist (title, one "video=ID" line
// per video). The media are made with ffmpeg when first asked for (a test picture and tone of the given length) and
// kept in the temp folder; files are sent at --rate KB/s (default 1024), in parts when asked (HTTP Range).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace MediaSite
{
	internal class MediaFile
	{
		public string Itag;
		public string Extension;
		public string Frame;
		public string Path;
	}

	internal class Video
	{
		public string Id;
		public string Title = "";
		public int Duration;
		public string Uploaded = "";
		public string Cover = "gray";
		public string CoverPath;
		public List<MediaFile> Files = new List<MediaFile>();
	}

	internal static class Program
	{
		static readonly object makeLock = new object();
		static string folder;
		static string cache = Path.Combine(Path.GetTempPath(), "MediaSite-cache");
		static int rate = 1024;

		static int Main(string[] args)
		{
			int port;
			if (args.Length < 1 || !int.TryParse(args[0], out port))
			{
				Console.Error.WriteLine("usage: MediaSite.exe PORT [FOLDER] [--rate KB/s]");
				return 2;
			}
			folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample");
			for (int i = 1; i < args.Length; i++)
			{
				if (args[i] == "--rate" && i + 1 < args.Length)
				{
					rate = int.Parse(args[++i]);
				}
				else
				{
					folder = Path.GetFullPath(args[i]);
				}
			}
			Directory.CreateDirectory(cache);
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("Listening on http://127.0.0.1:{0}/ serving {1}", port, folder);
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				Thread thread = new Thread(() => Serve(context));
				thread.IsBackground = true;
				thread.Start();
			}
		}

		static void Serve(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			HttpListenerResponse response = context.Response;
			string root = request.Url.GetLeftPart(UriPartial.Authority) + "/";
			try
			{
				string v = request.QueryString["v"] ?? request.QueryString["video_id"];
				string list = request.QueryString["list"];
				Video video = v == null ? null : ReadVideo(v);
				List<Video> playlist = null;
				string title = list == null ? null : ReadPlaylist(list, out playlist);
				switch (request.Url.AbsolutePath)
				{
					case "/watch":
						if (video == null)
						{
							goto default;
						}
						SendText(response, "text/html", VideoPage(video, root, title));
						break;
					case "/playlist":
						if (title == null)
						{
							goto default;
						}
						SendText(response, "text/html", PlaylistPage(title, list, playlist, root));
						break;
					case "/get_video_info":
						if (video == null)
						{
							goto default;
						}
						SendText(response, "text/plain", VideoInfo(video, root));
						break;
					case "/get_playlist_info":
						if (title == null)
						{
							goto default;
						}
						SendText(response, "text/plain", PlaylistInfo(title, playlist, root));
						break;
					case "/cover":
						if (video == null)
						{
							goto default;
						}
						SendFile(context, Make(video).CoverPath, "image/jpeg");
						break;
					case "/videoplayback":
						MediaFile file = video == null ? null : Make(video).Files.Find(f => f.Itag == request.QueryString["itag"]);
						if (file == null)
						{
							goto default;
						}
						SendFile(context, file.Path, "video/" + file.Extension);
						break;
					default:
						response.StatusCode = 404;
						SendText(response, "text/html", "<html><body><h1>404 Not Found</h1></body></html>");
						break;
				}
			}
			catch (Exception ex)
			{
				if (!(ex is HttpListenerException || ex is IOException))
				{
					Console.Error.WriteLine(ex);
					try
					{
						response.StatusCode = 500;
					}
					catch (InvalidOperationException)
					{
					}
				}
			}
			Console.WriteLine("{0} {1} {2}", request.HttpMethod, request.Url.PathAndQuery, response.StatusCode);
			try
			{
				response.Close();
			}
			catch (Exception)
			{
			}
		}

		// Ids are letters, digits, '-' and '_': anything else is a missing id.
		static string Describe(string kind, string id)
		{
			foreach (char c in id)
			{
				if (!char.IsLetterOrDigit(c) && c != '-' && c != '_')
				{
					return null;
				}
			}
			string path = Path.Combine(Path.Combine(folder, kind), id + ".txt");
			return File.Exists(path) ? File.ReadAllText(path) : null;
		}

		static Video ReadVideo(string id)
		{
			string text = Describe("videos", id);
			if (text == null)
			{
				return null;
			}
			Video video = new Video();
			video.Id = id;
			foreach (string line in text.Split('\n'))
			{
				string[] pair = line.Trim().Split(new[] { '=' }, 2);
				if (pair.Length < 2)
				{
					continue;
				}
				switch (pair[0])
				{
					case "title":
						video.Title = pair[1];
						break;
					case "duration":
						video.Duration = int.Parse(pair[1]);
						break;
					case "uploaded":
						video.Uploaded = pair[1];
						break;
					case "cover":
						video.Cover = pair[1];
						break;
					case "file":
						string[] parts = pair[1].Split(' ');
						video.Files.Add(new MediaFile { Itag = parts[0], Extension = parts[1], Frame = parts[2] });
						break;
				}
			}
			string stem = Path.Combine(cache, id + "-" + video.Duration + "-");
			video.CoverPath = stem + video.Cover + ".jpg";
			foreach (MediaFile file in video.Files)
			{
				file.Path = stem + file.Itag + "-" + file.Frame + "." + file.Extension;
			}
			return video;
		}

		static string ReadPlaylist(string id, out List<Video> videos)
		{
			videos = new List<Video>();
			string text = Describe("playlists", id);
			if (text == null)
			{
				return null;
			}
			string title = "";
			foreach (string line in text.Split('\n'))
			{
				string[] pair = line.Trim().Split(new[] { '=' }, 2);
				if (pair.Length == 2 && pair[0] == "title")
				{
					title = pair[1];
				}
				else if (pair.Length == 2 && pair[0] == "video")
				{
					videos.Add(ReadVideo(pair[1]) ?? new Video { Id = pair[1], Title = "[Deleted video]", Files = null });
				}
			}
			return title;
		}

		// Makes the cover and the files of a video with ffmpeg, once.
		static Video Make(Video video)
		{
			lock (makeLock)
			{
				Run(video.CoverPath, "-f lavfi -i color=c=" + video.Cover + ":size=320x180 -frames:v 1");
				foreach (MediaFile file in video.Files)
				{
					string[] frame = file.Frame.Split('x');
					string source = string.Format("-f lavfi -i testsrc=size={0}:rate=25:duration={1} -f lavfi -i sine=frequency=440:sample_rate=44100:duration={1} -shortest -b:v {2}k ", file.Frame, video.Duration, int.Parse(frame[1]) * 2);
					switch (file.Extension)
					{
						case "mp4":
							Run(file.Path, source + "-c:v libx264 -preset ultrafast -pix_fmt yuv420p -c:a aac -b:a 96k");
							break;
						case "webm":
							Run(file.Path, source + "-c:v libvpx -deadline realtime -cpu-used 8 -c:a libvorbis");
							break;
						case "flv":
							Run(file.Path, source + "-c:v flv -c:a libmp3lame -ar 44100 -b:a 96k");
							break;
						default:
							Run(file.Path, source + "-c:v mpeg4 -c:a aac -ar 8000 -ac 1 -b:a 12k");
							break;
					}
				}
			}
			return video;
		}

		static void Run(string output, string arguments)
		{
			if (File.Exists(output))
			{
				return;
			}
			string temporary = Path.Combine(Path.GetDirectoryName(output), Guid.NewGuid().ToString("N") + Path.GetExtension(output));
			ProcessStartInfo start = new ProcessStartInfo("ffmpeg", "-v error -y -nostdin " + arguments + " " + temporary);
			start.UseShellExecute = false;
			using (Process ffmpeg = Process.Start(start))
			{
				ffmpeg.WaitForExit();
				if (ffmpeg.ExitCode != 0)
				{
					throw new InvalidOperationException("ffmpeg failed to make " + output);
				}
			}
			try
			{
				File.Move(temporary, output);
			}
			catch (IOException)
			{
				File.Delete(temporary);
			}
		}

		static string VideoInfo(Video video, string root)
		{
			StringBuilder text = new StringBuilder();
			text.AppendFormat("title={0}\nlength_seconds={1}\nupload_date={2}\nthumbnail_url={3}cover?v={4}\n", video.Title, video.Duration, video.Uploaded, root, video.Id);
			foreach (MediaFile file in Make(video).Files)
			{
				text.AppendFormat("file={0};{1};{2};{3};{4}videoplayback?v={5}&itag={0}\n", file.Itag, file.Extension, file.Frame, new FileInfo(file.Path).Length, root, video.Id);
			}
			return text.ToString();
		}

		static string PlaylistInfo(string title, List<Video> videos, string root)
		{
			StringBuilder text = new StringBuilder("title=" + title + "\n");
			Video first = videos.Find(v => v.Files != null);
			if (first != null)
			{
				text.AppendFormat("thumbnail_url={0}cover?v={1}\n", root, first.Id);
			}
			foreach (Video video in videos)
			{
				text.AppendFormat("video={0};{1};{2}\n", video.Id, video.Duration, video.Title);
			}
			return text.ToString();
		}

		static string VideoPage(Video video, string root, string list)
		{
			StringBuilder html = new StringBuilder();
			html.AppendFormat("<html><head><title>{0}</title></head><body><h1>{0}</h1>", WebUtility.HtmlEncode(video.Title));
			if (list != null)
			{
				html.AppendFormat("<p>From the playlist {0}</p>", WebUtility.HtmlEncode(list));
			}
			html.AppendFormat("<img src=\"/cover?v={0}\"><p>{1} s, uploaded {2}</p><ul>", video.Id, video.Duration, video.Uploaded);
			foreach (MediaFile file in video.Files)
			{
				html.AppendFormat("<li><a href=\"/videoplayback?v={0}&amp;itag={1}\">{2} {3}</a></li>", video.Id, file.Itag, file.Extension, file.Frame);
			}
			return html.Append("</ul></body></html>").ToString();
		}

		static string PlaylistPage(string title, string list, List<Video> videos, string root)
		{
			StringBuilder html = new StringBuilder();
			html.AppendFormat("<html><head><title>{0}</title></head><body><h1>{0}</h1><ol>", WebUtility.HtmlEncode(title));
			foreach (Video video in videos)
			{
				html.AppendFormat("<li><a href=\"/watch?v={0}&amp;list={1}\">{2}</a></li>", video.Id, list, WebUtility.HtmlEncode(video.Title));
			}
			return html.Append("</ol></body></html>").ToString();
		}

		static void SendText(HttpListenerResponse response, string type, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			response.ContentType = type + "; charset=utf-8";
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		// Sends the file, or the part that the Range header asks for, at the site's rate.
		static void SendFile(HttpListenerContext context, string path, string type)
		{
			HttpListenerResponse response = context.Response;
			long size = new FileInfo(path).Length;
			long from = 0, to = size - 1;
			string range = context.Request.Headers["Range"];
			if (range != null && range.StartsWith("bytes="))
			{
				string[] bounds = range.Substring(6).Split('-');
				from = long.Parse(bounds[0]);
				if (bounds[1].Length > 0)
				{
					to = Math.Min(to, long.Parse(bounds[1]));
				}
				if (from > to)
				{
					response.StatusCode = 416;
					response.AddHeader("Content-Range", "bytes */" + size);
					return;
				}
				response.StatusCode = 206;
				response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", from, to, size));
			}
			response.AddHeader("Accept-Ranges", "bytes");
			response.ContentType = type;
			response.ContentLength64 = to - from + 1;
			using (FileStream input = File.OpenRead(path))
			{
				input.Position = from;
				byte[] buffer = new byte[16384];
				Stopwatch clock = Stopwatch.StartNew();
				long sent = 0;
				while (sent < to - from + 1)
				{
					int count = input.Read(buffer, 0, (int)Math.Min(buffer.Length, to - from + 1 - sent));
					response.OutputStream.Write(buffer, 0, count);
					sent += count;
					long due = sent * 1000 / (rate * 1024L) - clock.ElapsedMilliseconds;
					if (due > 0)
					{
						Thread.Sleep((int)due);
					}
				}
			}
		}
	}
}
