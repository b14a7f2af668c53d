/*
 * Runs one link of the download engine. ITask is its control surface, and DownloadTask keeps the
 * playlist, one Item per video with its own State, and the task-wide flags, all under one lock
 * (sync). Detect reads the link and each video's files on a background thread. Schedule then moves
 * Queued items (or Downloaded ones, once conversion is allowed) to Running, up to
 * SlotsForContentDownload at a time; each runs Run on its own thread, which downloads, converts
 * and reports through the engine's On* methods. The public methods only change states under the
 * lock and queue Schedule. Every piece of work carries the generation it started in, so the engine
 * drops its events after Restart, CancelDetection or removal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using AlnoZa.GarreVik;

namespace AlnoZa.MediaDownloaderEngine
{
	/// <summary>
	/// One link of the engine. itemId is a video's DownloadVideoPlaylistItem.Id (1 for a single video). The methods only
	/// change the task's state and return; the work and its events go on in the task's threads.
	/// </summary>
	public interface ITask
	{
		ulong Id { get; }
		/// <summary>The link's videos; empty until DownloadPlaylistInfoEvent(Completed).</summary>
		DownloadVideoPlaylist FullVideoPlaylist { get; }
		ISettingsGetter SettingsGetter { get; }
		ISettingsSetter SettingsSetter { get; }
		OperationStatusType GetDownloadContentStatus();
		/// <summary>Asks for the content: every selected video not done yet (also paused or stopped ones) is downloaded.</summary>
		void StartDownload();
		/// <summary>Pauses the content download; what is downloaded stays, Resume goes on from there.</summary>
		void Pause();
		void Pause(ulong itemId);
		void Resume();
		void Resume(ulong itemId);
		/// <summary>Stops the content download and drops what was downloaded of unfinished files.</summary>
		void Stop();
		void Stop(ulong itemId);
		/// <summary>Reads the link again from the start (the videos too); the content waits to be asked for.</summary>
		void Restart();
		/// <summary>Reads one video's info again; it is downloaded then if the task's content is asked for.</summary>
		void Restart(ulong itemId);
		/// <summary>Downloads every selected video that is not completed again from the start.</summary>
		void RestartDownload();
		void RestartDownload(ulong itemId);
		/// <summary>Whether a video is downloaded with the task's content (all are, at first).</summary>
		void SelectToDownloadContent(ulong itemId, bool select);
		void AddFileToDownload(MediaFileOptions file);
		void ClearFilesToDownload();
		void ClearFilesToDownload(ulong itemId);
		void AddDownloadRule(DownloadVideoFileRule rule);
		void ClearDownloadRules();
	}

	internal class DownloadTask : ITask, ISettingsGetter, ISettingsSetter
	{
		/// <summary>
		/// An item starts as Detecting and becomes Idle or InfoFailed. Idle becomes Queued when
		/// content is requested and the item is selected, and Queued becomes Running. Running ends
		/// as Downloaded (waiting for convert confirmation), Completed, Failed, or the CancelTo
		/// state (Paused, Stopped or Queued).
		/// </summary>
		enum State
		{
			Detecting,
			InfoFailed,
			Idle,
			Queued,
			Running,
			Paused,
			Stopped,
			Downloaded,
			Completed,
			Failed
		}

		/// <summary>
		/// Partial survives a pause so that Resume continues the same file. DownloadedFile lets a
		/// later run skip straight to conversion. Cancel is created by Schedule for each run, and
		/// CancelTo tells Run which state to fall back to when that token is cancelled.
		/// </summary>
		class Item
		{
			public DownloadVideoPlaylistItem Info;
			public State State = State.Detecting;
			public bool Selected = true;
			public MediaFileOptions File;
			public FileDownload Partial;
			public string DownloadedFile;
			public CancellationTokenSource Cancel;
			public State CancelTo;

			public void DropPartial()
			{
				if (Partial != null)
				{
					Partial.Delete();
					Partial = null;
				}
			}
		}

		readonly object sync = new object();
		readonly DownloadEngine engine;
		readonly string url;
		readonly bool? asPlaylist;
		readonly Dictionary<PropertyType, object> settings = new Dictionary<PropertyType, object>();
		readonly List<DownloadVideoFileRule> rules = new List<DownloadVideoFileRule>();
		List<Item> items = new List<Item>();
		DownloadVideoPlaylist playlist = new DownloadVideoPlaylist();
		/// <summary>
		/// Captured by every detection and run when it starts. Restart and CancelDetection increase
		/// it, which makes older work stale.
		/// </summary>
		int generation;
		/// <summary>
		/// requested means content is asked for and not yet finished. convertConfirmed is set only
		/// by a StartDownload that confirms conversion, not by the automatic start after detection.
		/// </summary>
		bool removed, detected, detectionFailed, requested, paused, stopped, convertConfirmed;

		public DownloadTask(DownloadEngine engine, ulong id, string url, bool? asPlaylist)
		{
			this.engine = engine;
			Id = id;
			this.url = url;
			this.asPlaylist = asPlaylist;
		}

		public ulong Id { get; private set; }

		public DownloadVideoPlaylist FullVideoPlaylist
		{
			get { return playlist; }
		}

		public ISettingsGetter SettingsGetter
		{
			get { return this; }
		}

		public ISettingsSetter SettingsSetter
		{
			get { return this; }
		}

		public bool ContainsKey(PropertyType property)
		{
			lock (sync)
			{
				if (settings.ContainsKey(property))
				{
					return true;
				}
			}
			// A default whose value is null counts as not set.
			return engine.GetDefault(property) != null;
		}

		public object GetProperty(PropertyType property)
		{
			lock (sync)
			{
				// This property is built live from the items' File values and is never stored in
				// settings.
				if (property == PropertyType.FilesForContentDownloading)
				{
					return items.FindAll(i => i.File != null).ConvertAll(i => i.File);
				}
				object value;
				if (settings.TryGetValue(property, out value))
				{
					return value;
				}
			}
			// The engine default is read after sync is released, so this lock and the engine's
			// Defaults lock are never held together.
			return engine.GetDefault(property);
		}

		public void SetProperty(PropertyType property, object value)
		{
			lock (sync)
			{
				settings[property] = value;
			}
		}

		bool GetBool(PropertyType property)
		{
			object value = GetProperty(property);
			return value != null && Convert.ToBoolean(value);
		}

		int GetInt(PropertyType property)
		{
			object value = GetProperty(property);
			// A missing setting gives 0; callers that need a count clamp it with Math.Max(1, ...).
			return value == null ? 0 : Convert.ToInt32(value);
		}

		internal bool IsCurrent(int generationOfWork)
		{
			return !removed && generation == generationOfWork;
		}

		internal bool HasContentToDo()
		{
			lock (sync)
			{
				// The engine raises FullCompleteEvent only when this is false for every task.
				return requested && !detectionFailed;
			}
		}

		public OperationStatusType GetDownloadContentStatus()
		{
			lock (sync)
			{
				if (stopped)
				{
					return OperationStatusType.Stoped;
				}
				if (!requested)
				{
					// Example: with one Completed item, one Failed item and one unselected Idle
					// item, the result is Completed. If no item has completed, the result is None.
					bool done = items.Exists(i => i.State == State.Completed) && items.TrueForAll(i => !i.Selected || i.State == State.Completed || i.State == State.Failed || i.State == State.InfoFailed);
					return done ? OperationStatusType.Completed : OperationStatusType.None;
				}
				if (items.Exists(i => i.State == State.Running))
				{
					return OperationStatusType.Execution;
				}
				// Content is requested but nothing runs, so the task is waiting either because of
				// a pause or for a slot or for info.
				return paused ? OperationStatusType.Paused : OperationStatusType.Pending;
			}
		}

		internal void StartDetection()
		{
			int work;
			lock (sync)
			{
				work = generation;
			}
			StartThread(() => Detect(work));
		}

		internal void CancelDetection()
		{
			lock (sync)
			{
				// This does not interrupt calls that are blocking. A running Detect returns at its
				// next generation check, and Fire drops its events.
				generation++;
			}
		}

		internal void Discard()
		{
			// Set before stopping, so that events from work still running are dropped.
			removed = true;
			StopContent(true);
		}

		public void StartDownload()
		{
			StartDownload(true);
		}

		internal void StartDownload(bool evenIfStopped, bool confirmsConvert = true)
		{
			lock (sync)
			{
				// A stopped task is started again only by the ITask StartDownload call
				// (evenIfStopped true), not by the engine-wide StartDownloadContent.
				if (detectionFailed || (stopped && !evenIfStopped))
				{
					return;
				}
				requested = true;
				paused = stopped = false;
				// Once confirmed, conversion stays confirmed. The automatic start after detection
				// passes false.
				convertConfirmed = convertConfirmed || confirmsConvert;
				foreach (Item item in items)
				{
					// Items still Detecting are queued later by Fill. Running, Downloaded,
					// Completed, Failed and InfoFailed items are left as they are.
					if (item.Selected && (item.State == State.Idle || item.State == State.Stopped || item.State == State.Paused))
					{
						item.State = State.Queued;
					}
				}
			}
			// Schedule runs on a pool thread, so the caller returns at once.
			ScheduleLater();
		}

		public void Pause()
		{
			lock (sync)
			{
				if (!requested)
				{
					return;
				}
				paused = true;
				items.ForEach(PauseItem);
			}
		}

		public void Pause(ulong itemId)
		{
			lock (sync)
			{
				Item item = Find(itemId);
				if (item != null)
				{
					PauseItem(item);
				}
			}
		}

		void PauseItem(Item item)
		{
			// A queued item pauses at once. A running one is cancelled, and Run then sets Paused
			// and keeps its partial file.
			if (item.State == State.Queued)
			{
				item.State = State.Paused;
			}
			else if (item.State == State.Running)
			{
				CancelItem(item, State.Paused);
			}
		}

		public void Resume()
		{
			lock (sync)
			{
				paused = false;
				foreach (Item item in items)
				{
					if (item.State == State.Paused)
					{
						item.State = State.Queued;
						// requested is set again only when there is a paused item to resume.
						requested = true;
					}
				}
			}
			ScheduleLater();
		}

		public void Resume(ulong itemId)
		{
			lock (sync)
			{
				Item item = Find(itemId);
				if (item != null && item.State == State.Paused)
				{
					item.State = State.Queued;
					requested = true;
					paused = false;
				}
			}
			ScheduleLater();
		}

		public void Stop()
		{
			StopContent(true);
		}

		internal void StopContent(bool byUser)
		{
			lock (sync)
			{
				requested = paused = false;
				// Passing false (StopDownloadContent, Restart) leaves stopped clear, so
				// StartDownloadContent can start the task again.
				stopped = byUser;
				items.ForEach(StopItem);
			}
		}

		public void Stop(ulong itemId)
		{
			lock (sync)
			{
				Item item = Find(itemId);
				if (item != null)
				{
					StopItem(item);
				}
			}
			// Scheduling frees the slot for another item, and it lets the task complete if nothing
			// is left.
			ScheduleLater();
		}

		void StopItem(Item item)
		{
			if (item.State == State.Running)
			{
				// Run's catch block drops the partial file, because CancelTo is not Paused.
				CancelItem(item, State.Stopped);
			}
			else if (item.State == State.Queued || item.State == State.Paused || item.State == State.Downloaded)
			{
				item.DropPartial();
				item.DownloadedFile = null;
				item.State = State.Stopped;
			}
		}

		public void Restart()
		{
			lock (sync)
			{
				// Running items are cancelled; after the generation bump, their events are
				// dropped.
				StopContent(false);
				generation++;
				items = new List<Item>();
				DownloadVideoPlaylist empty = new DownloadVideoPlaylist();
				// Keeps the single-or-list kind until detection reports it again.
				empty.ItIsSingleMediaSource = playlist.ItIsSingleMediaSource;
				playlist = empty;
				detected = detectionFailed = false;
			}
			StartDetection();
		}

		public void Restart(ulong itemId)
		{
			int work;
			Item item;
			lock (sync)
			{
				item = Find(itemId);
				if (item == null || item.State == State.Detecting)
				{
					return;
				}
				// A running item is cancelled first. Its Run then sees Detecting and leaves the
				// state alone.
				StopItem(item);
				item.State = State.Detecting;
				work = generation;
			}
			StartThread(() =>
			{
				// If content is requested, Fill queues the item, and the following Schedule starts
				// it.
				DetectItem(item, engine.CreateDownloader(), work);
				Schedule();
			});
		}

		public void RestartDownload()
		{
			lock (sync)
			{
				foreach (Item item in items)
				{
					if (item.Selected && item.State != State.Completed)
					{
						RestartItem(item);
					}
				}
			}
			ScheduleLater();
		}

		public void RestartDownload(ulong itemId)
		{
			lock (sync)
			{
				Item item = Find(itemId);
				if (item != null)
				{
					RestartItem(item);
				}
			}
			ScheduleLater();
		}

		void RestartItem(Item item)
		{
			// Items without info have no files to download.
			if (item.State == State.Detecting || item.State == State.InfoFailed)
			{
				return;
			}
			requested = true;
			paused = stopped = false;
			if (item.State == State.Running)
			{
				// Run's catch block drops the partial file, sets the item to Queued, raises no
				// Paused or Stopped event, and its final Schedule starts the item again.
				CancelItem(item, State.Queued);
				return;
			}
			// Any other state, Completed included when this is called for one item, restarts from
			// nothing.
			item.DropPartial();
			item.DownloadedFile = null;
			item.State = State.Queued;
		}

		public void SelectToDownloadContent(ulong itemId, bool select)
		{
			lock (sync)
			{
				Item item = Find(itemId);
				if (item == null)
				{
					return;
				}
				item.Selected = select;
				// Deselecting only removes an item from the queue; a running item goes on.
				if (!select && item.State == State.Queued)
				{
					item.State = State.Idle;
				}
				else if (select && requested && item.State == State.Idle)
				{
					item.State = State.Queued;
				}
			}
			ScheduleLater();
		}

		public void AddFileToDownload(MediaFileOptions file)
		{
			lock (sync)
			{
				// Ids that match no item are ignored.
				Item item = Find(file.ItemId);
				if (item != null)
				{
					item.File = file;
				}
			}
		}

		public void ClearFilesToDownload()
		{
			lock (sync)
			{
				items.ForEach(i => i.File = null);
			}
		}

		public void ClearFilesToDownload(ulong itemId)
		{
			lock (sync)
			{
				Item item = Find(itemId);
				if (item != null)
				{
					item.File = null;
				}
			}
		}

		public void AddDownloadRule(DownloadVideoFileRule rule)
		{
			lock (sync)
			{
				rules.Add(rule);
			}
		}

		public void ClearDownloadRules()
		{
			lock (sync)
			{
				rules.Clear();
			}
		}

		Item Find(ulong itemId)
		{
			// Info.Id is the 1-based position in the list.
			return items.Find(i => i.Info.Id == itemId);
		}

		void CancelItem(Item item, State then)
		{
			item.CancelTo = then;
			item.Cancel.Cancel();
		}

		static void StartThread(ThreadStart work)
		{
			Thread thread = new Thread(work);
			thread.IsBackground = true;
			thread.Start();
		}

		void ScheduleLater()
		{
			ThreadPool.QueueUserWorkItem(state => Schedule());
		}

		// Starts the queued videos that have a slot; raises CompleteTaskEvent when nothing is left to do.
		void Schedule()
		{
			List<Item> start = new List<Item>();
			int work;
			bool complete = false;
			lock (sync)
			{
				work = generation;
				if (removed || !requested || paused)
				{
					return;
				}
				// Downloaded items only wait for this to be true before running again to convert.
				bool convertAllowed = convertConfirmed || !GetBool(PropertyType.WaitForConfirmationToConvert);
				int running = items.FindAll(i => i.State == State.Running).Count;
				// A missing or zero setting gives one slot.
				int slots = Math.Max(1, GetInt(PropertyType.SlotsForContentDownload));
				foreach (Item item in items)
				{
					// Example: with 2 slots, one item Running and two Queued, only the first
					// queued item starts.
					if (running < slots && (item.State == State.Queued || (item.State == State.Downloaded && convertAllowed)))
					{
						item.State = State.Running;
						item.Cancel = new CancellationTokenSource();
						running++;
						start.Add(item);
					}
				}
				// Stopped, Failed, InfoFailed, Completed and Idle items do not hold the task open.
				// Detection must have finished, otherwise items still to come could be missed.
				if (running == 0 && detected && !items.Exists(i => i.State == State.Queued || i.State == State.Paused || i.State == State.Downloaded || i.State == State.Detecting))
				{
					requested = false;
					complete = true;
				}
			}
			// Threads start outside the lock, each with the item and token taken while the lock
			// was held.
			foreach (Item item in start)
			{
				Item started = item;
				StartThread(() => Run(started, work, started.Cancel.Token));
			}
			if (complete)
			{
				// The engine may raise FullCompleteEvent after this.
				engine.TaskCompleted(this, work);
			}
		}

		void Detect(int work)
		{
			engine.OnUrlInfo(this, work, OperationStatusType.Execution, new DownloadUrlInfoStatus());
			CVideoDownloaderClass downloader = engine.CreateDownloader();
			DownloadVideoPlaylist found = new DownloadVideoPlaylist();
			VideoInfo single = null;
			try
			{
				URLType type = downloader.ParseUrlType(url);
				// With asPlaylist null, only playlist links are read as lists. For example,
				// AddTaskAsPlaylist on a plain video link fails here with error 119.
				bool list = asPlaylist ?? type == URLType.Playlist;
				if ((type != URLType.Youtube && type != URLType.Playlist && type != URLType.VideoInPlaylist) || (list && type == URLType.Youtube))
				{
					throw new GarreVikException(119, 0, "This link is not supported: " + url);
				}
				if (list)
				{
					VideoPlaylistClass reader = engine.CreatePlaylist();
					try
					{
						reader.Open(url);
						reader.WaitForOpenComplete();
						found.Title = reader.Title;
						found.CoverPath = SaveCover(downloader, reader.CoverUrl);
						for (uint i = 0; i < reader.VideoCount; i++)
						{
							IVideoPlaylistItem video = (IVideoPlaylistItem)reader.get_Videos(i);
							// Ids are 1-based positions in the list.
							found.Items.Add(new DownloadVideoPlaylistItem { Id = i + 1, Url = video.URL, Title = video.Title, Duration = video.Duration });
						}
					}
					finally
					{
						reader.Close();
					}
				}
				else
				{
					// For a single video, the info is read once here and then given to Fill below.
					single = downloader.GetVideoInfo(url);
					found.ItIsSingleMediaSource = true;
					found.Title = single.Title;
					found.Items.Add(new DownloadVideoPlaylistItem { Id = 1, Url = url });
				}
			}
			catch (Exception ex)
			{
				DownloadException error = DownloadEngine.ToDownloadException(ex);
				lock (sync)
				{
					if (work != generation)
					{
						// Stale work ends without any event.
						return;
					}
					detectionFailed = true;
				}
				engine.OnUrlInfo(this, work, OperationStatusType.Failed, new DownloadUrlInfoStatus { OccurredException = error });
				engine.OnPlaylistInfo(this, work, OperationStatusType.Failed, new DownloadPlaylistInfoStatus { OccurredException = error });
				return;
			}
			lock (sync)
			{
				if (work != generation)
				{
					return;
				}
				// Items are replaced only while this detection is still current.
				playlist = found;
				items = found.Items.ConvertAll(i => new Item { Info = i });
			}
			engine.OnUrlInfo(this, work, OperationStatusType.Completed, new DownloadUrlInfoStatus { Progress = 100, Title = found.Title });
			engine.OnPlaylistInfo(this, work, OperationStatusType.Completed, new DownloadPlaylistInfoStatus { Progress = 100 });
			if (!GetBool(PropertyType.WaitForConfirmationToDownloadContent))
			{
				// Items are still Detecting at this point, so this only sets requested. Fill then
				// queues each item as its info arrives, and the Schedule after each item starts it
				// while later items are still being read.
				StartDownload(false, false);
			}
			foreach (Item item in items)
			{
				if (single != null)
				{
					Fill(item, single, downloader, work);
				}
				else
				{
					DetectItem(item, downloader, work);
				}
				Schedule();
			}
			lock (sync)
			{
				if (work != generation)
				{
					return;
				}
				// Until this is set, Schedule cannot declare the task complete.
				detected = true;
			}
			// The id is 0 for an empty playlist.
			ulong last = items.Count == 0 ? 0 : items[items.Count - 1].Info.Id;
			engine.OnItemInfo(this, work, last, OperationEventType.DownloadInfoForAllPlaylistItems, OperationStatusType.Completed, new DownloadPlaylistItemInfoStatus { Progress = 100 });
			Schedule();
		}

		void DetectItem(Item item, CVideoDownloaderClass downloader, int work)
		{
			try
			{
				Fill(item, downloader.GetVideoInfo(item.Info.Url), downloader, work);
			}
			catch (Exception ex)
			{
				lock (sync)
				{
					item.State = State.InfoFailed;
				}
				engine.OnItemInfo(this, work, item.Info.Id, OperationEventType.DownloadInfoForSinglePlaylistItem, OperationStatusType.Failed, new DownloadPlaylistItemInfoStatus { OccurredException = DownloadEngine.ToDownloadException(ex) });
			}
		}

		void Fill(Item item, VideoInfo info, CVideoDownloaderClass downloader, int work)
		{
			DownloadVideoPlaylistItem video = item.Info;
			video.Title = info.Title;
			video.Duration = info.Duration;
			video.UploadDate = info.UploadDate;
			video.CoverPath = SaveCover(downloader, info.CoverUrl);
			video.Files = info.Files.ConvertAll(f => new DownloadVideoFile { Id = f.Id, FrameWidth = f.Width, FrameHeight = f.Height, Size = f.Size, FormatType = f.FormatType, Extension = f.Extension, Url = f.Url });
			lock (sync)
			{
				// The state goes to Idle before the event. Queuing happens afterwards, because
				// content may have been requested while the info was being read.
				item.State = State.Idle;
			}
			engine.OnItemInfo(this, work, video.Id, OperationEventType.DownloadInfoForSinglePlaylistItem, OperationStatusType.Completed, new DownloadPlaylistItemInfoStatus { Progress = 100 });
			lock (sync)
			{
				if (requested && item.Selected && item.State == State.Idle)
				{
					item.State = State.Queued;
				}
			}
		}

		static string SaveCover(CVideoDownloaderClass downloader, string coverUrl)
		{
			if (string.IsNullOrEmpty(coverUrl))
			{
				return null;
			}
			// GetTempFileName creates the file. It is deleted if the download fails, and null is
			// returned.
			string path = Path.GetTempFileName();
			try
			{
				downloader.DownloadFile(coverUrl, path);
				return path;
			}
			catch (Exception)
			{
				File.Delete(path);
				return null;
			}
		}

		// Downloads (and converts) one video; runs on a thread of its own.
		void Run(Item item, int work, CancellationToken token)
		{
			ulong id = item.Info.Id;
			ulong session = engine.NextSession();
			bool converting = false;
			try
			{
				// A non-null DownloadedFile means an earlier run stopped at Downloaded, so this
				// run only converts.
				if (item.DownloadedFile == null)
				{
					engine.OnItemContent(this, work, id, OperationStatusType.Execution, new DownloadPlaylistItemContentStatus());
					string file = Download(item, token, p => engine.OnFileContent(this, work, id, session, OperationStatusType.Execution, new DownloadFileContentStatus { Progress = p }));
					item.DownloadedFile = file;
					engine.OnFileContent(this, work, id, session, OperationStatusType.Completed, new DownloadFileContentStatus { Progress = 100, OutputFileName = file });
					engine.OnItemContent(this, work, id, OperationStatusType.Completed, new DownloadPlaylistItemContentStatus { Progress = 100 });
					lock (sync)
					{
						// The item stays Downloaded without any convert event. The finally block's
						// Schedule starts it again once StartDownload confirms conversion.
						if (!GetBool(PropertyType.NoMediaConvert) && !convertConfirmed && GetBool(PropertyType.WaitForConfirmationToConvert))
						{
							item.State = State.Downloaded;
							return;
						}
					}
				}
				if (!GetBool(PropertyType.NoMediaConvert))
				{
					converting = true;
					ConvertItem(item, work, session, token);
				}
				lock (sync)
				{
					item.State = State.Completed;
				}
				engine.OnConvertItemFiles(this, work, id, OperationStatusType.Completed, new ConvertPlaylistItemFilesStatus { Progress = 100 });
			}
			catch (Exception ex)
			{
				// A cancellation is recognised by the token, whatever exception type ended the
				// work.
				if (token.IsCancellationRequested)
				{
					State then;
					lock (sync)
					{
						then = item.CancelTo;
						// Restart(itemId) may have put the video back to Detecting meanwhile.
						if (item.State == State.Running)
						{
							item.State = then;
						}
						if (then != State.Paused)
						{
							item.DropPartial();
							item.DownloadedFile = null;
						}
					}
					// CancelTo Queued comes from RestartDownload and raises no event.
					if (then != State.Queued)
					{
						engine.OnItemContent(this, work, id, then == State.Paused ? OperationStatusType.Paused : OperationStatusType.Stoped, new DownloadPlaylistItemContentStatus());
					}
				}
				else
				{
					DownloadException error = DownloadEngine.ToDownloadException(ex);
					lock (sync)
					{
						item.State = State.Failed;
						item.DropPartial();
					}
					// The failure is reported by the events of the step that failed.
					if (converting)
					{
						engine.OnConvertFile(this, work, id, session, OperationStatusType.Failed, new ConvertFileStatus { OccurredException = error });
						engine.OnConvertItemFiles(this, work, id, OperationStatusType.Failed, new ConvertPlaylistItemFilesStatus { OccurredException = error });
					}
					else
					{
						engine.OnFileContent(this, work, id, session, OperationStatusType.Failed, new DownloadFileContentStatus { OccurredException = error });
						engine.OnItemContent(this, work, id, OperationStatusType.Failed, new DownloadPlaylistItemContentStatus { OccurredException = error });
					}
				}
			}
			finally
			{
				// Always frees the slot and lets the next item or the task's completion follow.
				Schedule();
			}
		}

		string Download(Item item, CancellationToken token, Action<float> progress)
		{
			// A Partial that is not null is a paused download, so its target and data are reused.
			if (item.Partial == null)
			{
				DownloadVideoFile file;
				string name;
				lock (sync)
				{
					file = ChooseFile(item);
					name = item.File != null && !string.IsNullOrEmpty(item.File.FileName) ? item.File.FileName : item.Info.Title;
				}
				if (file == null)
				{
					throw new DownloadException(113, 0, "The video has no file to download");
				}
				string folder = (string)GetProperty(PropertyType.OutputDirectoryForDownloadedFiles);
				Directory.CreateDirectory(folder);
				// FreeFileName reserves the name by creating an empty file there.
				string target = FreeFileName(Path.Combine(folder, SafeName(name) + file.Extension), GetBool(PropertyType.OverrideExistingFiles));
				item.Partial = new FileDownload(engine, file.Url, target, (long)file.Size, Math.Max(1, GetInt(PropertyType.SingleDownloadThreadCount)));
			}
			item.Partial.Run(token, progress);
			string result = item.Partial.FileName;
			// Cleared only on success; after an exception, Run decides whether it is kept.
			item.Partial = null;
			return result;
		}

		// The file set with AddFileToDownload; else the one the first fitting rule asks for; else the biggest frame.
		DownloadVideoFile ChooseFile(Item item)
		{
			List<DownloadVideoFile> files = item.Info.Files;
			if (item.File != null)
			{
				DownloadVideoFile chosen = files.Find(f => f.Id == item.File.FileId);
				if (chosen != null)
				{
					return chosen;
				}
			}
			foreach (DownloadVideoFileRule rule in rules)
			{
				DownloadVideoFile best = null;
				foreach (DownloadVideoFile f in files)
				{
					// The closest frame height wins, and ties keep the first. For example, with a
					// rule for 720 and heights 480, 1080 and 720, the 720 file is chosen.
					if (f.FormatType == rule.Format && (best == null || Math.Abs((int)f.FrameHeight - rule.Height) < Math.Abs((int)best.FrameHeight - rule.Height)))
					{
						best = f;
					}
				}
				if (best != null)
				{
					return best;
				}
			}
			DownloadVideoFile biggest = null;
			foreach (DownloadVideoFile f in files)
			{
				// An empty file list gives null, which Download turns into error 113.
				if (biggest == null || f.FrameHeight > biggest.FrameHeight)
				{
					biggest = f;
				}
			}
			return biggest;
		}

		void ConvertItem(Item item, int work, ulong session, CancellationToken token)
		{
			ulong id = item.Info.Id;
			engine.OnConvertItemFiles(this, work, id, OperationStatusType.Execution, new ConvertPlaylistItemFilesStatus());
			string input = item.DownloadedFile;
			// For example, ".mp4" becomes "mp4"; if nothing is set, "mp3" is used.
			string extension = ((string)GetProperty(PropertyType.ExtensionForConvertedFile) ?? "mp3").TrimStart('.');
			string folder = (string)GetProperty(PropertyType.OutputDirectoryForConvertedFiles) ?? Path.GetDirectoryName(input);
			Directory.CreateDirectory(folder);
			string target = Path.Combine(folder, Path.GetFileNameWithoutExtension(input) + "." + extension);
			// A target that is the input itself is never overwritten. For example, converting
			// "a.mp3" to mp3 in the same folder gives "a (1).mp3".
			target = FreeFileName(target, GetBool(PropertyType.OverrideExistingFiles) && !string.Equals(Path.GetFullPath(target), Path.GetFullPath(input)));
			engine.OnConvertFile(this, work, id, session, OperationStatusType.Execution, new ConvertFileStatus { InputFileName = input, OutputFileName = target });
			engine.Converter.Convert(input, target, GetProperty(PropertyType.ConversionAudioPreset) as AudioPreset, GetProperty(PropertyType.ConversionVideoPreset) as VideoPreset,
				p => engine.OnConvertFile(this, work, id, session, OperationStatusType.Execution, new ConvertFileStatus { Progress = p, InputFileName = input, OutputFileName = target }), token);
			string artwork = null;
			if (GetBool(PropertyType.SaveArtwork) && File.Exists(item.Info.CoverPath))
			{
				artwork = Path.GetTempFileName();
				File.Copy(item.Info.CoverPath, artwork, true);
			}
			engine.OnConvertFile(this, work, id, session, OperationStatusType.Completed, new ConvertFileStatus { Progress = 100, InputFileName = input, OutputFileName = target, ArtWorkFileName = artwork });
			if (GetBool(PropertyType.DeleteDownloadedFiles))
			{
				// The downloaded file is deleted only after a successful conversion.
				File.Delete(input);
			}
		}

		static string SafeName(string name)
		{
			foreach (char c in Path.GetInvalidFileNameChars())
			{
				name = name.Replace(c, '_');
			}
			name = name.Replace('\\', '_').Replace(':', '_').Trim().TrimEnd('.');
			// An empty name becomes "video", and longer names are cut to 120 characters.
			return name.Length == 0 ? "video" : name.Length > 120 ? name.Substring(0, 120) : name;
		}

		// Makes an empty file of the name, or (when the file there may not be replaced) of "name (n).ext".
		static string FreeFileName(string path, bool overrideExisting)
		{
			// One lock for all tasks, so that two downloads cannot pick the same name between the
			// existence check and the creation.
			lock (typeof(DownloadTask))
			{
				string candidate = path;
				// With overrideExisting, the loop stops at the original path and File.Create
				// empties the file there. Without it, if "a.mp4" exists the name tried next is "a
				// (1).mp4", then "a (2).mp4".
				for (int n = 1; File.Exists(candidate) && !(overrideExisting && n == 1); n++)
				{
					candidate = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + " (" + n + ")" + Path.GetExtension(path));
				}
				File.Create(candidate).Dispose();
				return candidate;
			}
		}
	}
}
