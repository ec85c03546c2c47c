// Does the device-management server's part: loads the plug-in, holds one device and one application
// profile, and runs the steps typed on the command line against one printer address.
using System;
using System.Linq;
using KONICAMINOLTA.OpenAPISDK.CommonLibrary.Facade;
using QuaveVio.DeviceManagement.Contracts;
using QuaveVio.DeviceManagement.Model;
using QuaveVio.DeviceManagement.Plugins;
using QuaveVio.DeviceManagement.Plugins.Konica;
using QuaveVio.DeviceManagement.Plugins.NEUF;
using QuaveVio.Framework.Contracts;

internal static class Program
{
	private const string Usage = "usage: dotnet run --project example -- <printer-address> <step>...\n" +
		"steps: list | status | edit | Name=Value | RegisterUnifiedClient | UnregisterUnifiedClient | RegisterAuthentication | UnregisterAuthentication";

	private static int Main(string[] args)
	{
		// Without a printer address nothing can run, so the usage text goes to standard error and
		// the process exits with 1.
		if (args.Length == 0)
		{
			return Fail();
		}
		// One plug-in object is used through three of its interfaces: the host side (logger,
		// resources, start-up), the device type (actions, settings, status) and the edit-page
		// handlers.
		var plugin = new KonicaIOptionDevice();
		IPlugin host = plugin;
		IDeviceType deviceType = plugin;
		IHavePropertyChangeEvents events = plugin;
		// The logger is set before Initialization so that the plug-in's start-up messages reach
		// the console, including an error when its configuration is not loaded.
		host.Logger = new ConsoleLog();
		host.Initialization();
		// Printed after Initialization, which sets the SDK log level from the OpenAPILogAll app
		// setting, as the tests show.
		Console.WriteLine("OpenAPI log level: {0}", SDKServicePointManager.Log.LogLevel);

		// Device and profile start at the plug-in's default values and last for all steps, so
		// Name=Value steps and the numbers an action stores carry over to later steps.
		var device = new Device(deviceType.Properties) { Id = 1, Address = args[0], Password = "admin" };
		var profile = new ApplicationProfile(deviceType.ApplicationDefinition.Properties);
		foreach (var step in args.Skip(1))
		{
			var action = deviceType.Actions.FirstOrDefault(a => a.Name == step);
			// The split stops after the first '=', so "Url=a=b" sets Url to "a=b"; a step that
			// names an action is run as that action before any other meaning is tried.
			var assignment = step.Split('=', 2);
			if (action != null)
			{
				// No progress callback is passed.
				var result = deviceType.PerformAction(action, device, profile, null);
				Console.WriteLine("{0}: success {1}, {2}", step, result.Success, CodeText(host, result.Code));
				// Updated settings are written back to the device as the server does; without this
				// a later Unregister step would find no application or authority number. A null
				// list counts as empty.
				foreach (var property in result.UpdatedProperties ?? Enumerable.Empty<IProperty>())
				{
					Console.WriteLine("  {0} = {1}", property.Name, property.Value);
					device.Set(property.Name, property.Value);
				}
			}
			else if (step == "list")
			{
				foreach (var a in deviceType.Actions)
				{
					Console.WriteLine("action {0}: {1}", a.Name, host.Resources.GetString(a.Name));
				}
				foreach (var d in deviceType.Properties.Concat(deviceType.ApplicationDefinition.Properties))
				{
					Console.WriteLine("setting {0}: {1} (default: {2})", d.Name, host.Resources.GetString(d.Name), d.DefaultValue);
				}
			}
			else if (step == "status")
			{
				var status = deviceType.GetStatus(device);
				// When the key is absent, TryGetValue leaves insertions null, which prints as
				// nothing.
				status.AdditionalInformation.TryGetValue("MessageInsertions", out var insertions);
				Console.WriteLine("status: success {0}, {1} {2}", status.Success, CodeText(host, status.Code), insertions);
			}
			else if (step == "edit")
			{
				// Only names are printed, so a setting that a handler hides is simply absent from
				// the line.
				Console.WriteLine("application profile: {0}", string.Join(", ", events.OnEditApplicationProfile(profile).Select(p => p.Name)));
				Console.WriteLine("device: {0}", string.Join(", ", events.OnEditDevice(device, profile).Select(p => p.Name)));
			}
			else if (assignment.Length != 2 || !(device.Set(assignment[0], assignment[1]) || profile.Set(assignment[0], assignment[1])))
			{
				return Fail();
			}
		}
		return 0;
	}

	private static string CodeText(IPlugin host, int code)
	{
		// Codes below 300 are successes, 300 to 499 statuses and the rest errors: 101 looks up
		// "SuccessMessage_101", 302 "StatusMessage_302", 513 "ErrorMessage_513".
		var prefix = code < 300 ? "SuccessMessage_" : code < 500 ? "StatusMessage_" : "ErrorMessage_";
		return string.Format("{0} {1}", code, host.Resources.GetString(prefix + code));
	}

	private static int Fail()
	{
		Console.Error.WriteLine(Usage);
		return 1;
	}

	/// <summary>The server's logger: prints each log line with its level.</summary>
	private class ConsoleLog : IAppLog
	{
		public void LogVerbose(string message) => Write("Verbose", message);
		public void LogVerbose(string format, params object[] args) => Write("Verbose", string.Format(format, args));
		public void LogInformation(string message) => Write("Information", message);
		public void LogWarning(string message) => Write("Warning", message);
		public void LogError(string message) => Write("Error", message);
		public void LogError(Exception exception) => Write("Error", exception.ToString());
		/// <summary>
		/// The exception's text, from its ToString, follows the message with no separator.
		/// </summary>
		public void LogError(string message, Exception exception) => Write("Error", message + exception);

		private static void Write(string level, string text) => Console.WriteLine("[{0}] {1}", level, text);
	}
}
