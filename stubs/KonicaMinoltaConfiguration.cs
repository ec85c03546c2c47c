// Stand-in for the printer library's configuration part and for the printer itself (neither the
// library nor a printer can be had here): the configuration profile that the plug-in fills, the
// unified-client (browser) registration, and one in-memory stand-in printer per address of this
// machine, kept for the life of the process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using KONICAMINOLTA.OpenAPISDK.CommonLibrary;
using QuaveVio.DeviceManagement.KonicaMinoltaBaseLibrary;
using QuaveVio.Framework.Contracts;

namespace QuaveVio.DeviceManagement.KonicaMinoltaConfiguration
{
	public class KonicaMinoltaConfigurationProfile
	{
		private readonly ApplicationType _applicationType;

		public KonicaMinoltaConfigurationProfile(string deviceAdminPassword, string deviceIpAddress, string openApiPassword, string openApiUserName, ApplicationType applicationType, IAppLog logger)
		{
			DeviceAdminPassword = deviceAdminPassword;
			DeviceIPAddress = deviceIpAddress;
			OpenAPIPassword = openApiPassword;
			OpenAPIUserName = openApiUserName;
			_applicationType = applicationType;
		}

		public string DeviceAdminPassword { get; set; }
		public string DeviceIPAddress { get; set; }
		public string OpenAPIUserName { get; set; }
		public string OpenAPIPassword { get; set; }
		public string DbmServerIpAddress { get; set; }
		public string AsServerIpAddress { get; set; }
		public int AsServerWebPort { get; set; }
		public string WebServerIpaddress { get; set; }
		public bool ServerUseSsl { get; set; }
		public int ServerOpenApiPort { get; set; }
		public int ServerAuthOpenApiPort { get; set; }
		public int ClientApplicationNo { get; set; }
		public int AuthorityApplicationNo { get; set; }
		public string ClientApplicationName { get; set; }
		public bool EnableApplicationTrace { get; set; }
		public bool EnableAutoStore { get; set; }
		public bool EnablePrintRelease { get; set; }
		public int BrowserTimeout { get; set; }
		public int JobNotifyServerTimeout { get; set; }
		public int ServerApplicationTimeout { get; set; }
		public PrintManager PrintManager { get; set; }
		public bool UseFunctionLimit { get; set; }
		public bool DisplayBalance { get; set; }
		public bool AllowUsbDevice { get; set; }
		public string DeviceLandingPage { get; set; }

		public string ApplicationXML { get; set; }
		public string AuthorityXML { get; set; }
		public string DeviceXML { get; set; }
		public string DeviceSerialNumber { get; set; }

		/// <summary>Where the printer's browser application opens the server's web application.</summary>
		public string BrowserUrl => Url(AsServerWebPort);

		/// <summary>Where the printer's authority application reaches the server's authority OpenAPI.</summary>
		public string AuthorityUrl => Url(ServerAuthOpenApiPort);

		private string Url(int port)
		{
			return string.Format("{0}://{1}:{2}/", ServerUseSsl ? "https" : "http", WebServerIpaddress, port);
		}

		internal string Xml(string name, int number, params (string Name, object Value)[] settings)
		{
			return new XElement(name, new XAttribute("No", number), new XAttribute("Type", _applicationType),
				settings.Select(s => new XElement(s.Name, s.Value))).ToString(SaveOptions.DisableFormatting);
		}
	}

	public class KonicaMinoltaBrowserConfiguration
	{
		public KonicaMinoltaBrowserConfiguration(IAppLog logger)
		{
		}

		/// <summary>Registers the unified client on the printer and returns its new application number.</summary>
		public int Register(KonicaMinoltaConfigurationProfile profile)
		{
			var printer = StandInPrinter.At(profile.DeviceIPAddress);
			lock (printer)
			{
				var number = printer.NextNumber();
				printer.Applications[number] = profile.ClientApplicationName;
				profile.ApplicationXML = profile.Xml("Application", number,
					("Name", profile.ClientApplicationName), ("Url", profile.BrowserUrl),
					("EnableAutoStore", profile.EnableAutoStore), ("EnablePrintRelease", profile.EnablePrintRelease),
					("EnableTrace", profile.EnableApplicationTrace), ("ServerOpenApiPort", profile.ServerOpenApiPort),
					("BrowserTimeout", profile.BrowserTimeout), ("ServerTimeout", profile.ServerApplicationTimeout),
					("JobNotifyServerTimeout", profile.JobNotifyServerTimeout));
				profile.DeviceSerialNumber = printer.SerialNumber;
				return number;
			}
		}

		public bool UnRegister(KonicaMinoltaConfigurationProfile profile)
		{
			var printer = StandInPrinter.At(profile.DeviceIPAddress);
			lock (printer)
			{
				if (!printer.Applications.Remove(profile.ClientApplicationNo))
				{
					throw new KmNoApplicationNumberException(string.Format("The device holds no application number {0}.", profile.ClientApplicationNo));
				}
				return true;
			}
		}

		/// <summary>Reports which of the two applications the printer holds; 0 when the printer answered.</summary>
		public int GetStatus(KonicaMinoltaConfigurationProfile profile, ref bool regUnified, ref bool regAuthentication)
		{
			var printer = StandInPrinter.At(profile.DeviceIPAddress);
			lock (printer)
			{
				regUnified = printer.Applications.ContainsValue(profile.ClientApplicationName);
				regAuthentication = printer.Authorities.Count > 0;
				return 0;
			}
		}
	}

	/// <summary>A printer kept in memory: the applications and authorities registered on it.</summary>
	internal class StandInPrinter
	{
		private static readonly Dictionary<string, StandInPrinter> Printers = new Dictionary<string, StandInPrinter>(StringComparer.OrdinalIgnoreCase);
		private int _lastNumber;

		private StandInPrinter(string serialNumber)
		{
			SerialNumber = serialNumber;
		}

		internal string SerialNumber { get; }

		/// <summary>Application number to application name.</summary>
		internal Dictionary<int, string> Applications { get; } = new Dictionary<int, string>();

		internal HashSet<int> Authorities { get; } = new HashSet<int>();

		internal int NextNumber()
		{
			return ++_lastNumber;
		}

		/// <summary>The printer at this address; only addresses of this machine answer.</summary>
		internal static StandInPrinter At(string address)
		{
			if (string.IsNullOrEmpty(address))
			{
				throw new KmInvalidProfileException("The profile holds no device address.");
			}
			// Only this machine's names and addresses answer in this stub, and any other address
			// throws KmDeviceCannotBeReachedException, whereas a real printer answers at its own
			// network address.
			if (!IsThisMachine(address))
			{
				throw new KmDeviceCannotBeReachedException(string.Format("The device at {0} cannot be reached.", address));
			}
			lock (Printers)
			{
				if (!Printers.TryGetValue(address, out var printer))
				{
					// The serial number comes from the order in which addresses are first seen, so
					// the first address gives SN000001; a real printer reports its own serial
					// number.
					Printers[address] = printer = new StandInPrinter(string.Format("SN{0:D6}", Printers.Count + 1));
				}
				return printer;
			}
		}

		private static bool IsThisMachine(string address)
		{
			var hostName = Dns.GetHostName();
			if (address.Equals("localhost", StringComparison.OrdinalIgnoreCase) || address.Equals(hostName, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			return IPAddress.TryParse(address, out var ip) && (IPAddress.IsLoopback(ip) || Dns.GetHostAddresses(hostName).Contains(ip));
		}
	}
}
