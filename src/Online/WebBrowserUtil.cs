/*
 * Finds the installed Internet Explorer major version from the registry and writes a browser
 * emulation value for this process under the current user, so the WebBrowser control hosted in it
 * uses the matching engine mode.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace Fennovan.JalsaVel.Online
{
	public static class WebBrowserUtil
	{
		public static int GetInstalledIEVersion()
		{
			try
			{
				//   recommended @ http://MSDN.Microsoft.com/en-us/library/ee330730.aspx#browser_emulation
				var ieVersion = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Internet Explorer", "svcVersion", "") as string;

                // Registry.GetValue returns the default "" when the value is absent and null when
                // the key is absent; both lead to the fallback read.
                if (string.IsNullOrEmpty(ieVersion))
                {
                    //  svcVersion key not found, try the other
                    ieVersion = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Internet Explorer", "Version", "") as string;
                }

				if (string.IsNullOrEmpty(ieVersion))
					return -1;

				var version = new Version(ieVersion);
				return version.Major; // 11.0.17133.0
			}
			catch
			{
				return -1; //  should never get here
			}
		}

		public static bool SetLatestIEVersionForWebBrowserControl()
		{
			try
			{
				int ieMajorVersion = GetInstalledIEVersion();
				int regValue;

				// A result of -1 (not found or unparsable) falls through to the last branch.
				if (ieMajorVersion >= 11)
				{
					regValue = 11001;
				}
				else if (ieMajorVersion == 10)
				{
					regValue = 10001;
				}
				else if (ieMajorVersion == 9)
				{
					regValue = 9999;
				}
				else if (ieMajorVersion == 8)
				{
					regValue = 8888;
				}
				else //  IE7 
				{
					regValue = 7000;
				}

				// CreateSubKey opens the key for writing, and creates it when it does not exist yet.
				RegistryKey regKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION");

				// The value is named after this process's executable, for example "app.exe".
				regKey.SetValue(Process.GetCurrentProcess().ProcessName + ".exe", regValue, RegistryValueKind.DWord);
				regKey.Close();
				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
