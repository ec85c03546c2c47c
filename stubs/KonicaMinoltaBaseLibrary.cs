// Stand-in for the printer library's base part (not served by any registry): the app-setting helper,
// the print managers and the errors that the printer library raises and the plug-in catches.
using System;
using System.Configuration;

namespace QuaveVio.DeviceManagement.KonicaMinoltaBaseLibrary
{
	public enum PrintManager
	{
		Fuji,
		Equitrac
	}

	public static class ConfigurationHelper
	{
		/// <summary>
		/// Reads a flag from the process's app settings; a missing or unreadable value gives the default.
		/// </summary>
		public static bool GetBoolAppSetting(string key, bool defaultValue)
		{
			return bool.TryParse(ConfigurationManager.AppSettings[key], out var value) ? value : defaultValue;
		}
	}

	public class KmOpenAPILoginException : Exception { public KmOpenAPILoginException(string message) : base(message) { } }
	public class KmPartialRegistrationException : Exception { public KmPartialRegistrationException(string message) : base(message) { } }
	public class KmInvalidProfileException : Exception { public KmInvalidProfileException(string message) : base(message) { } }
	public class KmLogoIconFileNotFoundException : Exception { public KmLogoIconFileNotFoundException(string message) : base(message) { } }
	public class KmSolutionKeyNotFoundException : Exception { public KmSolutionKeyNotFoundException(string message) : base(message) { } }
	public class KmDeviceCannotBeReachedException : Exception { public KmDeviceCannotBeReachedException(string message) : base(message) { } }
	public class KmScanBrowserFunctionVerionTooLowException : Exception { public KmScanBrowserFunctionVerionTooLowException(string message) : base(message) { } }
	public class KmDeviceLockException : Exception { public KmDeviceLockException(string message) : base(message) { } }
	public class KmFailLoginException : Exception { public KmFailLoginException(string message) : base(message) { } }
	public class KmRegistrationLimitOverException : Exception { public KmRegistrationLimitOverException(string message) : base(message) { } }
	public class KmCannotGetSetupManageException : Exception { public KmCannotGetSetupManageException(string message) : base(message) { } }
	public class KmNoEnoughMemoryException : Exception { public KmNoEnoughMemoryException(string message) : base(message) { } }
	public class KmSslNotEnabledException : Exception { public KmSslNotEnabledException(string message) : base(message) { } }
	public class KmRegistrationRelayException : Exception { public KmRegistrationRelayException(string message) : base(message) { } }
	public class KmNoApplicationNumberException : Exception { public KmNoApplicationNumberException(string message) : base(message) { } }
}
