// Stand-in for the device-management server's contracts (the server's library is not served by any
// registry): the interfaces and enums that the plug-in implements or uses, with the members it calls.
using System.Collections.Generic;

namespace QuaveVio.DeviceManagement.Contracts
{
	public enum DataType
	{
		String,
		Bool,
		Int
	}

	public enum ScopeType
	{
		Application,
		DeviceContext,
		DeviceGroup
	}

	public enum UIHintType
	{
		None,
		HostIpAddress
	}

	public interface IPropertyOption
	{
		string Value { get; }
	}

	public interface IPropertyDefinition
	{
		string Name { get; }
		string DefaultValue { get; }
	}

	public interface IProperty
	{
		string Name { get; }
		string Value { get; }
		IPropertyDefinition Definition { get; }
	}

	public interface IDeviceAction
	{
		string Name { get; }
	}

	public interface IApplicationProfileType
	{
		IEnumerable<IPropertyDefinition> Properties { get; }
	}

	public interface IApplicationProfile
	{
		IEnumerable<IProperty> Properties { get; }
	}

	public interface IDevice
	{
		int Id { get; }
		string Address { get; }
		string Password { get; }
		IEnumerable<IProperty> Properties { get; }
	}

	public interface IDeviceConfiguration
	{
		IEnumerable<IProperty> Properties { get; }
	}

	public interface IDeviceGroup
	{
		IEnumerable<IProperty> Properties { get; }
	}

	public interface IDeviceStatus
	{
		bool Success { get; }
		int Code { get; }
		IDictionary<string, string> AdditionalInformation { get; }
	}

	public interface IDeviceActionResult
	{
		bool Success { get; set; }
		int Code { get; set; }
		int DeviceId { get; set; }
		IEnumerable<IProperty> UpdatedProperties { get; set; }
	}
}
