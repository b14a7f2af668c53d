using System;
using System.Globalization;
using System.Windows.Forms;
using AlnoZa.AppFx;
using AlnoZa.AppFxApi;
using AlnoZa.Utils;

namespace AlnoZa.DialogForms
{
	/// <summary>
	/// The base of a program's options dialog: it shows the dialog over the program's settings, in the chosen language,
	/// with the program's languages in the dialog's language list; OK keeps the chosen one as CurrentCulture.
	/// The dialog fills its other controls in <see cref="DoSetControlValues"/> and writes them back to <see cref="provider"/> itself.
	/// </summary>
	public class OptionsFormBase : LocalizableForm
	{
		protected static readonly ILogWriter HfcLog = Logger.GetLogger("OptionsForm");

		/// <summary>
		/// The language list shows only the default locale.
		/// </summary>
		private static readonly string[] cultures = { LocaleUtils.DefaultLocaleName };

		protected readonly Form parent;
		protected PropsProvider provider;

		public OptionsFormBase()
		{
		}

		public OptionsFormBase(Form parent)
		{
			this.parent = parent;
		}

		public DialogResult ShowModal(PropsProvider provider)
		{
			this.provider = provider;
			string culture = provider.GetString(Defs.PN.CurrentCulture.ToString());
			// The culture is set before the controls are filled, so their texts come in the chosen
			// language.
			SetCulture(culture);
			ComboBox languages = GetLanguageCombo();
			if (languages != null)
			{
				languages.Items.Clear();
				foreach (string name in cultures)
				{
					languages.Items.Add(CultureInfo.GetCultureInfo(name).NativeName);
				}
				// A culture that is missing or not listed selects the first entry.
				languages.SelectedIndex = Math.Max(0, Array.IndexOf(cultures, culture));
			}
			// Subclasses fill their controls here, first BeforeSetControlValues, then
			// DoSetControlValues.
			BeforeSetControlValues();
			DoSetControlValues();
			DialogResult result = ShowDialog(parent);
			// The language is saved only on OK; any other result leaves the setting as it was.
			if (result == DialogResult.OK && languages != null && languages.SelectedIndex >= 0)
			{
				// The culture name is stored, not the shown native name; list items must stay in
				// the order of cultures.
				provider.Set(Defs.PN.CurrentCulture.ToString(), cultures[languages.SelectedIndex]);
			}
			return result;
		}

		public virtual void BeforeSetControlValues()
		{
		}

		protected virtual void DoSetControlValues()
		{
		}

		/// <summary>The dialog's list of languages, if it has one.</summary>
		protected virtual ComboBox GetLanguageCombo()
		{
			return null;
		}
	}
}
