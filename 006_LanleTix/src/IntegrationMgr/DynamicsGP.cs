/*
 * Handles GPVersion integrations. Each version maps to a folder name and to a subkey under the
 * Windows uninstall registry key. Installation is detected by reading that subkey's
 * InstallLocation value through the base class's 64/32-bit lookup, and a setup executable is
 * provided at a fixed relative path.
 */
using System;
using Microsoft.Win32;

namespace LanleTix.IntegrationMgr
{
    public class DynamicsGP : BaseIntegration
    {
        public DynamicsGP(GPVersion eIntegration)
            : base(LanleTix.IntegrationMgr.Integration.GP, eIntegration) { }

        #region Protected Methods
        protected override String GetSingleAssemblyLocation()
        {
            String sRet = String.Empty;

            // Versions not listed here leave the folder name empty.
            switch((GPVersion)IntegrationVersion)
            {
                case GPVersion.GP2013:
                    sRet = String.Format("Dynamics GP {0}", "2013");
                    break;
                case GPVersion.GP2015:
                    sRet = String.Format("Dynamics GP {0}", "2015");
                    break;
                case GPVersion.GP2016:
                    sRet = String.Format("Dynamics GP {0}", "2016");
                    break;
                case GPVersion.GP2018:
                    sRet = String.Format("Dynamics GP {0}", "2018");
                    break;
                case GPVersion.GP2019:
                    sRet = String.Format("Dynamics GP {0}", "2019");
                    break;
            }
            return sRet;
        }
        #endregion
        #region Abstract Members
        public override bool HasSetupExe { get { return true; } }
        public override String GetSetupExeDownloadLocation()
        {
            // Relative path joined with the platform directory separator; it is not rooted.
            return System.IO.Path.Combine("Dynamics", "setup.exe");
        }

        protected override Object GetRegistryValue()
        {
            Object oRetValue = null;
            String sRegistryKey = String.Empty;
            
            // Selects the uninstall subkey name for the configured version; an unlisted version
            // leaves it empty.
            switch ((GPVersion)IntegrationVersion)
            {
                case GPVersion.GP2013:
                    sRegistryKey = "{BC310C51-B72D-4C57-AE9E-A582A0903CF2}";
                    break;
                case GPVersion.GP2015:
                    sRegistryKey = "{CF6D9CA6-A969-4809-92AF-49B96C4FB838}";
                    break;
                case GPVersion.GP2016:
                    sRegistryKey = "{682F4215-E552-461B-8966-63AEE7F10B05}";
                    break;
                case GPVersion.GP2018:
                    sRegistryKey = "{0CE7DF8C-A2FE-474B-BEBB-FC7EF4DECB41}";
                    break;
                case GPVersion.GP2019:
                    sRegistryKey = "{}";
                    break;
            }
            // Searches the 64-bit uninstall view first, then the 32-bit one.
            RegistryKey regUninstall = GetSoftwareUninstallKey(sRegistryKey);
            if (regUninstall != null)
            {
                // If the key exists but has no InstallLocation value, this stays null and
                // IsInstalled reports not installed.
                oRetValue = regUninstall.GetValue("InstallLocation");
            }
            return oRetValue;
        }
        #endregion
    }
}
