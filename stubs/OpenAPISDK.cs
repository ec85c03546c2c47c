// Stand-in for the printer maker's OpenAPI SDK (not served by any registry): the application types
// and the SDK's log settings that the plug-in sets.
namespace KONICAMINOLTA.OpenAPISDK.CommonLibrary
{
	public enum ApplicationType
	{
		MFPApplicationTypeScanBrowser,
		MFPApplicationTypeAuthority
	}

	public enum SDKLogLevel
	{
		SDKLogNone,
		SDKLogAll
	}
}

namespace KONICAMINOLTA.OpenAPISDK.CommonLibrary.Facade
{
	public class SDKLog
	{
		public SDKLogLevel LogLevel { get; set; }
		public string OutputDirectory { get; set; }
	}

	public static class SDKServicePointManager
	{
		public static SDKLog Log { get; } = new SDKLog();
	}
}
