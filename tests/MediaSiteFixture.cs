/*
 * Starts MediaSite.exe from the test assembly's folder as a child process, through the mono
 * launcher when running on Mono. It then waits up to 30 seconds for a line beginning with
 * "Listening" on its output before Root is set. xUnit creates one fixture for each test class that
 * asks for it and disposes it afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FreeYouTubeDownload.Tests
{
	/// <summary>Starts the stand-in video site (stubs/MediaSite, built beside the tests) on a free loopback port, and stops it.</summary>
	public sealed class MediaSiteFixture : IDisposable
	{
		readonly Process site;
		public readonly string Root;

		public MediaSiteFixture()
		{
			// Port 0 lets the system choose a free port; the probe is stopped so the site can bind
			// that port itself.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			string exe = Path.Combine(Path.GetDirectoryName(typeof(MediaSiteFixture).Assembly.Location), "MediaSite.exe");
			bool mono = Type.GetType("Mono.Runtime") != null;
			ProcessStartInfo start = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + port + " --rate 256");
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			site = Process.Start(start);
			ManualResetEvent ready = new ManualResetEvent(false);
			site.OutputDataReceived += (sender, e) =>
			{
				if (e.Data != null && e.Data.StartsWith("Listening"))
				{
					ready.Set();
				}
			};
			site.BeginOutputReadLine();
			// On timeout the process is killed through Dispose before the exception is thrown.
			if (!ready.WaitOne(30000))
			{
				Dispose();
				throw new InvalidOperationException("The stand-in site did not start");
			}
			Root = "http://127.0.0.1:" + port + "/";
		}

		public void Dispose()
		{
			if (!site.HasExited)
			{
				site.Kill();
			}
			site.WaitForExit();
			site.Dispose();
		}
	}
}
