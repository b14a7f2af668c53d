namespace App.Presets
{
	/// <summary>
	/// The preset mode of the options dialog (OptionsForm.presetMode): DownloadItemHelper.CompareWithDefault tells the
	/// default mode (0) from the others, which the options dialog names.
	/// </summary>
	internal enum ComparableValue
	{
	}
}
