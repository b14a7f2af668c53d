namespace AlnoZa.Utils
{
	public static class SystemHelper
	{
		/// <summary>
		/// Whether NVIDIA CUDA can be used (setting CudaAvailableInByHardwareAndDrivers); other values tell why not.
		/// </summary>
		public enum ENvResult
		{
			/// <summary>
			/// The first value, so an unset result reads as ready.
			/// </summary>
			kNv_Ready
		}
	}
}
