using System;

namespace virtualipod
{
	/// <summary>
	/// Asks whether to activate the licence over the internet.
	/// </summary>
	public class ActivationConfirmDialog : OKCancelDialog
	{
		public ActivationConfirmDialog()
		{
			this.Text = "Product Activation";
			this.lblMessage.Text = "Your licence key will now be activated over the internet.\n\n" +
				"Please make sure that you are connected, then press OK.";
		}
	}
}
