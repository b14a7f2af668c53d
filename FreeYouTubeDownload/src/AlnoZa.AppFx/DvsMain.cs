using System;
using System.Windows.Forms;
using AlnoZa.AppFxApi;
using AlnoZa.GarreVik.Update;
using AlnoZa.SubscriptionMgr;
using AlnoZa.Utils;

namespace AlnoZa.AppFx
{
	/// <summary>
	/// The main form the company's programs share: settings, log, application properties, languages, extender,
	/// activation state, update check, progress in the title bar and the company's links.
	/// </summary>
	public class DvsMain : LocalizableForm
	{
		public const string App_Title_PN = "AppTitle";
		public const string App_TagsEditingEnabled_EN = "TagsEditingEnabled";
		public const string AVConverter_PN = "AVConverter";
		public const string PresetEditor_PN = "PresetEditor";

		/// <summary>The registry key (under HKEY_CURRENT_USER) of the program's settings.</summary>
		public static readonly string appRegKey = Programs.DVS_REG_ROOT + typeof(DvsMain).Assembly.GetName().Name;

		private static readonly ILogWriter log = Logger.GetLogger("Main");

		protected readonly PropertyManager propman = new PropertyManager();
		protected readonly LocalizationManager locMgr;
		protected IAppExtender appExtender = new DummyExtender();
		protected readonly UpdateChecker updateChecker = new UpdateChecker();
		protected bool m_bIsActivated;
		protected DateTime expireDate;
		protected string m_strDefaultOutputFolder = FileUtils.GetMyVideoFolderPath();

		private readonly PropsProvider provider;
		private readonly SubscriptionClient subscription = new SubscriptionClient();
		private SubscriptionOptionsForm subscriptionForm;
		private string titleWithoutProgress;

		public DvsMain()
		{
			// The provider comes first: the localization manager keeps it, and
			// ReadSubscriptionInfo writes into it.
			provider = new PropsProvider(new RegistryPropsReader(appRegKey));
			locMgr = new LocalizationManager(provider);
			locMgr.Add(this);
			ReadSubscriptionInfo();
		}

		public static ILogWriter Log
		{
			get { return log; }
		}

		/// <summary>The program's name, e.g. FreeYouTubeDownload (its assembly's name).</summary>
		public string Id
		{
			get { return GetType().Assembly.GetName().Name; }
		}

		public PropsProvider GetProvider()
		{
			return provider;
		}

		public PropsProvider GetPropsProvider()
		{
			return provider;
		}

		protected IPropsSaveToHelper GetPropsSaver()
		{
			return provider;
		}

		protected void WriteProviderValues()
		{
			provider.Save();
		}

		protected string GetAppTitleWithVersion()
		{
			// AppTitle when it is registered, else the product name, then a space and the product
			// version.
			return string.Format("{0} {1}", propman[App_Title_PN] ?? Application.ProductName, Application.ProductVersion);
		}

		protected void ShowCompanyRedirect(string url)
		{
			FormattingFunctions.OpenUrlResource(url);
		}

		protected void ReadSubscriptionInfo()
		{
			// TryGetLicence fills expireDate. The state is only put in the settings here; it
			// reaches the registry, as the text True or False, at the next Save.
			m_bIsActivated = subscription.TryGetLicence(out expireDate);
			provider.Set(Defs.PN.IsActivated.ToString(), m_bIsActivated);
		}

		/// <summary>The subscription window while it is open, else null.</summary>
		protected SubscriptionOptionsForm GetSubscriptionOptionsForm()
		{
			return subscriptionForm;
		}

		protected void LaunchSubscriptionOffer()
		{
			// The field is set while the dialog runs so that ReleaseSubscriptionResources can
			// close it. ShowDialog returns once the dialog closes, and using then disposes it.
			using (subscriptionForm = new SubscriptionOptionsForm(subscription))
			{
				subscriptionForm.ShowDialog(this);
			}
			// Cleared after disposal so that no caller is handed a disposed form.
			subscriptionForm = null;
		}

		protected void ReleaseSubscriptionResources()
		{
			if (subscriptionForm != null)
			{
				subscriptionForm.Close();
			}
		}

		/// <summary>NoProgress takes the percentage out of the title bar; Paused leaves it there.</summary>
		protected void ChangeProgressState(UIProgressState state)
		{
			// The title kept by DisplayProgress is put back once; with no kept title nothing
			// changes.
			if (state == UIProgressState.NoProgress && titleWithoutProgress != null)
			{
				Text = titleWithoutProgress;
				titleWithoutProgress = null;
			}
		}

		/// <summary>Shows the percentage (0..100) before the title.</summary>
		protected void DisplayProgress(float percent)
		{
			// Only the title from before the first call is kept, so repeated calls replace the
			// percentage instead of stacking it: 42.6 over "Main" gives "43% - Main".
			if (titleWithoutProgress == null)
			{
				titleWithoutProgress = Text;
			}
			Text = string.Format("{0:0}% - {1}", percent, titleWithoutProgress);
		}
	}
}
