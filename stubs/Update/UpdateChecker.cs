// Stand-in for the maker's update check (it asks the maker's update server, which cannot be had here):
// there is never an update.
namespace AlnoZa.GarreVik.Update
{
	public class UpdateChecker
	{
		public const int NoUpdate = 0;

		/// <summary>What the last check found: always <see cref="NoUpdate"/>.</summary>
		public int Result
		{
			get { return NoUpdate; }
		}
	}
}
