using System;
using System.Runtime.InteropServices;

namespace AlnoZa.GarreVik
{
	/// <summary>
	/// Sequential layout keeps the fields in declared order for marshaling, so reordering, adding
	/// or retyping a field changes the layout the other side reads. Nine 8-byte fields make 72
	/// bytes with no padding.
	/// </summary>
	[Guid("E6CC08CC-3D32-4552-9ABA-5091214BEA60")]
	[StructLayout(LayoutKind.Sequential, Pack=8)]
	public struct TDownloadStatistics
	{
		/// <summary>
		/// Average download speed.
		/// </summary>
		public UInt64 nAverageSpeed;
		/// <summary>
		/// Measure of how much download-speeds over each second varies.
		/// </summary>
		public UInt64 nSpeedDispersion;

		/// <summary>
		/// Downloaded bytes count.
		/// </summary>
		public UInt64 nDownloadedBytesCount;
		/// <summary>
		/// Elapsed time.
		/// </summary>
		public UInt64 nElapsedTime;
		/// <summary>
		/// Count of occured errors.
		/// </summary>
		public UInt64 nErrorCount;
		/// <summary>
		/// Average size of received packet.
		/// </summary>
		public UInt64 nAverageSizeOfReceivedPacket;
		/// <summary>
		/// Maximum size of received packet.
		/// </summary>
		public UInt64 nReceivedPacketMaxSize;
		/// <summary>
		/// Count of requests.
		/// </summary>
		public UInt64 nRequestCount;
		/// <summary>
		/// Count of empty responses.
		/// </summary>
		public UInt64 nEmptyResponseCount;
	}
}
