/*
 * Builds application-wide settings from a profile's named properties: the constructor assigns
 * fixed defaults, then each property whose name matches a known key overwrites its setting. A
 * profile that omits a key keeps the default. A null profile yields defaults only. Values are read
 * once at construction and cannot be changed afterwards.
 */
using QuaveVio.DeviceManagement.Contracts;
using QuaveVio.DeviceManagement.KonicaMinoltaBaseLibrary;
using System;

namespace QuaveVio.DeviceManagement.Plugins.Konica
{
  internal class KonicaApplicationContext
  {
    internal string DbmServerAddress
    {
      get;
      private set;
    }

    internal string DbmServiceUri
    {
      get;
      private set;
    }

    internal string ASServerAddress
    {
      get;
      private set;
    }

    internal int ASPort
    {
      get;
      private set;
    }

    internal int ServerOpenApiPort
    {
      get;
      private set;
    }

    internal bool ServerUseSsl
    {
      get;
      private set;
    }

    internal int AuthorityOpenApiPort
    {
      get;
      private set;
    }

    internal bool EnableTrace
    {
      get;
      private set;
    }

    internal int ApplicationTimeout
    {
      get;
      private set;
    }

    internal PrintManager PrintManager
    {
      get;
      private set;
    }

    /// <summary>
    /// Defaults must be assigned before parsing so that parsed values overwrite them. The addresses
    /// and URI have no default and stay null, ASPort stays 0, and PrintManager keeps its enum
    /// default until a matching key appears.
    /// </summary>
    internal KonicaApplicationContext(IApplicationProfile applicationProfile)
    {
      ServerOpenApiPort = 13351;
      ServerUseSsl = false;
      AuthorityOpenApiPort = 13353;
      EnableTrace = false;
      ApplicationTimeout = 60;
      ParseApplicationProperties(applicationProfile);
    }

    private void ParseApplicationProperties(IApplicationProfile applicationProfile)
    {
      // Keys are matched case-sensitively and unknown names are ignored; if a key repeats, the
      // last occurrence wins.
      if (applicationProfile != null)
      {
        foreach (var property in applicationProfile.Properties)
        {
          switch (property.Name)
          {
            case "DBMServerAddress":
              DbmServerAddress = property.Value;
              break;
            case "DBMServiceURI":
              DbmServiceUri = property.Value;
              break;
            case "AutoStoreServerAddress":
              ASServerAddress = property.Value;
              break;
            // A key that is present but not a number resets the port rather than keeping it, e.g.
            // "abc" gives 0.
            case "WebApplicatonPort":
              ASPort = 0;
              if (int.TryParse(property.Value, out var result))
              {
                ASPort = result;
              }
              break;
            case "ApplicationOpenApiPort":
              // An unparsable value gives 0, not the default 13351.
              ServerOpenApiPort = 0;
              if (int.TryParse(property.Value, out result))
              {
                ServerOpenApiPort = result;
              }
              break;
            case "AuthorityOpenApiPort":
              // An unparsable value gives -1, not the default 13353.
              AuthorityOpenApiPort = -1;
              if (int.TryParse(property.Value, out result))
              {
                AuthorityOpenApiPort = result;
              }
              break;
            case "WebApplicationUseSSL":
              // Any value containing "true" in any case counts as on, e.g. "True" or "isTrue";
              // null, empty or other text gives false.
              ServerUseSsl = !string.IsNullOrEmpty(property.Value) && property.Value.ToLower().Contains("true");
              break;
            case "EnableTrace":
              EnableTrace = !string.IsNullOrEmpty(property.Value) && property.Value.ToLower().Contains("true");
              break;
            case "ApplicationTimeout":
              // Unlike the ports, an unparsable timeout keeps the previous value, so "abc" leaves
              // 60.
              if (int.TryParse(property.Value, out result))
              {
                ApplicationTimeout = result;
              }
              break;
            case "ActivePrintManager":
              // Only a case-insensitive match of the literal selects the alternative manager;
              // empty or any other text selects the first value assigned here.
              PrintManager = PrintManager.Fuji;
              if (!string.IsNullOrEmpty(property.Value) && property.Value.Equals("equitrac", StringComparison.CurrentCultureIgnoreCase))
              {
                PrintManager = PrintManager.Equitrac;
              }
              break;
          }
        }
      }
    }
  }
}
