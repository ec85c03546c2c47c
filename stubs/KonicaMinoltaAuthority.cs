// Stand-in for the printer library's authority part (not served by any registry): registers the
// authentication/authority application on the in-memory stand-in printer.
using QuaveVio.DeviceManagement.KonicaMinoltaBaseLibrary;
using QuaveVio.DeviceManagement.KonicaMinoltaConfiguration;
using QuaveVio.Framework.Contracts;

namespace QuaveVio.DeviceManagement.KonicaMinoltaAuthority
{
	public class KonicaMinoltaAuthorityConfiguration
	{
		public KonicaMinoltaAuthorityConfiguration(IAppLog logger)
		{
		}

		/// <summary>Registers the authority application on the printer and returns its new authority number.</summary>
		public int Register(KonicaMinoltaConfigurationProfile profile)
		{
			var printer = StandInPrinter.At(profile.DeviceIPAddress);
			lock (printer)
			{
				var number = printer.NextNumber();
				printer.Authorities.Add(number);
				profile.DeviceSerialNumber = printer.SerialNumber;
				profile.AuthorityXML = profile.Xml("Authority", number,
					("Name", profile.ClientApplicationName), ("Url", profile.AuthorityUrl), ("PrintManager", profile.PrintManager),
					("ServerTimeout", profile.ServerApplicationTimeout), ("JobNotifyServerTimeout", profile.JobNotifyServerTimeout));
				profile.DeviceXML = profile.Xml("Device", number,
					("Address", profile.DeviceIPAddress), ("SerialNumber", profile.DeviceSerialNumber),
					("UseFunctionLimit", profile.UseFunctionLimit), ("DisplayBalance", profile.DisplayBalance),
					("AllowUsbDevice", profile.AllowUsbDevice), ("LandingPage", profile.DeviceLandingPage));
				return number;
			}
		}

		public bool Unregister(KonicaMinoltaConfigurationProfile profile)
		{
			var printer = StandInPrinter.At(profile.DeviceIPAddress);
			lock (printer)
			{
				if (!printer.Authorities.Remove(profile.AuthorityApplicationNo))
				{
					throw new KmInvalidProfileException(string.Format("The device holds no authority number {0}.", profile.AuthorityApplicationNo));
				}
				return true;
			}
		}

		/// <summary>Removes the authority record from the printer, as after a partial registration.</summary>
		public bool ClearDevice(KonicaMinoltaConfigurationProfile profile)
		{
			var printer = StandInPrinter.At(profile.DeviceIPAddress);
			lock (printer)
			{
				printer.Authorities.Clear();
				return true;
			}
		}
	}
}
