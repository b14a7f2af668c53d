using System.Windows.Forms;
using AlnoZa.AppFx;
using AlnoZa.AppFxApi;
using AlnoZa.Utils;

namespace AlnoZa.DialogForms
{
	/// <summary>
	/// The base of a program's options dialog: it shows the dialog over the program's settings, in the chosen language.
	/// The dialog fills its controls in <see cref="DoSetControlValues"/> and writes them back to <see cref="provider"/> itself.
	/// </summary>
	public class OptionsFormBase : LocalizableForm
	{
		protected static readonly ILogWriter HfcLog = Logger.GetLogger("OptionsForm");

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
			SetCulture(provider.GetString(Defs.PN.CurrentCulture.ToString()));
			BeforeSetControlValues();
			DoSetControlValues();
			return ShowDialog(parent);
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
