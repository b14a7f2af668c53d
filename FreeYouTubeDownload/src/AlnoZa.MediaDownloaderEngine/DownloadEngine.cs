using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using AlnoZa.AppFx;
using AlnoZa.AVConverter;
using AlnoZa.GarreVik;
using AlnoZa.Utils;

namespace AlnoZa.MediaDownloaderEngine
{
	/// <summary>
	/// Downloads the videos of the links it is given, one task per link, on worker threads (the events come from them).
	/// A task first reads its link: DownloadUrlInfoEvent (Execution, then Completed with the title, or Failed), then
	/// DownloadPlaylistInfoEvent (Completed: FullVideoPlaylist holds the videos, with their titles; or Failed with the
	/// error), then for each video DownloadPlaylistItemInfoEvent(DownloadInfoForSinglePlaylistItem, Completed or Failed)
	/// once its files and cover are known, and last DownloadPlaylistItemInfoEvent(DownloadInfoForAllPlaylistItems,
	/// Completed) with the id of the last video. A single video is a playlist of one video, Id 1.
	/// Content is downloaded once asked for (StartDownload, StartDownloadContent; at once after the info unless
	/// WaitForConfirmationToDownloadContent), video by video (SlotsForContentDownload at a time): for each,
	/// DownloadPlaylistItemContentEvent(Execution), DownloadFileContentEvent(Execution with progress ..., Completed with
	/// OutputFileName), DownloadPlaylistItemContentEvent(Completed); then, unless NoMediaConvert,
	/// ConvertPlaylistItemFilesEvent(Execution), ConvertFileEvent(Execution with progress ..., Completed with Input-,
	/// Output- and ArtWorkFileName); always ConvertPlaylistItemFilesEvent(Completed) as the video's last event.
	/// A failure raises Failed in the events of its step (with DownloadException); a pause raises
	/// DownloadPlaylistItemContentEvent(Paused), a stop (Stoped). When no video of a task is left to do,
	/// CompleteTaskEvent; when no task has content left to do, FullCompleteEvent.
	/// </summary>
	public class DownloadEngine : IDisposable
	{
		public delegate void DownloadUrlInfoEventHandler(ulong taskId, OperationStatusType status, DownloadUrlInfoStatus info);
		public delegate void DownloadPlaylistInfoEventHandler(ulong taskId, OperationStatusType status, DownloadPlaylistInfoStatus info);
		public delegate void DownloadPlaylistItemInfoEventHandler(ulong taskId, ulong itemId, OperationEventType eventType, OperationStatusType status, DownloadPlaylistItemInfoStatus info);
		public delegate void DownloadPlaylistItemContentEventHandler(ulong taskId, ulong itemId, OperationStatusType status, DownloadPlaylistItemContentStatus info);
		public delegate void DownloadFileContentEventHandler(ulong taskId, ulong itemId, ulong sessionId, OperationStatusType status, DownloadFileContentStatus info);
		public delegate void ConvertFileEventHandler(ulong taskId, ulong itemId, ulong sessionId, OperationStatusType status, ConvertFileStatus info);
		public delegate void ConvertPlaylistItemFilesEventHandler(ulong taskId, ulong itemId, OperationStatusType status, ConvertPlaylistItemFilesStatus info);
		public delegate void CompleteTaskEventHandler(ulong taskId);
		public delegate void FullCompleteEventHandler();
		public delegate void DeleteTaskEventHandler(ulong taskId);

		public event DownloadUrlInfoEventHandler DownloadUrlInfoEvent;
		public event DownloadPlaylistInfoEventHandler DownloadPlaylistInfoEvent;
		public event DownloadPlaylistItemInfoEventHandler DownloadPlaylistItemInfoEvent;
		public event DownloadPlaylistItemContentEventHandler DownloadPlaylistItemContentEvent;
		public event DownloadFileContentEventHandler DownloadFileContentEvent;
		public event ConvertFileEventHandler ConvertFileEvent;
		public event ConvertPlaylistItemFilesEventHandler ConvertPlaylistItemFilesEvent;
		public event CompleteTaskEventHandler CompleteTaskEvent;
		public event FullCompleteEventHandler FullCompleteEvent;

		/// <summary>Invoking it removes the task (as Tasks.Remove); more handlers may be added.</summary>
		public DeleteTaskEventHandler DeleteTaskEvent;

		public readonly TaskCollection Tasks = new TaskCollection();
		internal readonly Dictionary<PropertyType, object> Defaults = new Dictionary<PropertyType, object>();
		internal readonly EngineStatistics Statistics = new EngineStatistics();
		internal readonly IAVConverter Converter = new AVConverter.AVConverter(Logger.GetLogger("AVConverter"));
		readonly ILogWriter log = Logger.GetLogger("DownloadEngine");
		long lastTaskId;
		long lastSessionId;
		bool disposed;

		public string ProxyServer = "";
		public int ProxyPort;
		public string ProxyLogin = "";
		public string ProxyPassword = "";
		public DownloadAlgorithmType DownloadAlgorithm;

		public DownloadEngine()
		{
			DeleteTaskEvent = id => Tasks.Remove(id);
			string videos = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
			OutputDirectoryForDownloadedFiles = string.IsNullOrEmpty(videos) ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : videos;
			OutputDirectoryForConvertedFiles = OutputDirectoryForDownloadedFiles;
		}

		public string OutputDirectoryForDownloadedFiles
		{
			get { return GetDefault(PropertyType.OutputDirectoryForDownloadedFiles) as string; }
			set { SetDefaultTaskProperty(PropertyType.OutputDirectoryForDownloadedFiles, value); }
		}

		public string OutputDirectoryForConvertedFiles
		{
			get { return GetDefault(PropertyType.OutputDirectoryForConvertedFiles) as string; }
			set { SetDefaultTaskProperty(PropertyType.OutputDirectoryForConvertedFiles, value); }
		}

		/// <summary>Adds a task for the link: a playlist link is read as a playlist, any other as one video.</summary>
		public ulong AddTask(string url)
		{
			return Add(url, null);
		}

		/// <summary>Adds a task that reads the link as one video (also a video link with a list).</summary>
		public ulong AddTaskAsSingle(string url)
		{
			return Add(url, false);
		}

		/// <summary>Adds a task that reads the list of the link (a video link with a list, or a playlist link).</summary>
		public ulong AddTaskAsPlaylist(string url)
		{
			return Add(url, true);
		}

		ulong Add(string url, bool? asPlaylist)
		{
			DownloadTask task = new DownloadTask(this, (ulong)Interlocked.Increment(ref lastTaskId), url, asPlaylist);
			Tasks.Add(task);
			task.StartDetection();
			return task.Id;
		}

		/// <summary>Sets a property for every task that has not set it itself (also for the tasks already added).</summary>
		public void SetDefaultTaskProperty(PropertyType property, object value)
		{
			lock (Defaults)
			{
				Defaults[property] = value;
			}
		}

		internal object GetDefault(PropertyType property)
		{
			lock (Defaults)
			{
				object value;
				return Defaults.TryGetValue(property, out value) ? value : null;
			}
		}

		/// <summary>Asks every task for its content, but those stopped by ITask.Stop (ITask.StartDownload starts these).</summary>
		public void StartDownloadContent()
		{
			foreach (DownloadTask task in Tasks.ToArray())
			{
				task.StartDownload(false);
			}
		}

		/// <summary>Stops the content downloads of all tasks; StartDownloadContent starts them again from the beginning.</summary>
		public void StopDownloadContent()
		{
			foreach (DownloadTask task in Tasks.ToArray())
			{
				task.StopContent(false);
			}
		}

		/// <summary>Stops every task, its reading of the info too.</summary>
		public void StopAll()
		{
			foreach (DownloadTask task in Tasks.ToArray())
			{
				task.StopContent(true);
				task.CancelDetection();
			}
		}

		public void ResumeAll()
		{
			foreach (DownloadTask task in Tasks.ToArray())
			{
				task.Resume();
			}
		}

		/// <summary>Transfer statistics of all content downloads since the engine was made (time in ms, speeds in bytes/s).</summary>
		public TDownloadStatistics GetDownloadStatistics()
		{
			return Statistics.Snapshot();
		}

		public void Dispose()
		{
			StopAll();
			disposed = true;
		}

		internal ulong NextSession()
		{
			return (ulong)Interlocked.Increment(ref lastSessionId);
		}

		internal CVideoDownloaderClass CreateDownloader()
		{
			CVideoDownloaderClass downloader = new CVideoDownloaderClass();
			downloader.SetProxy(ProxyServer, ProxyPort, ProxyLogin, ProxyPassword);
			return downloader;
		}

		internal VideoPlaylistClass CreatePlaylist()
		{
			VideoPlaylistClass playlist = new VideoPlaylistClass();
			playlist.SetProxy(ProxyServer, ProxyPort, ProxyLogin, ProxyPassword);
			return playlist;
		}

		internal void TaskCompleted(DownloadTask task, int generation)
		{
			Fire(task, generation, () => CompleteTaskEvent?.Invoke(task.Id));
			foreach (DownloadTask other in Tasks.ToArray())
			{
				if (other.HasContentToDo())
				{
					return;
				}
			}
			Fire(task, generation, () => FullCompleteEvent?.Invoke());
		}

		internal void OnUrlInfo(DownloadTask task, int generation, OperationStatusType status, DownloadUrlInfoStatus info)
		{
			Fire(task, generation, () => DownloadUrlInfoEvent?.Invoke(task.Id, status, info));
		}

		internal void OnPlaylistInfo(DownloadTask task, int generation, OperationStatusType status, DownloadPlaylistInfoStatus info)
		{
			Fire(task, generation, () => DownloadPlaylistInfoEvent?.Invoke(task.Id, status, info));
		}

		internal void OnItemInfo(DownloadTask task, int generation, ulong itemId, OperationEventType type, OperationStatusType status, DownloadPlaylistItemInfoStatus info)
		{
			Fire(task, generation, () => DownloadPlaylistItemInfoEvent?.Invoke(task.Id, itemId, type, status, info));
		}

		internal void OnItemContent(DownloadTask task, int generation, ulong itemId, OperationStatusType status, DownloadPlaylistItemContentStatus info)
		{
			Fire(task, generation, () => DownloadPlaylistItemContentEvent?.Invoke(task.Id, itemId, status, info));
		}

		internal void OnFileContent(DownloadTask task, int generation, ulong itemId, ulong session, OperationStatusType status, DownloadFileContentStatus info)
		{
			Fire(task, generation, () => DownloadFileContentEvent?.Invoke(task.Id, itemId, session, status, info));
		}

		internal void OnConvertFile(DownloadTask task, int generation, ulong itemId, ulong session, OperationStatusType status, ConvertFileStatus info)
		{
			Fire(task, generation, () => ConvertFileEvent?.Invoke(task.Id, itemId, session, status, info));
		}

		internal void OnConvertItemFiles(DownloadTask task, int generation, ulong itemId, OperationStatusType status, ConvertPlaylistItemFilesStatus info)
		{
			Fire(task, generation, () => ConvertPlaylistItemFilesEvent?.Invoke(task.Id, itemId, status, info));
		}

		// Raises an event of a task that is still there and still reading the same link; a handler's error must not end
		// the worker thread (and with it the program).
		void Fire(DownloadTask task, int generation, Action raise)
		{
			if (disposed || !task.IsCurrent(generation))
			{
				return;
			}
			try
			{
				raise();
			}
			catch (Exception ex)
			{
				log.Error("An event handler failed: " + ex);
			}
		}

		internal static DownloadException ToDownloadException(Exception ex)
		{
			DownloadException download = ex as DownloadException;
			if (download != null)
			{
				return download;
			}
			GarreVikException site = ex as GarreVikException;
			if (site != null)
			{
				return new DownloadException(site.ErrorCode, site.HttpStatus, site.Message);
			}
			if (ex is IOException && (ex.HResult & 0xFFFF) == 0x70)
			{
				return new DownloadException(120, ex.HResult, ex.Message);
			}
			return new DownloadException(0, ex.HResult, ex.Message);
		}
	}

	public class TaskCollection
	{
		readonly List<DownloadTask> tasks = new List<DownloadTask>();

		/// <summary>The task, or null.</summary>
		public ITask GetTaskById(ulong id)
		{
			lock (tasks)
			{
				return tasks.Find(t => t.Id == id);
			}
		}

		public bool Contains(ulong id)
		{
			return GetTaskById(id) != null;
		}

		/// <summary>Stops the task and forgets it: it raises no more events.</summary>
		public void Remove(ulong id)
		{
			DownloadTask task;
			lock (tasks)
			{
				task = tasks.Find(t => t.Id == id);
				tasks.Remove(task);
			}
			if (task != null)
			{
				task.Discard();
			}
		}

		internal void Add(DownloadTask task)
		{
			lock (tasks)
			{
				tasks.Add(task);
			}
		}

		internal DownloadTask[] ToArray()
		{
			lock (tasks)
			{
				return tasks.ToArray();
			}
		}
	}

	/// <summary>Counts what the content downloads send and receive (TDownloadStatistics).</summary>
	internal class EngineStatistics
	{
		readonly Stopwatch clock = Stopwatch.StartNew();
		readonly Dictionary<long, ulong> bytesPerSecond = new Dictionary<long, ulong>();
		ulong bytes, packets, maxPacket, errors, requests, emptyResponses, elapsed;
		long activeSince;
		int active;

		public void Begin()
		{
			lock (this)
			{
				if (active++ == 0)
				{
					activeSince = clock.ElapsedMilliseconds;
				}
			}
		}

		public void End()
		{
			lock (this)
			{
				if (--active == 0)
				{
					elapsed += (ulong)(clock.ElapsedMilliseconds - activeSince);
				}
			}
		}

		public void Request()
		{
			lock (this)
			{
				requests++;
			}
		}

		public void Error()
		{
			lock (this)
			{
				errors++;
			}
		}

		public void EmptyResponse()
		{
			lock (this)
			{
				emptyResponses++;
			}
		}

		public void Packet(int size)
		{
			lock (this)
			{
				bytes += (ulong)size;
				packets++;
				maxPacket = Math.Max(maxPacket, (ulong)size);
				long second = clock.ElapsedMilliseconds / 1000;
				ulong sum;
				bytesPerSecond.TryGetValue(second, out sum);
				bytesPerSecond[second] = sum + (ulong)size;
			}
		}

		public TDownloadStatistics Snapshot()
		{
			lock (this)
			{
				TDownloadStatistics s = new TDownloadStatistics();
				s.nDownloadedBytesCount = bytes;
				s.nElapsedTime = elapsed + (active > 0 ? (ulong)(clock.ElapsedMilliseconds - activeSince) : 0);
				s.nAverageSpeed = s.nElapsedTime > 0 ? bytes * 1000 / s.nElapsedTime : 0;
				s.nErrorCount = errors;
				s.nAverageSizeOfReceivedPacket = packets > 0 ? bytes / packets : 0;
				s.nReceivedPacketMaxSize = maxPacket;
				s.nRequestCount = requests;
				s.nEmptyResponseCount = emptyResponses;
				if (bytesPerSecond.Count > 0)
				{
					double mean = 0, variance = 0;
					foreach (ulong b in bytesPerSecond.Values)
					{
						mean += b;
					}
					mean /= bytesPerSecond.Count;
					foreach (ulong b in bytesPerSecond.Values)
					{
						variance += (b - mean) * (b - mean);
					}
					s.nSpeedDispersion = (ulong)Math.Sqrt(variance / bytesPerSecond.Count);
				}
				return s;
			}
		}
	}
}
