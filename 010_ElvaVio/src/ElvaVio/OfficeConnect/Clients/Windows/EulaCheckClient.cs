using System;
using System.Windows.Forms;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.Windows.Configuration;
using ElvaVio.OfficeConnect.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Clients.Windows
{
	/// <summary>
	/// Client for performing a license agreement check.
	/// </summary>
	public class EulaCheckClient : IEulaCheckClient
	{
		/// <summary>
		/// First current license date.  Dates before 2014/10/02 are considered too old.
		/// </summary>
		private const int MinimumAllowedLicenseAcceptedDate = 20141002;

		/// <summary>
		/// Determines if the license agreement has already been accepted.
		/// If not, shows the license agreement and allows the user to accept it.
		/// </summary>
		public bool IsEulaAccepted
		{
			// Reading this property can show a modal dialog and write to the registry, so it has
			// side effects and must run where UI is allowed.
			get
			{
				// The stored value is a yyyyMMdd integer, so numeric comparison orders dates; a
				// missing or older acceptance falls below the minimum and prompts again.
				if (ApplicationRegistry.GetIntValue ( ApplicationRegistry.Entry.AcceptedLicenseAgreement ) < MinimumAllowedLicenseAcceptedDate)
				{
					using ( LicenseAgreementForm licenseAgreementForm = new LicenseAgreementForm () )
					{
						licenseAgreementForm.ProductDisplayName	= ApplicationMessageBox.ApplicationName;

						// Only an explicit Yes counts as acceptance; closing or declining returns
						// false and stores nothing.
						if ( licenseAgreementForm.ShowDialog ( ApplicationMessageBox.DefaultOwner ) != System.Windows.Forms.DialogResult.Yes )
							return false;

						// The user has accepted the license agreement. So now save in the registry that the user has accepted it.
						ApplicationRegistry.SetIntValue
							(
								ApplicationRegistry.Entry.AcceptedLicenseAgreement,
								Convert.ToInt32 ( DateTime.Now.Date.ToString ( "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture ), System.Globalization.CultureInfo.InvariantCulture )
							);
					}
				}
				// Reached either when a recent acceptance is stored or right after saving a new
				// one.
				return true;
			}
		}
	}
}
