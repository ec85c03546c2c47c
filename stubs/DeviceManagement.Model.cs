// Stand-in for the device-management server's model classes (the server's library is not served by
// any registry), with the members that the plug-in and the server's calls use, and the device,
// device group and application profile that the server hands to the plug-in.
using System.Collections.Generic;
using System.Linq;
using QuaveVio.DeviceManagement.Contracts;

namespace QuaveVio.DeviceManagement.Model
{
	public class DeviceAction : IDeviceAction
	{
		public string Name { get; set; }
	}

	public class PropertyOption : IPropertyOption
	{
		public PropertyOption(string value) : this(value, value)
		{
		}

		public PropertyOption(string value, string displayName)
		{
			Value = value;
			DisplayName = displayName;
		}

		public string Value { get; }
		public string DisplayName { get; }
	}

	public class PropertyDefinition : IPropertyDefinition
	{
		public string Name { get; set; }
		public bool Required { get; set; }
		public DataType DataType { get; set; }
		public string DefaultValue { get; set; }
		public ScopeType Scope { get; set; }
		public UIHintType UIHint { get; set; }
		public bool Enabled { get; set; }
		public bool HasChangeEvent { get; set; }
		public IEnumerable<IPropertyOption> SelectOptions { get; set; }
	}

	public class ApplicationProfileType : IApplicationProfileType
	{
		public string Name { get; set; }
		public IEnumerable<IPropertyDefinition> Properties { get; set; }
	}

	public class Property : IProperty
	{
		public string Name { get; set; }
		public string Value { get; set; }
		public IPropertyDefinition Definition { get; set; }
	}

	public class DeviceStatus : IDeviceStatus
	{
		public bool Success { get; set; }
		public int Code { get; set; }
		public string Message { get; set; }
		public IDictionary<string, string> AdditionalInformation { get; } = new Dictionary<string, string>();
	}

	public class DeviceActionResult : IDeviceActionResult
	{
		public bool Success { get; set; }
		public int Code { get; set; }
		public int DeviceId { get; set; }
		public IEnumerable<IProperty> UpdatedProperties { get; set; }
	}

	/// <summary>
	/// The settings that the server holds for a device, device group or application profile: one for
	/// every definition of the plug-in, starting at its default value.
	/// </summary>
	public abstract class PropertyHolder
	{
		protected PropertyHolder(IEnumerable<IPropertyDefinition> definitions)
		{
			Properties = definitions.Select(d => new Property { Name = d.Name, Value = d.DefaultValue, Definition = d }).ToList();
		}

		public List<Property> Properties { get; }

		/// <summary>Sets the setting of that name; false when none of the definitions holds that name.</summary>
		public bool Set(string name, string value)
		{
			var property = Properties.Find(p => p.Name == name);
			if (property != null)
			{
				property.Value = value;
			}
			return property != null;
		}
	}

	public class Device : PropertyHolder, IDevice, IDeviceConfiguration
	{
		public Device(IEnumerable<IPropertyDefinition> definitions) : base(definitions)
		{
		}

		public int Id { get; set; }
		public string Address { get; set; }
		public string Password { get; set; }
		IEnumerable<IProperty> IDevice.Properties => Properties;
		IEnumerable<IProperty> IDeviceConfiguration.Properties => Properties;
	}

	public class DeviceGroup : PropertyHolder, IDeviceGroup
	{
		public DeviceGroup(IEnumerable<IPropertyDefinition> definitions) : base(definitions)
		{
		}

		IEnumerable<IProperty> IDeviceGroup.Properties => Properties;
	}

	public class ApplicationProfile : PropertyHolder, IApplicationProfile
	{
		public ApplicationProfile(IEnumerable<IPropertyDefinition> definitions) : base(definitions)
		{
		}

		IEnumerable<IProperty> IApplicationProfile.Properties => Properties;
	}
}
