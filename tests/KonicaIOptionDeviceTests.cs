/*
 * Drives the Konica iOption plug-in as the server would, with a new plug-in, a default application
 * profile and a device at a fresh loopback address 127.0.0.N for each test, so every test talks to
 * a printer of its own. Perform runs an action and writes the updated settings back onto the
 * device, and later actions and status checks depend on those stored numbers. Results are judged
 * by success flag, numeric code, the updated settings and the XML the printer records. Tests that
 * rewrite the plug-in's .config file or the process's app settings put them back afterwards.
 * Parallel runs are switched off because the SDK log level and those files are shared by the whole
 * process.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using KONICAMINOLTA.OpenAPISDK.CommonLibrary;
using KONICAMINOLTA.OpenAPISDK.CommonLibrary.Facade;
using QuaveVio.DeviceManagement.Contracts;
using QuaveVio.DeviceManagement.Model;
using QuaveVio.Framework.Contracts;
using Xunit;

// The SDK log settings and the plug-in's configuration file are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuaveVio.DeviceManagement.Plugins.Konica.Tests
{
	public class KonicaIOptionDeviceTests
	{
		/// <summary>
		/// The file that lies beside the plug-in's assembly (assembly.dll.config), the one the
		/// plug-in's configuration helper opens.
		/// </summary>
		private static readonly string PluginConfigurationPath = typeof(KonicaIOptionDevice).Assembly.Location + ".config";
		/// <summary>
		/// Static, so the count goes on across tests and no two devices share an address, and so
		/// none share a printer.
		/// </summary>
		private static int _lastPrinter;

		private readonly TestLog _log = new TestLog();
		private readonly ApplicationProfile _profile;
		private readonly Device _device;
		/// <summary>
		/// Not readonly, because a test starts the plug-in again under another configuration file
		/// and replaces it.
		/// </summary>
		private KonicaIOptionDevice _plugin;

		/// <summary>Starts the plug-in as the server does, with a device on a stand-in printer of its own.</summary>
		public KonicaIOptionDeviceTests()
		{
			// The plug-in is started first because the profile and the device take their setting
			// definitions from it.
			_plugin = Start();
			_profile = new ApplicationProfile(_plugin.ApplicationDefinition.Properties);
			_device = NewDevice();
		}

		private KonicaIOptionDevice Start()
		{
			var plugin = new KonicaIOptionDevice { Logger = _log };
			plugin.Initialization();
			return plugin;
		}

		private Device NewDevice()
		{
			return new Device(_plugin.Properties) { Id = 7, Address = "127.0.0." + ++_lastPrinter, Password = "admin" };
		}

		private IDeviceAction Action(string name)
		{
			return _plugin.Actions.Single(a => a.Name == name);
		}

		/// <summary>Performs the action and keeps the updated settings on the device, as the server does.</summary>
		private IDeviceActionResult Perform(string action, Device device = null)
		{
			// Without a device argument, the test's own device both receives the action and stores
			// its results.
			return Store(_plugin.PerformAction(Action(action), device ?? _device, _profile, null), device ?? _device);
		}

		private static IDeviceActionResult Store(IDeviceActionResult result, Device device)
		{
			// A null list stores nothing, so failed results can pass through here too.
			foreach (var property in result.UpdatedProperties ?? Enumerable.Empty<IProperty>())
			{
				device.Set(property.Name, property.Value);
			}
			return result;
		}

		private static Dictionary<string, string> Updated(IDeviceActionResult result)
		{
			// ToDictionary throws on a null list or on two settings with one name, so this is used
			// only on results that carry updated settings.
			return result.UpdatedProperties.ToDictionary(p => p.Name, p => p.Value);
		}

		private static (bool, int) Code(IDeviceActionResult result)
		{
			return (result.Success, result.Code);
		}

		private (bool, int, string) Status()
		{
			var status = _plugin.GetStatus(_device);
			// An absent key leaves insertions null, and the assertions then expect null in the
			// third place.
			status.AdditionalInformation.TryGetValue("MessageInsertions", out var insertions);
			return (status.Success, status.Code, insertions);
		}

		private static List<string> Names(IEnumerable<IProperty> properties)
		{
			return properties.Select(p => p.Name).ToList();
		}

		/// <summary>
		/// The shipped contents are written back in finally even when the test throws; a plug-in
		/// started inside keeps whatever it read from the replaced file.
		/// </summary>
		private static void WithPluginConfiguration(string contents, Action test)
		{
			var shipped = File.ReadAllText(PluginConfigurationPath);
			File.WriteAllText(PluginConfigurationPath, contents);
			try
			{
				test();
			}
			finally
			{
				File.WriteAllText(PluginConfigurationPath, shipped);
			}
		}

		[Fact]
		public void Start_OffersActionsAndSettingsAndReadsTheTimeoutsOfItsConfigurationFile()
		{
			// TestLog prefixes each line with its level and ": ", so the lines are matched as
			// "Information: ..." and "Error...".
			Assert.Contains("Information: Konica Minolta iOption device plugin has initialized successfully.", _log.Lines);
			Assert.DoesNotContain(_log.Lines, l => l.StartsWith("Error"));
			Assert.Equal(new[] { "RegisterUnifiedClient", "UnregisterUnifiedClient", "RegisterAuthentication", "UnregisterAuthentication" }, _plugin.Actions.Select(a => a.Name));
			Assert.Equal("True", _plugin.Properties.Single(p => p.Name == "EnablePrintRelease").DefaultValue);
			Assert.Equal("Output Manager", _plugin.ApplicationDefinition.Properties.Single(p => p.Name == "ActivePrintManager").DefaultValue);
			// After start-up, the process-wide certificate check rejects a certificate with chain
			// errors and accepts one with none.
			var certificateCheck = System.Net.ServicePointManager.ServerCertificateValidationCallback;
			Assert.False(certificateCheck(null, null, null, System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors));
			Assert.True(certificateCheck(null, null, null, System.Net.Security.SslPolicyErrors.None));

			// The expected timeouts come from the shipped file itself, so the test keeps holding
			// when those values are edited.
			var section = XDocument.Load(PluginConfigurationPath).Root.Element("KonicaPluginConfiguration");
			var xml = Updated(Perform("RegisterUnifiedClient"))["ApplicationXml"];
			Assert.Contains(string.Format("<ServerTimeout>{0}</ServerTimeout>", section.Attribute("ServerTimeout").Value), xml);
			Assert.Contains(string.Format("<JobNotifyServerTimeout>{0}</JobNotifyServerTimeout>", section.Attribute("JobNotifyServerTimeout").Value), xml);
		}

		[Fact]
		public void Initialization_TakesTheTimeoutsOfTheFileAndGoesOnWithoutTheSection()
		{
			// The section is declared with its handler type; its two attributes, 45 and 90, must
			// turn up in the XML that the next registration records.
			WithPluginConfiguration("<configuration><configSections><section name=\"KonicaPluginConfiguration\" type=\"QuaveVio.DeviceManagement.Plugins.Konica.KonicaIOptionPluginConfiguration, QuaveVio.DeviceManagement.Plugins.Konica\" /></configSections>" +
				"<KonicaPluginConfiguration ServerTimeout=\"45\" JobNotifyServerTimeout=\"90\" /></configuration>", () => _plugin = Start());
			var xml = Updated(Perform("RegisterUnifiedClient"))["ApplicationXml"];
			Assert.Contains("<ServerTimeout>45</ServerTimeout>", xml);
			Assert.Contains("<JobNotifyServerTimeout>90</JobNotifyServerTimeout>", xml);

			// With no section at all, start-up logs both errors yet still registers, with code 101
			// and a ServerTimeout of 120.
			WithPluginConfiguration("<configuration />", () => _plugin = Start());
			Assert.Contains("Error: Konica Minolta Configuration for plugin was not loaded.", _log.Lines);
			Assert.Contains(_log.Lines, l => l.StartsWith("Error: Konica Minolta Initialization Failed"));
			var result = Perform("RegisterUnifiedClient", NewDevice());
			Assert.Equal(101, result.Code);
			Assert.Contains("<ServerTimeout>120</ServerTimeout>", Updated(result)["ApplicationXml"]);
		}

		[Fact]
		public void OpenApiLogAllAppSetting_SwitchesTheOpenApiLogLevel()
		{
			// Holds only while OpenAPILogAll is absent from the test host's app settings and no
			// earlier start left the level at All.
			Assert.Equal(SDKLogLevel.SDKLogNone, SDKServicePointManager.Log.LogLevel);
			// RefreshSection drops the cached appSettings section; without it the next read of
			// AppSettings would not see the saved key.
			var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
			configuration.AppSettings.Settings.Add("OpenAPILogAll", "true");
			configuration.Save();
			ConfigurationManager.RefreshSection("appSettings");
			try
			{
				Start();
				Assert.Equal(SDKLogLevel.SDKLogAll, SDKServicePointManager.Log.LogLevel);
			}
			finally
			{
				// The key is removed in finally so later tests start at the default, and the final
				// Start shows that start-up sets the level back to None, not only up to All.
				configuration.AppSettings.Settings.Remove("OpenAPILogAll");
				configuration.Save();
				ConfigurationManager.RefreshSection("appSettings");
			}
			Start();
			Assert.Equal(SDKLogLevel.SDKLogNone, SDKServicePointManager.Log.LogLevel);
		}

		[Fact]
		public void Resources_GiveTheTextOfEachActionSettingOptionAndCode()
		{
			var resources = _plugin.Resources;
			Assert.Equal("Register Unified Client Application", resources.GetString("RegisterUnifiedClient"));
			Assert.Equal("Output Manager", resources.GetString("OutputManager"));
			Assert.Equal("Not Registered", resources.GetString("StatusMessage_302"));
			// Codes 101 to 106, 301 to 306 and 500 to 521 (Range takes a start and a count).
			var codes = Enumerable.Range(101, 6).Select(c => "SuccessMessage_" + c)
				.Concat(Enumerable.Range(301, 6).Select(c => "StatusMessage_" + c))
				.Concat(Enumerable.Range(500, 22).Select(c => "ErrorMessage_" + c));
			var keys = _plugin.Actions.Select(a => a.Name).Concat(_plugin.ApplicationDefinition.Properties.Select(p => p.Name))
				.Concat(new[] { "DeviceLandingPage", "LandingPageNone", "LandingPageNativeScan", "LandingPageNativeCopy", "LandingPageNormenexCombinedClient", "Equitrac" });
			// The key is passed as the failure message, so a missing text names its key.
			Assert.All(keys.Concat(codes), key => Assert.False(string.IsNullOrEmpty(resources.GetString(key)), key));
		}

		[Fact]
		public void RegisterUnifiedClient_GivesTheApplicationNumberXmlAndSerialNumber()
		{
			var result = Perform("RegisterUnifiedClient");
			Assert.True(result.Success);
			Assert.Equal(101, result.Code);
			var updated = Updated(result);
			// The printer numbers its registrations from 1, so a valid number is above 0.
			Assert.True(int.Parse(updated["ApplicationNo"]) > 0);
			Assert.Contains("<Name>Normenex</Name>", updated["ApplicationXml"]);
			// Port 3348 is the web port of the default profile.
			Assert.Contains(":3348/</Url>", updated["ApplicationXml"]);
			Assert.False(string.IsNullOrEmpty(updated["SerialNumber"]));
		}

		[Fact]
		public void UnregisterUnifiedClient_EmptiesTheApplicationSettingsAnd513WithoutANumber()
		{
			Perform("RegisterUnifiedClient");
			var result = Perform("UnregisterUnifiedClient");
			Assert.True(result.Success);
			Assert.Equal(104, result.Code);
			// Store writes the empty values onto the device, so the second unregister finds no
			// application number and fails with 513.
			Assert.Equal(new Dictionary<string, string> { ["ApplicationNo"] = "", ["ApplicationXml"] = "" }, Updated(result));

			result = Perform("UnregisterUnifiedClient");
			Assert.False(result.Success);
			Assert.Equal(513, result.Code);
		}

		[Fact]
		public void RegisterAuthentication_GivesTheAuthoritySettings()
		{
			var result = Perform("RegisterAuthentication");
			Assert.True(result.Success);
			Assert.Equal(102, result.Code);
			var updated = Updated(result);
			Assert.True(int.Parse(updated["AuthorityNo"]) > 0);
			// The profile's default print manager, shown as "Output Manager", is recorded as Fuji.
			Assert.Contains("<PrintManager>Fuji</PrintManager>", updated["AuthorityXml"]);
			Assert.Contains("<LandingPage>LandingPageNone</LandingPage>", updated["AuthorityDeviceXml"]);
			Assert.False(string.IsNullOrEmpty(updated["SerialNumber"]));
		}

		[Fact]
		public void UnregisterAuthentication_EmptiesTheAuthoritySettingsAnd501WithoutANumber()
		{
			Perform("RegisterAuthentication");
			var result = Perform("UnregisterAuthentication");
			Assert.True(result.Success);
			Assert.Equal(105, result.Code);
			Assert.Equal(new Dictionary<string, string> { ["AuthorityNo"] = "", ["AuthorityXml"] = "", ["AuthorityDeviceXml"] = "" }, Updated(result));

			// An authority unregister without a number fails with 501, where the application case
			// gives 513.
			result = Perform("UnregisterAuthentication");
			Assert.False(result.Success);
			Assert.Equal(501, result.Code);
		}

		[Fact]
		public async Task PerformActionAsync_GivesWhatPerformActionGives()
		{
			// A second device on a printer of its own; the loop registers before it unregisters,
			// so each unregister finds the number Store kept.
			var other = NewDevice();
			// The serial number and the device XML tell the two printers apart.
			Func<IDeviceActionResult, Dictionary<string, string>> comparable = r => Updated(r).Where(p => p.Key != "SerialNumber" && p.Key != "AuthorityDeviceXml").ToDictionary(p => p.Key, p => p.Value);
			foreach (var name in new[] { "RegisterUnifiedClient", "RegisterAuthentication", "UnregisterUnifiedClient", "UnregisterAuthentication" })
			{
				var expected = Perform(name);
				var actual = Store(await _plugin.PerformActionAsync(Action(name), other, _profile), other);
				// Success and code must match, then the same keys, then the same values apart from
				// those that name the printer.
				Assert.Equal((expected.Success, expected.Code), (actual.Success, actual.Code));
				Assert.Equal(Updated(expected).Keys, Updated(actual).Keys);
				Assert.Equal(comparable(expected), comparable(actual));
			}
		}

		[Fact]
		public void GetStatus_ReportsWhatThePrinterHolds()
		{
			// 302 with nothing registered, 303 with one application, 304 with both; the insertions
			// list the unified client before authentication and are absent when nothing is
			// registered.
			Assert.Equal((true, 302, null), Status());
			Perform("RegisterAuthentication");
			Assert.Equal((true, 303, "[AuthenticationRegistered]"), Status());
			Perform("RegisterUnifiedClient");
			Assert.Equal((true, 304, "[UnifiedClientRegistered],[AuthenticationRegistered]"), Status());
			Perform("UnregisterAuthentication");
			Assert.Equal((true, 303, "[UnifiedClientRegistered]"), Status());
		}

		[Fact]
		public void ApplicationProfileHandlers_HideTheUriOfThePrintManagerNotSelected()
		{
			// Under the default print manager the DBM URI is shown and the EQ URI hidden; choosing
			// Equitrac swaps them.
			var shown = Names(_plugin.OnEditApplicationProfile(_profile));
			Assert.DoesNotContain("EQServiceURI", shown);
			Assert.Contains("DBMServiceURI", shown);

			_profile.Set("ActivePrintManager", "Equitrac");
			shown = Names(_plugin.OnApplicationProfilePropertyChange(_profile, "ActivePrintManager"));
			Assert.DoesNotContain("DBMServiceURI", shown);
			Assert.Contains("EQServiceURI", shown);
			// Before validation nothing is hidden: the very same property objects come back in the
			// same order.
			Assert.Equal<IProperty>(_profile.Properties, _plugin.OnBeforeValidateApplicationProfileProperties(_profile));
		}

		[Fact]
		public void DeviceHandlers_ShowOmDestinationSpecificOnlyForOutputManager()
		{
			var group = new DeviceGroup(_plugin.Properties);
			// Under the default print manager the edit handlers hide nothing and return the
			// holders' own property objects.
			Assert.Equal<IProperty>(_device.Properties, _plugin.OnEditDevice(_device, _profile));
			Assert.Equal<IProperty>(group.Properties, _plugin.OnEditDeviceGroup(group, _profile));

			_profile.Set("ActivePrintManager", "Equitrac");
			var lists = new[]
			{
				_plugin.OnEditDevice(_device, _profile), _plugin.OnEditDeviceGroup(group, _profile),
				_plugin.OnDevicePropertyChange(_device, _profile, "EnableScan"), _plugin.OnDeviceGroupPropertyChange(group, _profile, "EnableScan"),
				_plugin.OnBeforeValidateDeviceProperties(_device, _profile), _plugin.OnBeforeValidateDeviceGroupProperties(group, _profile)
			};
			// With Equitrac, every device and device-group handler drops OmDestinationSpecific
			// alone and keeps the order of the rest.
			Assert.All(lists, shown => Assert.Equal(_device.Properties.Select(p => p.Name).Where(n => n != "OmDestinationSpecific"), Names(shown)));
		}

		[Fact]
		public void Settings_AreReadAsTheActionsSeeThem()
		{
			// A web port that is no number counts as none.
			_profile.Set("WebApplicatonPort", "none");
			// A port that is no number fails registration with 519, the code that a port of 0 also
			// gives.
			Assert.Equal(519, Perform("RegisterUnifiedClient").Code);
			_profile.Set("WebApplicatonPort", "3348");

			// A flag is on when its text holds "true" in any case.
			_profile.Set("AutoStoreServerAddress", "");
			// "isTRUE" contains "true", so scanning is on and the empty auto-store address fails
			// with 518; "yes" does not, so the address is not needed and registration gives 101.
			_device.Set("EnableScan", "isTRUE");
			Assert.Equal(518, Perform("RegisterUnifiedClient").Code);
			_device.Set("EnableScan", "yes");
			Assert.Equal(101, Perform("RegisterUnifiedClient").Code);

			// The print manager is matched in any case.
			_profile.Set("ActivePrintManager", "EQUITRAC");
			// "EQUITRAC" is recorded in the print manager's own spelling, Equitrac.
			Assert.Contains("<PrintManager>Equitrac</PrintManager>", Updated(Perform("RegisterAuthentication"))["AuthorityXml"]);

			// A missing key keeps its default.
			var device = new Device(_plugin.Properties.Where(p => p.Name != "ApplicationName")) { Address = _device.Address };
			var profile = new ApplicationProfile(_plugin.ApplicationDefinition.Properties.Where(p => p.Name != "ApplicationOpenApiPort"));
			var xml = Updated(_plugin.PerformAction(Action("RegisterUnifiedClient"), device, profile, null))["ApplicationXml"];
			Assert.Contains("<Name>Normenex</Name>", xml);
			Assert.Contains("<ServerOpenApiPort>13351</ServerOpenApiPort>", xml);
		}

		[Fact]
		public void Registration_ChecksTheServerSettings()
		{
			// The auto-store address (518) is checked before the DBM address (509); authentication
			// also needs the DBM address, and a web port of 0 fails it with 519.
			_profile.Set("AutoStoreServerAddress", "");
			Assert.Equal((false, 518), Code(Perform("RegisterUnifiedClient")));
			_profile.Set("AutoStoreServerAddress", "localhost");
			_profile.Set("DBMServerAddress", "");
			Assert.Equal((false, 509), Code(Perform("RegisterUnifiedClient")));
			Assert.Equal((false, 509), Code(Perform("RegisterAuthentication")));
			_profile.Set("DBMServerAddress", "localhost");
			_profile.Set("WebApplicatonPort", "0");
			Assert.Equal((false, 519), Code(Perform("RegisterAuthentication")));
		}

		[Fact]
		public void PrinterErrors_AreReportedAsTheirCodes()
		{
			// An address of the documentation range: no printer answers there.
			_device.Address = "192.0.2.1";
			// 504 for an address that cannot be reached, from every action; status then reports
			// failure with 301 and no insertions.
			Assert.Equal((false, 504), Code(Perform("RegisterUnifiedClient")));
			Assert.Equal((false, 504), Code(Perform("RegisterAuthentication")));
			Assert.Equal((false, 504), Code(Perform("UnregisterUnifiedClient")));
			Assert.Equal((false, 301, null), Status());

			_device.Address = "";
			// An empty address gives 500 rather than 504, and status again gives 301.
			Assert.Equal((false, 500), Code(Perform("RegisterUnifiedClient")));
			Assert.Equal((false, 500), Code(Perform("RegisterAuthentication")));
			Assert.Equal((false, 301, null), Status());
		}

		private class TestLog : IAppLog
		{
			/// <summary>
			/// Lines in the order they were logged, each prefixed with its level.
			/// </summary>
			public readonly List<string> Lines = new List<string>();

			public void LogVerbose(string message) => Lines.Add("Verbose: " + message);
			public void LogVerbose(string format, params object[] args) => Lines.Add("Verbose: " + string.Format(format, args));
			public void LogInformation(string message) => Lines.Add("Information: " + message);
			public void LogWarning(string message) => Lines.Add("Warning: " + message);
			public void LogError(string message) => Lines.Add("Error: " + message);
			/// <summary>
			/// Only the exception's Message is kept, not its full text, unlike the console logger
			/// of the example.
			/// </summary>
			public void LogError(Exception exception) => Lines.Add("Error: " + exception.Message);
			public void LogError(string message, Exception exception) => Lines.Add("Error: " + message + exception.Message);
		}
	}
}
