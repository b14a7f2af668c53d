using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using AlnoZa.GarreVik;

namespace AlnoZa.MediaDownloaderEngine
{
	/// <summary>
	/// Downloads one file in parts (HTTP ranges), each thread a part at a time, straight into the output file. A
	/// cancelled Run keeps what the parts have: the next Run goes on from there.
	/// </summary>
	internal class FileDownload
	{
		const long PartSize = 1 << 20;

		class Part
		{
			public long From;
			public long To;
			public long Done;
		}

		readonly DownloadEngine engine;
		readonly List<Part> parts = new List<Part>();
		readonly int threadCount;
		readonly long size;
		public readonly string Url;
		public readonly string FileName;

		public FileDownload(DownloadEngine engine, string url, string fileName, long size, int threadCount)
		{
			this.engine = engine;
			Url = url;
			FileName = fileName;
			this.size = size;
			this.threadCount = threadCount;
			if (size <= 0)
			{
				// Size unknown: one open-ended part (To = -1) read to the end of the response;
				// Progress stays 0 and the short-read check does not apply.
				parts.Add(new Part { From = 0, To = -1 });
				return;
			}
			// Part size: SetBySize uses 1 MiB parts; otherwise size / threads rounded up, so 10
			// bytes on 3 threads gives parts of 4, 4 and 2.
			long partSize = engine.DownloadAlgorithm == DownloadAlgorithmType.SetBySize ? PartSize : (size + threadCount - 1) / threadCount;
			for (long from = 0; from < size; from += partSize)
			{
				parts.Add(new Part { From = from, To = Math.Min(size, from + partSize) - 1 });
			}
		}

		public void Run(CancellationToken token, Action<float> progress)
		{
			// Resume: only parts with bytes left are queued; the open-ended part always runs
			// again.
			Queue<Part> queue = new Queue<Part>(parts.FindAll(p => p.To < 0 || p.From + p.Done <= p.To));
			Exception error = null;
			engine.Statistics.Begin();
			try
			{
				// OpenOrCreate does not truncate, so bytes written by earlier runs stay for the
				// parts to continue from.
				using (FileStream output = new FileStream(FileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
				{
					List<Thread> threads = new List<Thread>();
					for (int i = Math.Min(threadCount, queue.Count); i > 0; i--)
					{
						Thread thread = new Thread(() =>
						{
							while (true)
							{
								Part part;
								lock (queue)
								{
									if (queue.Count == 0 || error != null || token.IsCancellationRequested)
									{
										return;
									}
									part = queue.Dequeue();
								}
								try
								{
									Receive(part, output, token);
								}
								catch (Exception ex)
								{
									lock (queue)
									{
										error = error ?? ex;
									}
								}
							}
						});
						thread.IsBackground = true;
						thread.Start();
						threads.Add(thread);
					}
					float reported = -1;
					foreach (Thread thread in threads)
					{
						while (!thread.Join(250))
						{
							float done = Progress();
							if (done != reported && !token.IsCancellationRequested)
							{
								progress(done);
								reported = done;
							}
						}
					}
				}
			}
			finally
			{
				engine.Statistics.End();
			}
			// Cancellation wins over a thread's error; only the first error of the threads is
			// kept.
			token.ThrowIfCancellationRequested();
			if (error != null)
			{
				engine.Statistics.Error();
				throw error;
			}
		}

		void Receive(Part part, FileStream output, CancellationToken token)
		{
			long length;
			engine.Statistics.Request();
			using (Stream input = engine.CreateDownloader().OpenStream(Url, part.From + Interlocked.Read(ref part.Done), part.To, out length))
			using (token.Register(input.Dispose))
			{
				byte[] buffer = new byte[65536];
				int count;
				bool any = false;
				while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					lock (output)
					{
						// All threads share one stream, so the seek and the write stay under one
						// lock; each chunk lands at its part's own offset.
						output.Position = part.From + part.Done;
						output.Write(buffer, 0, count);
					}
					Interlocked.Add(ref part.Done, count);
					engine.Statistics.Packet(count);
					any = true;
					token.ThrowIfCancellationRequested();
				}
				if (!any)
				{
					engine.Statistics.EmptyResponse();
				}
			}
			if (part.To >= 0 && part.From + part.Done <= part.To)
			{
				throw new DownloadException(0, 0, "The connection closed before the end of the file");
			}
		}

		float Progress()
		{
			if (size <= 0)
			{
				return 0;
			}
			long done = 0;
			foreach (Part part in parts)
			{
				done += Interlocked.Read(ref part.Done);
			}
			return 100f * done / size;
		}

		public void Delete()
		{
			try
			{
				File.Delete(FileName);
			}
			catch (IOException)
			{
			}
		}
	}
}
