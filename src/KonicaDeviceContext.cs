/*
 * Builds per-device settings from a device's configuration properties: the constructor assigns
 * defaults, then each property whose name matches a known key overwrites its setting. Feature
 * switches default to off except USB access, which defaults to on; numbers and credentials stay
 * unset unless the device supplies them. Every flag key uses the same case-insensitive substring
 * test for "true", and the "EnableScan" key drives EnableAutoStore.
 */
using QuaveVio.DeviceManagement.Contracts;
using QuaveVio.DeviceManagement.KonicaMinoltaBaseLibrary;
using System;

namespace QuaveVio.DeviceManagement.Plugins.Konica
{
  internal class KonicaDeviceContext
  {
    internal int ApplicationNo
    {
      get;
      private set;
    }

    internal int AuthorityNo
    {
      get;
      private set;
    }

    /// <summary>
    /// No device property sets this switch; only the constructor default or a later caller in the
    /// assembly can change it.
    /// </summary>
    internal bool EnableOmAuthority
    {
      get;
      set;
    }

    /// <summary>
    /// No device property sets this switch either; it stays false unless a caller sets it.
    /// </summary>
    internal bool EnableUnifiedClient
    {
      get;
      set;
    }

    internal string ApplicationName
    {
      get;
      private set;
    }

    internal string OpenApiUser
    {
      get;
      private set;
    }

    internal string OpenApiPassword
    {
      get;
      private set;
    }

    internal bool EnableAutoStore
    {
      get;
      set;
    }

    internal bool EnablePrintRelease
    {
      get;
      set;
    }

    internal bool EnableOmDestinationSpecific
    {
      get;
      set;
    }

    internal bool UseFunctionLimit
    {
      get;
      set;
    }

    internal bool DisplayBalance
    {
      get;
      set;
    }

    internal bool AllowUsbDevice
    {
      get;
      set;
    }

    internal string DeviceLandingPage
    {
      get;
      set;
    }

    /// <summary>
    /// Defaults are assigned before parsing so that device properties override them.
    /// UseFunctionLimit and DisplayBalance are not set here and start false, and ApplicationNo and
    /// AuthorityNo start at 0.
    /// </summary>
    internal KonicaDeviceContext(IDevice device)
    {
      ApplicationName = "Normenex";
      EnableOmAuthority = false;
      EnableUnifiedClient = false;
      EnableAutoStore = false;
      EnablePrintRelease = false;
      EnableOmDestinationSpecific = false;
      AllowUsbDevice = true;
      ParseDeviceTypeProperties(device);
    }

    private void ParseDeviceTypeProperties(IDevice device)
    {
      // The device must implement IDeviceConfiguration, or the cast throws InvalidCastException; a
      // null device throws NullReferenceException when Properties is read. Unknown names are
      // ignored, and a repeated key is applied once per occurrence, so the last one wins.
      foreach (var property in ((IDeviceConfiguration)device).Properties)
      {
        switch (property.Name)
        {
          // For example, "12" gives 12, "x" gives -1, and a missing key leaves 0.
          case "ApplicationNo":
            ApplicationNo = -1;
            if (int.TryParse(property.Value, out var result))
            {
              ApplicationNo = result;
            }
            break;
          case "AuthorityNo":
            AuthorityNo = -1;
            if (int.TryParse(property.Value, out result))
            {
              AuthorityNo = result;
            }
            break;
          case "ApplicationName":
            // A present key replaces the default name even when its value is empty or null.
            ApplicationName = property.Value;
            break;
          case "EnablePrintRelease":
            EnablePrintRelease = !string.IsNullOrEmpty(property.Value) && property.Value.ToLower().Contains("true");
            break;
          case "EnableScan":
            EnableAutoStore = !string.IsNullOrEmpty(property.Value) && property.Value.ToLower().Contains("true");
            break;
          case "OpenApiUser":
            OpenApiUser = property.Value;
            break;
          case "OpenApiPassword":
            OpenApiPassword = property.Value;
            break;
          case "OmDestinationSpecific":
            EnableOmDestinationSpecific = !string.IsNullOrEmpty(property.Value) && property.Value.ToLower().Contains("true");
            break;
          case "UseFunctionLimit":
            UseFunctionLimit = !string.IsNullOrEmpty(property.Value) && property.Value.ToLower().Contains("true");
            break;
          case "DisplayBalance":
            DisplayBalance = !string.IsNullOrEmpty(property.Value) && property.Value.ToLower().Contains("true");
            break;
          case "AllowUsbDevice":
            // A present key with empty or non-"true" text turns USB access off. Access stays on
            // only when the key is absent or its value contains "true".
            AllowUsbDevice = !string.IsNullOrEmpty(property.Value) && property.Value.ToLower().Contains("true");
            break;
          case "DeviceLandingPage":
            // Stays null when the device has no such key.
            DeviceLandingPage = property.Value;
            break;
        }
      }
    }
  }
}
