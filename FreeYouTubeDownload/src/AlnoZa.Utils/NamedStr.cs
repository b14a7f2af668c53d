namespace AlnoZa.Utils
{
	/// <summary>
	/// A text shown in a list together with the name it stands for (e.g. a separator and its description).
	/// </summary>
	public class NamedStr
	{
		public NamedStr(string name, string text)
		{
			Name = name;
			Text = text;
		}

		public string Name { get; private set; }

		public string Text { get; private set; }

		/// <summary>
		/// Lists and combo boxes show ToString, so the user sees Text, not Name.
		/// </summary>
		public override string ToString()
		{
			return Text;
		}
	}
}
