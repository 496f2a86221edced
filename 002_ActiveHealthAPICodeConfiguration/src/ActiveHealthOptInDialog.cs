/*
 * Asks the user with a Yes/No/Cancel box whether to opt in to data collection, then saves and
 * returns the answer: true, false, or null for Cancel.
 */
using System.Windows.Forms;
using IXVEVO.ActiveHealth.API.Configuration;
using IXVEVO.ActiveHealth.Commons.Properties;
using IXVEVO.ActiveHealth.Commons.Objects;

namespace ActiveHealth.API.Code.Configuration
{
	public sealed class ActiveHealthOptInDialog
	{
		public static bool? ShowDialog()
		{
			bool? result = null;

			var userResponse = MessageBox.Show("Do you want to optin for data collection?", ActiveHealthConstants.ApplicationName,
				MessageBoxButtons.YesNoCancel);

			switch(userResponse)
			{
				case DialogResult.Yes:
					result = true;
					break;
				case DialogResult.No:
					result = false;
					break;
			}
			// The write runs even on Cancel, so null is stored rather than the old setting being
			// kept.
			FileVersioning.Instance.BeginTransaction();
			ActiveHealthGeneralConfiguration.OptIn = result;
			FileVersioning.Instance.Commit();
			return result;
		}	
	}
}
