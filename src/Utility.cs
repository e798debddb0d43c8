using System;
using Microsoft.Win32;

namespace VelbeVio
{
  class Utility
  {
    /// <summary>
    /// Returns the DisplayVersion of the first Uninstall entry whose DisplayName equals sService
    /// exactly. Returns null if nothing matches or the match has no version.
    /// </summary>
    public static string GetServiceInstallerVersion(string sService)
    {
      string sReturnVer = null;
      string s;

      RegistryKey localKey = Registry.LocalMachine;
      RegistryKey subkey = localKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
      string[] subkeyNames = subkey.GetSubKeyNames();
      RegistryKey childSubkey;

      foreach (string subkeyName in subkeyNames)
      {
        childSubkey = subkey.OpenSubKey(subkeyName);
        //Every setup has a display name, but not necessarily a DisplayVersion so its possible to get null here
        try
        {
          // A missing DisplayName makes GetValue return null and ToString throw. The catch then
          // treats that entry as unnamed.
          s = childSubkey.GetValue("DisplayName").ToString();
        }
        catch
        {
          s = "";
        }
        if (!String.IsNullOrEmpty(s) && s == sService)
        {
          //This key contains the product matching the desired setup
          sReturnVer = childSubkey.GetValue("DisplayVersion")?.ToString();
          childSubkey.Close();
          break;
        }
        childSubkey.Close();
      }
      subkey.Close();
      return sReturnVer;
    }
  }
}
