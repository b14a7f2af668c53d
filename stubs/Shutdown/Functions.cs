// Stand-in for the maker's system functions that end a download session: the finish sound plays the system's sound,
// and shutting the computer down, which a test machine must not do, only writes the request to the log.
using System.Media;
using AlnoZa.AppFx;

namespace AlnoZa.Utils
{
	public static class Functions
	{
		public enum FinishSound
		{
			Success
		}

		public static void PlayFinishSound(FinishSound sound)
		{
			SystemSounds.Asterisk.Play();
		}

		public static void Shutdown(bool force, bool powerOff)
		{
			Logger.GetLogger("Functions").Info(string.Format("Shut down requested (force: {0}, power off: {1})", force, powerOff));
		}
	}
}
