// Stand-in for the device-management server's plug-in contracts (the server's library is not served
// by any registry): the members of a device plug-in that the server calls, the plug-in exception,
// the plug-in configuration helper and the settings helper of the server's edit pages.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Resources;
using System.Threading.Tasks;
using QuaveVio.DeviceManagement.Contracts;
using QuaveVio.Framework.Contracts;

namespace QuaveVio.DeviceManagement.Plugins
{
	public interface IPlugin
	{
		IAppLog Logger { get; set; }
		ResourceManager Resources { get; }
		void Initialization();
	}

	public interface IDeviceType
	{
		IEnumerable<IDeviceAction> Actions { get; }
		IEnumerable<IPropertyDefinition> Properties { get; }
		IApplicationProfileType ApplicationDefinition { get; }
		IDeviceActionResult PerformAction(IDeviceAction actionId, IDevice device, IApplicationProfile applicationProfile, Action<int, string> progressUpdateCallback);
		Task<IDeviceActionResult> PerformActionAsync(IDeviceAction actionId, IDevice device, IApplicationProfile applicationProfile);
		IDeviceStatus GetStatus(IDevice device);
	}

	public class PluginException : Exception
	{
		public PluginException(string message) : base(message)
		{
		}
	}

	public static class ConfigurationHelper
	{
		/// <summary>
		/// Opens the configuration file that lies beside the assembly of the given type (assembly.dll.config).
		/// </summary>
		public static Configuration GetPluginConfiguration(Type type)
		{
			return ConfigurationManager.OpenExeConfiguration(type.Assembly.Location);
		}
	}
}

namespace QuaveVio.DeviceManagement.Plugins.NEUF
{
	public interface IHavePropertyChangeEvents
	{
		List<IProperty> OnDevicePropertyChange(IDevice device, IApplicationProfile appProfile, string changedProperty);
		List<IProperty> OnDeviceGroupPropertyChange(IDeviceGroup deviceGroup, IApplicationProfile appProfile, string changedProperty);
		List<IProperty> OnApplicationProfilePropertyChange(IApplicationProfile appProfile, string changedProperty);
		List<IProperty> OnBeforeValidateDeviceProperties(IDevice device, IApplicationProfile appProfile);
		List<IProperty> OnBeforeValidateDeviceGroupProperties(IDeviceGroup deviceGroup, IApplicationProfile appProfile);
		List<IProperty> OnBeforeValidateApplicationProfileProperties(IApplicationProfile appProfile);
		List<IProperty> OnEditDevice(IDevice device, IApplicationProfile appProfile);
		List<IProperty> OnEditDeviceGroup(IDeviceGroup deviceGroup, IApplicationProfile appProfile);
		List<IProperty> OnEditApplicationProfile(IApplicationProfile appProfile);
	}

	public static class Helper
	{
		/// <summary>
		/// Hides each setting that matches: it is left out of the list that the handler returns to the edit page.
		/// </summary>
		public static void HideAll(List<IProperty> properties, Predicate<IProperty> match)
		{
			properties.RemoveAll(match);
		}
	}
}
