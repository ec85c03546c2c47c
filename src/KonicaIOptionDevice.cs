/*
 * Implements a Konica Minolta device plugin that registers and unregisters a server application
 * and an authentication application on a device, reports what is registered, and hides settings
 * that do not apply. The constructor declares the actions, the device and group properties, and an
 * application profile whose defaults come from this machine's first IPv4 address. PerformAction
 * turns an action name into a flag on a KonicaDeviceContext. Register or Unregister then builds a
 * KonicaMinoltaConfigurationProfile from the device, device context and application context, and
 * runs the authority step before the application step. Each step maps SDK exceptions to StatusType
 * codes and returns new property values through the shared result. The property-change and edit
 * handlers copy the incoming properties and hide entries based on the selected print manager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using KONICAMINOLTA.OpenAPISDK.CommonLibrary;
using KONICAMINOLTA.OpenAPISDK.CommonLibrary.Facade;
using QuaveVio.DeviceManagement.Contracts;
using QuaveVio.DeviceManagement.KonicaMinoltaAuthority;
using QuaveVio.DeviceManagement.KonicaMinoltaBaseLibrary;
using QuaveVio.DeviceManagement.KonicaMinoltaConfiguration;
using QuaveVio.DeviceManagement.Model;
using QuaveVio.DeviceManagement.Plugins;
using QuaveVio.DeviceManagement.Plugins.Konica.Resources;
using QuaveVio.DeviceManagement.Plugins.NEUF;
using QuaveVio.Framework.Contracts;

namespace QuaveVio.DeviceManagement.Plugins.Konica
{

	[SuppressMessage("ReSharper", "InconsistentNaming")]
	public class KonicaIOptionDevice : IHavePropertyChangeEvents, IPlugin, IDeviceType, IDisposable
	{
		#region Public Properties

		/// <summary>
		/// Device-type identity and host-facing settings; the constructor fills Name, Organization,
		/// Actions, Properties and ApplicationDefinition.
		/// </summary>
		public int Id { get; set; }
		public string Name { get; set; }

		public string Organization { get; set; }

		public string DisplayName { get; set; }

		public bool Enabled { get; set; }

		/// <summary>
		/// Holds the four action names the constructor declares, the same names PerformAction
		/// switches on.
		/// </summary>
		public IEnumerable<IDeviceAction> Actions { get; set; }

		public IEnumerable<IPropertyDefinition> Properties { get; set; }

		public IApplicationProfileType Profile { get; set; }

		/// <summary>
		/// Every operation except the constructor writes to Logger without a null check, so the
		/// host must assign it before calling Initialization, GetStatus or PerformAction.
		/// </summary>
		public IAppLog Logger { get; set; }

		public string Timestamp { get; set; }

		/// <summary>
		/// Returns the plugin's own Strings resource manager, the same resources used for error
		/// messages and the print-manager option labels.
		/// </summary>
		public System.Resources.ResourceManager Resources
		{
			get { return QuaveVio.DeviceManagement.Plugins.Konica.Resources.Strings.ResourceManager; }
		}

		/// <summary>
		/// Application-level property definitions, separate from the device and group definitions
		/// in Properties.
		/// </summary>
		public IApplicationProfileType ApplicationDefinition { get; set; }

		#endregion



		/// <summary>
		/// Fallback timeouts handed to every registration profile; PopulateFromConfiguration
		/// replaces both when Initialization succeeds, otherwise 120 and 300 stay in effect.
		/// </summary>
		private int _serverTimeout = 120;
		private int _jobNotifyServerTimeout = 300;

		/// <summary>
		/// Stays null until PopulateFromConfiguration finds the "KonicaPluginConfiguration"
		/// section.
		/// </summary>
		private KonicaIOptionPluginConfiguration _configSection;

		/// <summary>
		/// The constructor does not use Logger, so it can run before the host injects dependencies.
		/// </summary>
		public KonicaIOptionDevice()
		{
			// ServicePointManager.ServerCertificateValidationCallback is static, so this check
			// covers every HTTPS connection made through ServicePointManager in the AppDomain, not
			// just this plugin's.
			ServicePointManager.ServerCertificateValidationCallback = SSLCheck;
			
			Name = "KonicaMinoltaiOption";
			Organization = "KonicaMinolta";

			KonicaMinoltaBaseLibrary.ConfigurationHelper.GetBoolAppSetting("DisplayLimitOptions", false);

			//When set, capture will log openAPI headers and data
			SDKServicePointManager.Log.LogLevel = SDKLogLevel.SDKLogNone;
			// SDK logging starts at none and becomes SDKLogAll only when the OpenAPILogAll app
			// setting is true.
			if (KonicaMinoltaBaseLibrary.ConfigurationHelper.GetBoolAppSetting("OpenAPILogAll", false))
			{
				SDKServicePointManager.Log.LogLevel = SDKLogLevel.SDKLogAll;
			}

			// Set log output directory
			var assemPath = AppDomain.CurrentDomain.BaseDirectory;
			// Path.Combine does not normalise "..", so a base directory ending in bin\ yields
			// bin\..\Logs, which the file system resolves to the Logs folder beside bin.
			var logPath = Path.Combine(assemPath, @"..\Logs");
			SDKServicePointManager.Log.OutputDirectory = logPath;


			// Set Actions
			Actions = new List<IDeviceAction>
			{
				new DeviceAction {Name = "RegisterUnifiedClient"},
				new DeviceAction {Name = "UnregisterUnifiedClient"},
				new DeviceAction {Name = "RegisterAuthentication"},
				new DeviceAction {Name = "UnregisterAuthentication"}
			};

			// Set the properties defintions of the device plugin
			Properties = new List<IPropertyDefinition>
			{
				new PropertyDefinition
				{
					// These names are the keys the rest of the class relies on: the registration
					// methods write back ApplicationNo, ApplicationXml, SerialNumber, AuthorityNo,
					// AuthorityXml and AuthorityDeviceXml, and ProcessDeviceProperties hides
					// OmDestinationSpecific. Bool defaults are stored as the strings produced by
					// bool.ToString().
					Name = "DefaultFunctionality",
					Required = true,
					DataType = DataType.String,
					DefaultValue = "AutoStore",
					Scope = ScopeType.DeviceContext,
					SelectOptions = new List<IPropertyOption> 
						{
							new PropertyOption("AutoStore"),
							new PropertyOption("ActivePrintManager"),
            
						}
				},

				new PropertyDefinition
				{
					Name = "DeviceLandingPage",
					Required = true,
					DataType = DataType.String,
					DefaultValue = "LandingPageNone",
					Scope = ScopeType.DeviceContext,
					SelectOptions = new List<IPropertyOption> 
						{
							new PropertyOption("LandingPageNone"),
							new PropertyOption("LandingPageNativeScan"),  
							new PropertyOption("LandingPageNativeCopy"),  
							new PropertyOption("LandingPageNormenexCombinedClient"), 
            
						}
				},
            
			new PropertyDefinition
				{Name = "EnablePrintRelease", Required = true, DataType = DataType.Bool, DefaultValue = true.ToString(), Scope = ScopeType.DeviceContext},

			new PropertyDefinition
				{Name = "OmDestinationSpecific", Required = false, DataType = DataType.Bool, DefaultValue = false.ToString(), Scope = ScopeType.DeviceContext},

			new PropertyDefinition
				{Name = "EnableScan", Required = true, DataType = DataType.Bool, DefaultValue = true.ToString(), Scope = ScopeType.DeviceContext},

			new PropertyDefinition{Name = "ApplicationName", Required = true, Scope = ScopeType.Application, DataType = DataType.String, DefaultValue = "Normenex", UIHint = UIHintType.None},
			new PropertyDefinition{Name = "ApplicationNo", Required = false, Scope = ScopeType.DeviceGroup, DataType = DataType.Int, UIHint = UIHintType.None},
			new PropertyDefinition{Name = "AuthorityNo", Required = false, Scope = ScopeType.DeviceGroup, DataType = DataType.Int, UIHint = UIHintType.None},
			new PropertyDefinition{Name = "ApplicationXml", Required = false, Scope = ScopeType.DeviceGroup, DataType = DataType.String, UIHint = UIHintType.None},
			new PropertyDefinition{Name = "SerialNumber", Required = false, Scope = ScopeType.DeviceGroup, DataType = DataType.String, UIHint = UIHintType.None},
			new PropertyDefinition{Name = "AuthorityXml", Required = false, Scope = ScopeType.DeviceGroup, DataType = DataType.String, UIHint = UIHintType.None},
			new PropertyDefinition{Name = "AuthorityDeviceXml", Required = false, Scope = ScopeType.DeviceGroup, DataType = DataType.String, UIHint = UIHintType.None},

			new PropertyDefinition{Name = "OpenApiUser", Required = false, Scope = ScopeType.DeviceContext, DataType = DataType.String, UIHint = UIHintType.None},
			new PropertyDefinition{Name = "OpenApiPassword", Required = false, Scope = ScopeType.DeviceContext, DataType = DataType.String, UIHint = UIHintType.None},

			new PropertyDefinition{Name = "UseFunctionLimit", Required = true, DataType = DataType.Bool, DefaultValue = true.ToString(), Scope = ScopeType.DeviceContext, UIHint = UIHintType.None},
			new PropertyDefinition{Name = "DisplayBalance", Required = true, DataType = DataType.Bool, DefaultValue = false.ToString(), Scope = ScopeType.DeviceContext, UIHint = UIHintType.None},
			new PropertyDefinition{Name = "AllowUsbDevice", Required = false, DataType = DataType.Bool, DefaultValue = true.ToString(), Scope = ScopeType.DeviceGroup, UIHint = UIHintType.None},

			};


			// Set Plugin
			string sLocalIp = GetLocalIpAddress();
			
			ApplicationDefinition = new ApplicationProfileType
			{
				Name = "KonicaMinoltaiOption",
				Properties = new List<IPropertyDefinition>
				{
					new PropertyDefinition
					{
						Name = "AutoStoreServerAddress",
						Required = false,
						Scope = ScopeType.DeviceContext,
						DataType = DataType.String,
						UIHint = UIHintType.HostIpAddress,
						DefaultValue = sLocalIp
					},

					new PropertyDefinition
					{
						Name = "ActivePrintManager",
						DataType = DataType.String,
						DefaultValue = Strings.OutputManager,
						Scope = ScopeType.DeviceContext,
						Enabled = true,
						Required = true,
						SelectOptions = new List<IPropertyOption>
						{
							new PropertyOption(Strings.OutputManager, Strings.OutputManager), 
							new PropertyOption(Strings.Equitrac, Strings.Equitrac)
						},
						HasChangeEvent = true
					},

					new PropertyDefinition
					{
						Name = "DBMServerAddress",
						Required = false,
						Scope = ScopeType.DeviceContext,
						DataType = DataType.String,
						UIHint = UIHintType.HostIpAddress,
						DefaultValue = sLocalIp
					},

					new PropertyDefinition
					{
						Name = "DBMServiceURI",
						Required = false,
						Scope = ScopeType.DeviceContext,
						DataType = DataType.String,
						DefaultValue = string.Format("http://{0}:{1}", sLocalIp, 8068),
						UIHint = UIHintType.None
					},

					new PropertyDefinition
					{
						Name = "EQServiceURI",
						Required = false,
						Scope = ScopeType.DeviceContext,
						DataType = DataType.String,
						DefaultValue = string.Format("https://{0}:{1}/DwsMain/services", sLocalIp, 8443),
						UIHint = UIHintType.None
					},

					new PropertyDefinition
					{
						Name = "WebApplicatonPort",
						Required = false,
						Scope = ScopeType.DeviceContext,
						DataType = DataType.Int,
						DefaultValue = 3348.ToString(),
						UIHint = UIHintType.None,
						Enabled = true
					},

					new PropertyDefinition
					{
						Name = "WebApplicationUseSSL",
						Required = false,
						Scope = ScopeType.DeviceContext,
						DataType = DataType.Bool ,
						DefaultValue = false.ToString(),
						UIHint = UIHintType.None,
					},

					new PropertyDefinition
					{
						Name = "ApplicationOpenApiPort",
						Required = false,
						Scope = ScopeType.DeviceContext,
						DataType = DataType.Int,
						DefaultValue = 13351.ToString(),
						UIHint = UIHintType.None
					},

					new PropertyDefinition
					{
						Name = "AuthorityOpenApiPort",
						Required = false,
						Scope = ScopeType.DeviceContext,
						DataType = DataType.Int,
						DefaultValue = 13353.ToString(),
						UIHint = UIHintType.None
					},

					new PropertyDefinition
					{
						Name = "ApplicationTimeout",
						DataType = DataType.Int,
						DefaultValue = 60.ToString(),
						Scope = ScopeType.DeviceGroup,
						UIHint = UIHintType.None
					}
				}
			};
		}

		/// <summary>
		/// Accepts a server certificate only when SslPolicyErrors is None. Any chain, name or
		/// availability error rejects the connection, which the SDK calls then see as failures.
		/// </summary>
		private static bool SSLCheck(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			return sslPolicyErrors == SslPolicyErrors.None;
		}



		/// <summary>
		/// Wraps the private GetStatus overload into an IDeviceStatus and attaches message
		/// insertions that match the returned code.
		/// </summary>
		public IDeviceStatus GetStatus(IDevice device)
		{
			var deviceContext = new KonicaDeviceContext(device);

			var resultMessage = string.Empty;
			var version = string.Empty;
			var param1 = string.Empty;
			var param2 = string.Empty;
			var param3 = string.Empty;
			int resultcode;
			// AdditionalInformation is used below without creating it, so DeviceStatus must supply
			// it.
			var result = new DeviceStatus();
			try
			{
				// The private overload only yields codes 301 through 305. Success is true for 302,
				// 303 and 304, so "nothing registered" and an OpenAPI login failure, both 302,
				// still count as reachable. 301 (unreachable, invalid profile or nonzero SDK
				// result) and 305 (unexpected exception) count as failure.
				resultcode = GetStatus(device, deviceContext, out resultMessage, out version, out param1, out param2, out param3);
				result.Success = (resultcode > (int)StatusType.StatusMessage_301 && resultcode != (int)StatusType.StatusMessage_305);
			}
			catch (Exception ex)
			{
				// Exceptions reaching this catch come out of the private overload after its own
				// try block, and are reported as code 520 with the exception text.
				resultMessage = string.Format(Strings.ErrGetStatusFailed, device.Address);
				Logger.LogError(ex);
				resultMessage = ex.Message;
				resultcode = (int)StatusType.ErrorMessage_520;
				//Assume the device is offline
				result.Success = false;
			}

			result.Message = resultMessage;
			result.Code = resultcode;
			// Insertions follow the code. 303 carries one bracketed name, for example
			// "[UnifiedClientRegistered]". 304 carries two joined by a comma,
			// "[UnifiedClientRegistered],[AuthenticationRegistered]". 305 carries three, which the
			// private overload leaves empty, giving ",,".
			if (result.Code != (int)StatusType.StatusMessage_302)
			{
				if (result.Code == (int)StatusType.StatusMessage_303)
				{
					result.AdditionalInformation.Add("MessageInsertions", string.Format("{0}", param1));
				}
				else if (result.Code == (int)StatusType.StatusMessage_304)
				{
					result.AdditionalInformation.Add("MessageInsertions", string.Format("{0},{1}", param1, param2));
				}
				else if (result.Code == (int)StatusType.StatusMessage_305)
				{
					result.AdditionalInformation.Add("MessageInsertions", string.Format("{0},{1},{2}", param1, param2, param3));
				}
			}
			return result;
		}

		/// <summary>
		/// Numeric codes reported through result Code: the 1xx values mark successful actions, 3xx
		/// values describe registration state from GetStatus, and 5xx values identify the error
		/// category of a failed action or status check.
		/// </summary>
		private enum StatusType
		{
			UnifiedClientRegistered = 0x0002,
			AuthenticationRegistered = 0x0004,
			AccountingRegistered = 0x0008,

			SuccessMessage_101 = 101,
			SuccessMessage_102 = 102,
			SuccessMessage_103 = 103,
			SuccessMessage_104 = 104,
			SuccessMessage_105 = 105,
			SuccessMessage_106 = 106,

			StatusMessage_301 = 301,
			StatusMessage_302 = 302,
			StatusMessage_303 = 303,
			StatusMessage_304 = 304,
			StatusMessage_305 = 305,
			StatusMessage_306 = 306,


			ErrorMessage_500 = 500,
			ErrorMessage_501 = 501,
			ErrorMessage_502 = 502,
			ErrorMessage_503 = 503,
			ErrorMessage_504 = 504,
			ErrorMessage_505 = 505,
			ErrorMessage_506 = 506,
			ErrorMessage_507 = 507,
			ErrorMessage_508 = 508,
			ErrorMessage_509 = 509,
			ErrorMessage_510 = 510,
			ErrorMessage_511 = 511,
			ErrorMessage_512 = 512,
			ErrorMessage_513 = 513,
			ErrorMessage_514 = 514,
			ErrorMessage_515 = 515,
			ErrorMessage_516 = 516,
			ErrorMessage_517 = 517,
			ErrorMessage_518 = 518,
			ErrorMessage_519 = 519,
			ErrorMessage_520 = 520,
			ErrorMessage_521 = 521,
		}

		/// <summary>
		/// Each action name sets one enable flag on a fresh device context before calling Register
		/// or Unregister, so a single call handles either the unified client or the authentication
		/// application. A name outside the four cases leaves result null.
		/// </summary>
		public IDeviceActionResult PerformAction(IDeviceAction actionId, IDevice device, IApplicationProfile applicationProfile, Action<int, string> progressUpdateCallback)
		{
			Logger.LogVerbose(string.Format("Action:{0} for device:{1} is in.",actionId.Name,device.Address));
			var appContext = new KonicaApplicationContext(applicationProfile);


			// appContext and deviceContext are rebuilt from the passed profile and device on each
			// call, so nothing carries over between actions except the two timeout fields.
			Logger.LogVerbose(string.Format("AS:{0} port:{1}, OM:{2} service uri:{3}, useSsl:{4}, appOpenApiPort:{5}", appContext.ASServerAddress, appContext.ASPort, appContext.DbmServerAddress, appContext.DbmServiceUri, appContext.ServerUseSsl, appContext.ServerOpenApiPort, appContext.AuthorityOpenApiPort));
			var deviceContext = new KonicaDeviceContext(device);
			Logger.LogVerbose(string.Format("Application Name: {0} Landing Page: {1}", deviceContext.ApplicationName, deviceContext.DeviceLandingPage));
			IDeviceActionResult result = null;
			
			switch (actionId.Name)
			{
				case "RegisterUnifiedClient":
					deviceContext.EnableUnifiedClient = true;
					result = Register(device, appContext, deviceContext);
					break;
				case "UnregisterUnifiedClient":
					deviceContext.EnableUnifiedClient = true;
					result = Unregister(device, appContext, deviceContext);
					break;
				case "RegisterAuthentication":
					deviceContext.EnableOmAuthority = true;
					result = Register(device, appContext, deviceContext);
					break;
				case "UnregisterAuthentication":
					deviceContext.EnableOmAuthority = true;
					result = Unregister(device, appContext, deviceContext);
					break;
			}
			return result;
		}

		/// <summary>
		/// Runs the synchronous PerformAction on a task-factory task with a null progress callback
		/// and awaits its result.
		/// </summary>
		public async Task<IDeviceActionResult> PerformActionAsync(IDeviceAction actionId, IDevice device, IApplicationProfile applicationProfile)
		{
			return await Task<IDeviceActionResult>.Factory.StartNew(() => PerformAction(actionId, device, applicationProfile, null));
		}

		/// <summary>
		/// A missing configuration section is logged here rather than rethrown, so the plugin keeps
		/// working with the default 120 and 300 second timeouts.
		/// </summary>
		public void Initialization()
		{
			try
			{
				PopulateFromConfiguration();


				Logger.LogInformation("Konica Minolta iOption device plugin has initialized successfully.");
			}
			catch (Exception ex)
			{
				Logger.LogError("Konica Minolta Initialization Failed ", ex);
			}
		}

		public void Dispose()
		{
			// No Action Necessary Here
		}

		#region private Methods

		/// <summary>
		/// Starts from a successful result and lets DoAuthorityRegistration and
		/// DoApplicationRegistration overwrite it. Only an OpenAPI login failure while building the
		/// profile returns early, with code 521.
		/// </summary>
		private IDeviceActionResult Register(IDevice device, KonicaApplicationContext appContext, KonicaDeviceContext deviceContext)
		{
			IDeviceActionResult result = new DeviceActionResult
			{
				Success = true, DeviceId = device.Id
			};

			// The application type chosen here is passed to the profile constructor before any
			// other field is set.
			var appType = deviceContext.EnableOmAuthority ? ApplicationType.MFPApplicationTypeAuthority : ApplicationType.MFPApplicationTypeScanBrowser;
			KonicaMinoltaConfigurationProfile configurationProfile;
			try
			{
				// The profile constructor receives the OpenAPI credentials, and a failed OpenAPI
				// login surfaces here as KmOpenAPILoginException.
				configurationProfile = new KonicaMinoltaConfigurationProfile(device.Password, device.Address, deviceContext.OpenApiPassword,deviceContext.OpenApiUser, appType, Logger);
				Logger.LogVerbose("Configuration profile retrieved - ApplicationXML: {0}", configurationProfile.ApplicationXML);
			}
			catch (KmOpenAPILoginException ex)
			{
				Logger.LogError(ex.Message);
				result.Success = false;
				result.Code = (int)StatusType.ErrorMessage_521;
				return result;
			}

			configurationProfile.DbmServerIpAddress = appContext.DbmServerAddress;
			configurationProfile.AsServerIpAddress = appContext.ASServerAddress;
			configurationProfile.AsServerWebPort = appContext.ASPort;
			configurationProfile.ServerUseSsl = appContext.ServerUseSsl;
			configurationProfile.ServerOpenApiPort = appContext.ServerOpenApiPort;
			configurationProfile.WebServerIpaddress = (string.IsNullOrEmpty(configurationProfile.AsServerIpAddress)) ? configurationProfile.DbmServerIpAddress : configurationProfile.AsServerIpAddress;
			configurationProfile.DeviceAdminPassword = device.Password;
			configurationProfile.DeviceIPAddress = device.Address;
			configurationProfile.ClientApplicationNo = deviceContext.ApplicationNo;
			configurationProfile.EnableApplicationTrace = appContext.EnableTrace;
			configurationProfile.ClientApplicationName = deviceContext.ApplicationName;
			configurationProfile.EnableAutoStore = deviceContext.EnableAutoStore;
			configurationProfile.EnablePrintRelease = deviceContext.EnablePrintRelease;
			configurationProfile.BrowserTimeout = appContext.ApplicationTimeout;
			// Timeouts come from the instance fields, so they reflect configuration only if
			// Initialization has run.
			configurationProfile.JobNotifyServerTimeout = _jobNotifyServerTimeout;
			configurationProfile.ServerApplicationTimeout = _serverTimeout;
			configurationProfile.OpenAPIUserName = deviceContext.OpenApiUser;
			configurationProfile.OpenAPIPassword = deviceContext.OpenApiPassword;
			// Authority-only settings are copied just before the authority step, which reads them
			// from the same profile.
			if (deviceContext.EnableOmAuthority)
			{
				configurationProfile.ServerAuthOpenApiPort = appContext.AuthorityOpenApiPort;
				configurationProfile.AuthorityApplicationNo = deviceContext.AuthorityNo;
				configurationProfile.PrintManager = appContext.PrintManager;
				configurationProfile.UseFunctionLimit = deviceContext.UseFunctionLimit;
				configurationProfile.DisplayBalance = deviceContext.DisplayBalance;
				configurationProfile.AllowUsbDevice = deviceContext.AllowUsbDevice;
				configurationProfile.DeviceLandingPage = deviceContext.DeviceLandingPage;
				// Both steps write Success, Code and UpdatedProperties on the same result, so when
				// both flags are set the application step runs second and its outcome replaces
				// Success and Code.
				DoAuthorityRegistration(device, configurationProfile, result);
			}
			if (deviceContext.EnableUnifiedClient)
			{
				DoApplicationRegistration(device, configurationProfile, result);
			}
			return result;
		}

		/// <summary>
		/// Sets Success to false up front, so every early validation return and every caught
		/// exception reports failure. Only a positive application number from the SDK turns it back
		/// to true, with code 101.
		/// </summary>
		private bool DoApplicationRegistration(IDevice device, KonicaMinoltaConfigurationProfile configurationProfile, IDeviceActionResult result)
		{

			int applicationNumber = 0;
			result.Success = false;
			Logger.LogVerbose(string.Format("Register device:{0} for server:{1} with entry point:{2}.",device.Address,configurationProfile.AsServerIpAddress,configurationProfile.BrowserUrl));

			// The AutoStore checks apply only when EnableAutoStore is set: an empty AutoStore
			// address gives 518 and a zero or negative web port gives 519.
			if (configurationProfile.EnableAutoStore)
			{
				// Validate Advanced Servers
				if (string.IsNullOrEmpty(configurationProfile.AsServerIpAddress))
				{
					Logger.LogError("Invalid AutoStore server address");
					result.Code = (int)StatusType.ErrorMessage_518;
					return false;
				}

				if (configurationProfile.AsServerWebPort <= 0)
				{
					Logger.LogError("Invalid Web Application port number");
					result.Code = (int)StatusType.ErrorMessage_519;
					return false;
				}
			}

			// With print release enabled, an empty Output Manager address stops registration with
			// 509 before the device is contacted.
			if (configurationProfile.EnablePrintRelease)
			{
				if (string.IsNullOrEmpty(configurationProfile.DbmServerIpAddress))
				{
					Logger.LogError("Invalid Output Manager server address");
					result.Code = (int)StatusType.ErrorMessage_509;
					return false;
				}
			}

			var konicaConfig = new KonicaMinoltaBrowserConfiguration(Logger);
			try
			{
				// Each SDK exception type maps to its own code. Both
				// KmScanBrowserFunctionVerionTooLowException and KmNoEnoughMemoryException map to
				// 511, and anything unlisted falls to 520. applicationNumber stays 0 in every
				// catch.
				applicationNumber = konicaConfig.Register(configurationProfile);
			}
			catch (KmPartialRegistrationException ex)
			{
				Logger.LogWarning(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_510;
			}
			catch (KmInvalidProfileException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_500;
			}
			catch (KmLogoIconFileNotFoundException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_507;
			}
			catch (KmSolutionKeyNotFoundException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_508;
			}
			catch (KmDeviceCannotBeReachedException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_504;
			}
			catch (KmScanBrowserFunctionVerionTooLowException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_511;
			}
			catch (KmDeviceLockException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_506;
			}
			catch (KmFailLoginException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_503;
			}
			catch (KmRegistrationLimitOverException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_505;
			}
			catch (KmCannotGetSetupManageException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_512;
			}
			catch (KmNoEnoughMemoryException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_511;
			}
			catch (KmOpenAPILoginException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_521;
			}
			catch (Exception ex)
			{
				var message = string.Format(Strings.ErrRegistrationFailed, Name, device.Address);
				Logger.LogError(message);
				Logger.LogError(ex);
				result.Code = (int)StatusType.ErrorMessage_520;
			}

			// Validate and Report Results
			if (applicationNumber > 0)
			{
				result.Success = true;
				result.Code = (int) StatusType.SuccessMessage_101;
                // Reuses an existing List<Property> on the result so values added by an earlier
                // step are kept; any other collection type is replaced by a new list.
                var newProperties = result.UpdatedProperties as List<Property> ?? new List<Property>();
                var appNumber = new Property {Name = "ApplicationNo", Value = applicationNumber.ToString()};
			    newProperties.Add(appNumber);
                // ApplicationXml and SerialNumber are written back only when non-empty, so an
                // existing stored value is not blanked by an empty SDK reading.
                if (!string.IsNullOrEmpty(configurationProfile.ApplicationXML))
                {
                    var applicationXml = new Property { Name = "ApplicationXml", Value = configurationProfile.ApplicationXML };
                    newProperties.Add(applicationXml);
                }
                var serialNumber = configurationProfile.DeviceSerialNumber;
                if (!String.IsNullOrEmpty(serialNumber))
                {
                    var sn = new Property { Name = "SerialNumber", Value = serialNumber };
                    newProperties.Add(sn);
                }
                result.UpdatedProperties = newProperties;
				Logger.LogInformation(string.Format("Registered device:{0} at app no:{1} with xml:{2}, serialNumber:{3}.", device.Address,applicationNumber, configurationProfile.ApplicationXML,configurationProfile.DeviceSerialNumber));
				return true;
			}

			// Code is still 0 only when the SDK returned a non-positive number without throwing;
			// that case is reported as 520.
			if (result.Code == 0)
			{
				Logger.LogVerbose(device.Address,
				"Verify this address");
				result.Code = (int) StatusType.ErrorMessage_520;
			}
			return false;
		}

		/// <summary>
		/// Unlike the application step, the Output Manager address is required here regardless of
		/// any enable flag, and the web port must be positive. Success is preset to false and
		/// becomes true, with code 102, only on a positive authority number.
		/// </summary>
		private bool DoAuthorityRegistration(IDevice device, KonicaMinoltaConfigurationProfile authorityProfile, IDeviceActionResult result)
		{

			var applicationNumber = 0;
			result.Success = false;
			Logger.LogVerbose(string.Format("Authority register device:{0} for server:{1} with entry point:{2}", device.Address, authorityProfile.AsServerIpAddress, authorityProfile.AuthorityUrl));
			// The configuration object is created before validation because the
			// partial-registration handler below also uses it to call ClearDevice.
			var konicaConfig = new KonicaMinoltaAuthorityConfiguration(Logger);

			if (string.IsNullOrEmpty(authorityProfile.DbmServerIpAddress))
			{
				Logger.LogError("Invalid Output Manager server address");
				result.Code = (int)StatusType.ErrorMessage_509;
				return false;
			}

			if (authorityProfile.AsServerWebPort <= 0)
			{
				Logger.LogError("Invalid Web Application port number");
				result.Code = (int)StatusType.ErrorMessage_519;
				return false;
			}

			try
			{
				// Exception mapping mirrors DoApplicationRegistration and adds
				// KmSslNotEnabledException and KmRegistrationRelayException, which both give 515.
				applicationNumber = konicaConfig.Register(authorityProfile);
			}
			catch (KmPartialRegistrationException ex)
			{
				Logger.LogWarning(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_510;

				//Clear if a partial registration
				if (!konicaConfig.ClearDevice(authorityProfile))
				{
					Logger.LogWarning("We were unable to clear the partial registration");
				}
			}
			catch (KmInvalidProfileException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_500;
			}
			catch (KmLogoIconFileNotFoundException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_507;
			}
			catch (KmSolutionKeyNotFoundException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_508;
			}
			catch (KmDeviceCannotBeReachedException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_504;
			}
			catch (KmScanBrowserFunctionVerionTooLowException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_511;
			}
			catch (KmDeviceLockException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_506;
			}
			catch (KmFailLoginException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_503;
			}
			catch (KmRegistrationLimitOverException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_505;
			}
			catch (KmSslNotEnabledException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_515;
			}
			catch (KmCannotGetSetupManageException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_512;
			}
			catch (KmRegistrationRelayException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_515;
			}
			catch (KmOpenAPILoginException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_521;
			}
			catch (Exception ex)
			{
				var message = string.Format(Strings.ErrRegistrationFailed, Name, device.Address);
				Logger.LogError(message);
				Logger.LogError(ex);
				result.Code = (int) StatusType.ErrorMessage_520;
			}

			// Without a positive number the method returns false with whatever code a catch set.
			// If Register returned a non-positive number without throwing, Code remains as it was
			// on entry.
			if (applicationNumber > 0)
			{
				result.Code = (int) StatusType.SuccessMessage_102;
				result.Success = true;

                // AuthorityXml and AuthorityDeviceXml are written even when empty, while
                // SerialNumber is written only when non-empty.
                var newProperties = result.UpdatedProperties as List<Property> ?? new List<Property>();
                var appNumber = new Property { Name = "AuthorityNo", Value = applicationNumber.ToString() };
			    newProperties.Add(appNumber);
                var authorityXml = new Property { Name = "AuthorityXml", Value = authorityProfile.AuthorityXML };
                newProperties.Add(authorityXml);
                var deviceXml = new Property { Name = "AuthorityDeviceXml", Value = authorityProfile.DeviceXML };
                newProperties.Add(deviceXml);
                var serialNumber = authorityProfile.DeviceSerialNumber;
                if (!String.IsNullOrEmpty(serialNumber))
                {
                    var sn = new Property { Name = "SerialNumber", Value = serialNumber };
                    newProperties.Add(sn);
                }

                result.UpdatedProperties = newProperties;
				Logger.LogInformation(string.Format("Authority register device:{0} at app no:{1} with xml:{2}, device xml.", device.Address,applicationNumber, authorityProfile.AuthorityXML, authorityProfile.DeviceXML));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Unlike Register, the profile is built without a login guard, so a
		/// KmOpenAPILoginException from the constructor propagates to the caller of PerformAction.
		/// </summary>
		private IDeviceActionResult Unregister(IDevice device, KonicaApplicationContext appContext, KonicaDeviceContext deviceContext)
		{
			IDeviceActionResult result = new DeviceActionResult {Success = true, DeviceId = device.Id};

			var appType = deviceContext.EnableOmAuthority ? ApplicationType.MFPApplicationTypeAuthority : ApplicationType.MFPApplicationTypeScanBrowser;
			var configurationProfile = new KonicaMinoltaConfigurationProfile(device.Password, device.Address, deviceContext.OpenApiPassword,deviceContext.OpenApiUser,appType, Logger)
				{
					DeviceAdminPassword = device.Password,
					DeviceIPAddress = device.Address,
					ClientApplicationNo = deviceContext.ApplicationNo,
					EnableApplicationTrace = appContext.EnableTrace,
					OpenAPIUserName = deviceContext.OpenApiUser,
					OpenAPIPassword = deviceContext.OpenApiPassword,
					AsServerIpAddress = appContext.ASServerAddress,
					AsServerWebPort = appContext.ASPort,
					ServerUseSsl = appContext.ServerUseSsl,
					ServerOpenApiPort = appContext.ServerOpenApiPort
				};
			// DbmServerIpAddress is not assigned in this method, so when the AutoStore address is
			// empty the fallback copies the profile's own DbmServerIpAddress value.
			configurationProfile.WebServerIpaddress = (string.IsNullOrEmpty(configurationProfile.AsServerIpAddress)) ? configurationProfile.DbmServerIpAddress : configurationProfile.AsServerIpAddress;
			if (deviceContext.EnableOmAuthority)
			{
				configurationProfile.AuthorityApplicationNo = deviceContext.AuthorityNo;
				// The authority step runs before the application step, and both share the result,
				// as in Register.
				DoAuthorityUnregistration(device, configurationProfile, result);
			}
			if (deviceContext.EnableUnifiedClient)
			{
				DoApplicationUnregistration(device, configurationProfile, result);
			}

			return result;
		}

		/// <summary>
		/// Success is preset to false and set to true with code 104 only when UnRegister returns
		/// true. A false return without an exception leaves Code untouched.
		/// </summary>
		private bool DoApplicationUnregistration(IDevice device, KonicaMinoltaConfigurationProfile configurationProfile, IDeviceActionResult result)
		{
			var unregistered = false;
			result.Success = false;
			Logger.LogVerbose(string.Format("unregister device:{0} at app no:{1}.", device.Address, configurationProfile.ClientApplicationNo));



		    var konicaConfig = new KonicaMinoltaBrowserConfiguration(Logger);
			try
			{
				// Adds a distinct 513 for a missing application number, and reports an invalid
				// profile as 501 rather than the 500 used during registration.
				unregistered = konicaConfig.UnRegister(configurationProfile);
			}
			catch (KmNoApplicationNumberException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_513;
			}
			catch (KmInvalidProfileException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int) StatusType.ErrorMessage_501;
			}
			catch (KmDeviceCannotBeReachedException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int) StatusType.ErrorMessage_504;
			}
			catch (KmDeviceLockException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int) StatusType.ErrorMessage_506;
			}
			catch (KmFailLoginException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int) StatusType.ErrorMessage_503;
			}
			catch (KmCannotGetSetupManageException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int) StatusType.ErrorMessage_512;
			}
			catch (KmOpenAPILoginException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_521;
			}
			catch (Exception ex)
			{
				Logger.LogError(ex);
				result.Code = (int) StatusType.ErrorMessage_520;
			}

			if (unregistered)
			{
				result.Code = (int) StatusType.SuccessMessage_104;
				result.Success = true;

                // Blanks ApplicationNo and ApplicationXml by writing empty strings, so the stored
                // values are cleared; SerialNumber is left as stored.
                var newProperties = result.UpdatedProperties as List<Property> ?? new List<Property>();
                var appNumber = new Property { Name = "ApplicationNo", Value = string.Empty };
			    newProperties.Add(appNumber);
                var appXml = new Property { Name = "ApplicationXml", Value = string.Empty };
			    newProperties.Add(appXml);

                result.UpdatedProperties = newProperties;
                Logger.LogInformation(string.Format("Unregistered device:{0} at app no:{1} successfull.", device.Address, configurationProfile.ClientApplicationNo));
			}
			return unregistered;
		}

		/// <summary>
		/// Follows the same pattern as DoApplicationUnregistration, with code 105 on success and
		/// fewer mapped exception types; anything unlisted gives 520.
		/// </summary>
		private bool DoAuthorityUnregistration(IDevice device, KonicaMinoltaConfigurationProfile authorityProfile, IDeviceActionResult result)
		{
			var unregistered = false;
			result.Success = false;
			Logger.LogVerbose(string.Format("unregister authority device:{0} at app no:{1}.", device.Address, authorityProfile.AuthorityApplicationNo));

			var konicaConfig = new KonicaMinoltaAuthorityConfiguration(Logger);
			try
			{
				unregistered = konicaConfig.Unregister(authorityProfile);
			}
			catch (KmInvalidProfileException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int) StatusType.ErrorMessage_501;
			}
			catch (KmDeviceCannotBeReachedException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int) StatusType.ErrorMessage_504;
			}
			catch (KmDeviceLockException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int) StatusType.ErrorMessage_506;
			}
			catch (KmFailLoginException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int) StatusType.ErrorMessage_503;
			}
			catch (KmOpenAPILoginException ex)
			{
				Logger.LogError(ex.Message);
				result.Code = (int)StatusType.ErrorMessage_521;
			}
			catch (Exception ex)
			{
				Logger.LogError(ex);
				result.Code = (int) StatusType.ErrorMessage_520;
			}

			if (unregistered)
			{
				result.Code = (int) StatusType.SuccessMessage_105;
				result.Success = true;

                // Empty strings for AuthorityNo, AuthorityXml and AuthorityDeviceXml clear the
                // values saved by DoAuthorityRegistration.
                var newProperties = result.UpdatedProperties as List<Property> ?? new List<Property>();
                var appNumber = new Property { Name = "AuthorityNo", Value = string.Empty };
			    newProperties.Add(appNumber);
                var appXml = new Property { Name = "AuthorityXml", Value = string.Empty };
                newProperties.Add(appXml);
                var devXml = new Property { Name = "AuthorityDeviceXml", Value = string.Empty };
                newProperties.Add(devXml);

                result.UpdatedProperties = newProperties;
                Logger.LogInformation(string.Format("Unregistered authority device:{0} at app no:{1} successfull.", device.Address, authorityProfile.AuthorityApplicationNo));
			}
			return unregistered;
		}

		/// <summary>
		/// Always queries as the scan-browser application type and gets both registration flags
		/// back from the SDK through ref parameters. The out strings are all reset after the try,
		/// so the caller sees empty insertions unless result is 0.
		/// </summary>
		private int GetStatus(IDevice device, KonicaDeviceContext deviceContext,out string message, out string ver, out string parm1, out string parm2, out string parm3)
		{
			KonicaMinoltaConfigurationProfile configurationProfile = null;
			// 301 is the fallback: it is returned when the device cannot be reached, the profile
			// is invalid, or the SDK returns anything other than 0.
			var status = StatusType.StatusMessage_301;
			ver = string.Empty;
			var regUnified = false;
			var regAuthentication = false;
			int result = -1;
			try
			{
				var config = new KonicaMinoltaBrowserConfiguration(Logger);
				configurationProfile = new KonicaMinoltaConfigurationProfile(device.Password, device.Address, deviceContext.OpenApiPassword, deviceContext.OpenApiUser,
					ApplicationType.MFPApplicationTypeScanBrowser, Logger)
				{
					ClientApplicationName = deviceContext.ApplicationName
				};
				Logger.LogVerbose(string.Format("GetStatus for device:{0}, openapi:{1}.", configurationProfile.DeviceIPAddress, configurationProfile.OpenAPIUserName));

				result = config.GetStatus(configurationProfile, ref regUnified, ref regAuthentication);
			}
			catch (KmDeviceCannotBeReachedException ex)
			{
				Logger.LogError(ex.Message);
			}
			catch (KmInvalidProfileException ex)
			{
				Logger.LogError(ex.Message);
			}
			catch (KmOpenAPILoginException kex)
			{
				// A login failure sets 302, the same code as "nothing registered", so the public
				// overload treats it as a successful status read.
				Logger.LogError(kex);
				status = StatusType.StatusMessage_302;
			}
			catch (Exception ex)
			{
				Logger.LogError(ex);
				// Any other exception sets 305. result stays -1, so the decoding block below is
				// skipped and 305 is returned.
				status = StatusType.StatusMessage_305;
			}
			message = string.Empty;
			parm1 = string.Empty;
			parm2 = string.Empty;
			parm3 = string.Empty;
			// Only an SDK result of 0 is decoded. For example, regUnified false with
			// regAuthentication true gives 303 with parm1 "[AuthenticationRegistered]", and both
			// flags true give 304.
			if (result == 0)
			{
				if (!regUnified && !regAuthentication)
				{
					status = StatusType.StatusMessage_302;
				}
				else if (regUnified)
				{
					parm1 = string.Format("[{0}]", "UnifiedClientRegistered");
					if (regAuthentication)
					{
						parm2 = string.Format("[{0}]", "AuthenticationRegistered");
						status = StatusType.StatusMessage_304;
					}
					else
					{
						status = StatusType.StatusMessage_303;
					}
				}
				else if (regAuthentication)
				{
					parm1 = string.Format("[{0}]", "AuthenticationRegistered");
					status = StatusType.StatusMessage_303;
				}
				else
				{
					status = StatusType.StatusMessage_302;
				}
				Logger.LogInformation(string.Format("GetStatus device:{0} successfull with status message:{1}.", device.Address, message));
			}
			else
			{
				Logger.LogError(string.Format("GetStatus device:{0} failed.", device.Address));
			}
			return (int) status;
		}

		/// <summary>
		/// Resolves this host's name through DNS and returns the first IPv4 address as text. An
		/// empty address list or any lookup exception yields an empty string.
		/// </summary>
		private static string GetLocalIpAddress()
		{
			var result = String.Empty;
			try
			{
				result = Dns.GetHostEntry(Dns.GetHostName()).AddressList
					.Where(ip => ip.AddressFamily == AddressFamily.InterNetwork)
					.Select(ip => ip.ToString())
					.FirstOrDefault() ?? "";
            } catch (Exception)
			{
			}
			return result;
		}

		/// <summary>
		/// Loads the plugin's configuration file for this type and requires a
		/// "KonicaPluginConfiguration" section of the expected type. Otherwise it logs and throws
		/// PluginException, which Initialization catches.
		/// </summary>
		private void PopulateFromConfiguration()
		{
			var config = ConfigurationHelper.GetPluginConfiguration(typeof(KonicaIOptionDevice));
			_configSection = config.GetSection(@"KonicaPluginConfiguration") as KonicaIOptionPluginConfiguration;
			if (_configSection == null)
			{
				Logger.LogError("Konica Minolta Configuration for plugin was not loaded.");
				throw new PluginException("Konica Minolta Configuration for plugin was not loaded.");
			}
			Logger.LogInformation("Konica Minolta iOption device plugin has been initialized");
			// Only the two timeouts are taken from configuration; they feed every later Register
			// call.
			_serverTimeout = _configSection.ServerTimeout;
			_jobNotifyServerTimeout = _configSection.JobNotifyServerTimeout;
		}


		#endregion

		#region Event Handlers

		/// <summary>
		/// Every device and device-group handler recomputes visibility from the complete property
		/// sets through ProcessDeviceProperties. The changed property name does not affect the
		/// result.
		/// </summary>
		public List<IProperty> OnDevicePropertyChange(IDevice device, IApplicationProfile appProfile, string changedProperty)
		{
			return ProcessDeviceProperties(device.Properties, appProfile.Properties);
		}

		public List<IProperty> OnDeviceGroupPropertyChange(IDeviceGroup deviceGroup, IApplicationProfile appProfile, string changedProperty)
		{
			return ProcessDeviceProperties(deviceGroup.Properties, appProfile.Properties);
		}

		/// <summary>
		/// Application-profile changes go through ProcessAppProperties, so switching
		/// ActivePrintManager immediately hides the service URI for the other print manager.
		/// </summary>
		public List<IProperty> OnApplicationProfilePropertyChange(IApplicationProfile appProfile, string changedProperty)
		{
            return ProcessAppProperties(appProfile.Properties);
		}


		public List<IProperty> OnBeforeValidateDeviceProperties(IDevice device, IApplicationProfile appProfile)
	{
		    return ProcessDeviceProperties(device.Properties, appProfile.Properties);
	}

		public List<IProperty> OnBeforeValidateDeviceGroupProperties(IDeviceGroup deviceGroup, IApplicationProfile appProfile)
		{
            return ProcessDeviceProperties(deviceGroup.Properties, appProfile.Properties);
        }

		/// <summary>
		/// Pre-validation of the application profile returns an unmodified copy, so no URI is
		/// hidden at this point.
		/// </summary>
		public List<IProperty> OnBeforeValidateApplicationProfileProperties(IApplicationProfile appProfile)
		{
			return appProfile.Properties.ToList();
		}


		public List<IProperty> OnEditDevice(IDevice device, IApplicationProfile appProfile)
		{
		    return ProcessDeviceProperties(device.Properties, appProfile.Properties);
		}

		public List<IProperty> OnEditDeviceGroup(IDeviceGroup deviceGroup, IApplicationProfile appProfile)
		{
            return ProcessDeviceProperties(deviceGroup.Properties, appProfile.Properties);
        }

		public List<IProperty> OnEditApplicationProfile(IApplicationProfile appProfile)
		{
			return ProcessAppProperties(appProfile.Properties);
		}

		/// <summary>
		/// Copies the properties, then looks up ActivePrintManager by property name. If its value
		/// equals Strings.OutputManager, EQServiceURI is hidden; any other value, such as
		/// Strings.Equitrac, hides DBMServiceURI. Without the property the copy is returned
		/// unchanged. Helper.HideAll selects targets by definition name.
		/// </summary>
		private static List<IProperty> ProcessAppProperties(IEnumerable<IProperty> properties)
		{
			var newProperties = properties.ToList();
			var printManager = properties.FirstOrDefault(p => p.Name.Equals("ActivePrintManager"));
			if (printManager != null)
			{
				if (printManager.Value.Equals(Strings.OutputManager))
				{
				    Helper.HideAll(newProperties, p => p.Definition.Name.Equals("EQServiceURI"));
				}
				else
				{
					Helper.HideAll(newProperties, p => p.Definition.Name.Equals("DBMServiceURI"));
				}
			}
			return newProperties;
		}

		/// <summary>
		/// Manages the OmDestinationSpecific property  
		/// </summary>
		/// <param name="properties">The device properties</param>
		/// <param name="appProperties">The application properties used to check which print management application is selected.</param>
		/// <returns></returns>
		private static List<IProperty> ProcessDeviceProperties(IEnumerable<IProperty> properties, IEnumerable<IProperty> appProperties)
		{
			// The visibility decision reads the application profile's properties, but the hiding
			// is applied only to the copied device or group list, so the profile itself is not
			// changed.
			var newProperties = properties.ToList();
			var printManager = appProperties.FirstOrDefault(p => p.Name.Equals("ActivePrintManager"));
			// If a print manager other than Output Manager is selected then hide OmDestinationSpecific
			if (printManager != null && !printManager.Value.Equals(Strings.OutputManager))
			{
				Helper.HideAll(newProperties, p => p.Definition.Name.Equals("OmDestinationSpecific"));
			}
			return newProperties;
		}
		#endregion
	}

}
