// Stand-in for the maker's subscription and licence client (it asks the maker's licence server, which cannot be
// had here). It always refuses: the program stays not activated, and nothing can pass this check.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoZa.SubscriptionMgr
{
	public class SubscriptionClient
	{
		/// <summary>Asks for this copy's licence: there is never one.</summary>
		public bool TryGetLicence(out DateTime expireDate)
		{
			expireDate = DateTime.MinValue;
			return false;
		}
	}

	/// <summary>
	/// The window that shows the subscription's state: always "not activated".
	/// </summary>
	public class SubscriptionOptionsForm : Form
	{
		private readonly SubscriptionClient client;
		private readonly Label stateLabel = new Label();

		public SubscriptionOptionsForm(SubscriptionClient client)
		{
			this.client = client;
			Text = "Subscription";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(320, 90);
			stateLabel.SetBounds(12, 12, 296, 40);
			Button closeButton = new Button();
			closeButton.Text = "OK";
			closeButton.DialogResult = DialogResult.OK;
			closeButton.SetBounds(233, 58, 75, 23);
			Controls.Add(stateLabel);
			Controls.Add(closeButton);
			AcceptButton = closeButton;
			UpdateControlValues();
		}

		public void UpdateControlValues()
		{
			DateTime expireDate;
			stateLabel.Text = client.TryGetLicence(out expireDate)
				? string.Format("Activated until {0:d}.", expireDate)
				: "This copy is not activated.";
		}
	}
}
