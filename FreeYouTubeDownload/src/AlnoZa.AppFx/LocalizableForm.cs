using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using AlnoZa.AppFxApi;

namespace AlnoZa.AppFx
{
	/// <summary>
	/// Something that shows texts in the user's language and colours of the system's theme.
	/// </summary>
	public interface ILocalizable
	{
		void SetCulture(string culture);
		void OnSystemThemeChanged();
	}

	/// <summary>
	/// A form that follows the chosen language and tells when the system's colours change.
	/// </summary>
	public class LocalizableForm : Form, ILocalizable
	{
		public delegate void SystemThemeChangedHandler();

		public event SystemThemeChangedHandler SystemThemeChangedEvent;

		/// <summary>
		/// Makes the culture (e.g. "en-US") the one the texts are taken in; an unknown name changes nothing.
		/// </summary>
		public virtual void SetCulture(string culture)
		{
			// Null or empty keeps the thread's current culture; GetCultureInfo would throw on
			// null.
			if (string.IsNullOrEmpty(culture))
			{
				return;
			}
			try
			{
				// Only the calling thread's UI culture changes; other threads keep theirs.
				Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(culture);
			}
			catch (CultureNotFoundException)
			{
			}
		}

		public virtual void OnSystemThemeChanged()
		{
			Invalidate(true);
		}

		protected override void OnSystemColorsChanged(EventArgs e)
		{
			base.OnSystemColorsChanged(e);
			// Raised after the base handling. OnSystemThemeChanged is not called from here.
			if (SystemThemeChangedEvent != null)
			{
				SystemThemeChangedEvent();
			}
		}
	}

	/// <summary>
	/// Applies the chosen language to every part of the program that shows texts, and keeps it in the settings.
	/// </summary>
	public class LocalizationManager
	{
		private readonly List<ILocalizable> items = new List<ILocalizable>();
		private readonly PropsProvider provider;
		private string culture;

		public LocalizationManager(PropsProvider provider)
		{
			this.provider = provider;
		}

		public void Add(ILocalizable item)
		{
			// Without this check, an item added twice would get each culture twice.
			if (items.Contains(item))
			{
				return;
			}
			items.Add(item);
			// An item added late gets the culture already applied; before the first
			// ApplyCultureForAll it keeps its own.
			if (culture != null)
			{
				item.SetCulture(culture);
			}
		}

		public void ApplyCultureForAll(string culture)
		{
			this.culture = culture;
			foreach (ILocalizable item in items)
			{
				item.SetCulture(culture);
			}
		}

		public void WriteCurrentCulture()
		{
			// While nothing has been applied, the stored culture stays as it is.
			if (culture == null)
			{
				return;
			}
			provider.Set(Defs.PN.CurrentCulture.ToString(), culture);
			// Save writes every value of the provider, not just the culture.
			provider.Save();
		}
	}
}
