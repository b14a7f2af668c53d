using System;
using System.Runtime.InteropServices;

/// <summary>
/// Specifies format of web media.
/// </summary>
namespace AlnoZa.GarreVik
{
	// GUID 92799616-0253-4652-9108-DFB74E3D6311
	[Guid("92799616-0253-4652-9108-DFB74E3D6311")]
	public enum WebMediaFormatType
	{
		/// <summary>
		/// Unknown media format.
		/// </summary>
		MEDIA_FORMAT_TYPE_UNKNOWN,
		/// <summary>
		/// MPEG-4 media format.
		/// </summary>
		MEDIA_FORMAT_TYPE_MP4,
		/// <summary>
		/// Flash Video format.
		/// </summary>
		MEDIA_FORMAT_TYPE_FLV,
		/// <summary>
		/// 3GP video format.
		/// </summary>
		MEDIA_FORMAT_TYPE_3GP,
		/// <summary>
		/// WebM video format.
		/// </summary>
		MEDIA_FORMAT_TYPE_WEBM
	}
}
