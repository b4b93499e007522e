/*
 * Handles the integration whose version enum is Dynamics365Version. It has no setup executable. It
 * detects installation by scanning uninstall subkey names, first in the 64-bit and then in the
 * 32-bit registry view, for marker substrings, and the configured version decides which
 * combination of markers counts. Each version maps to its own backup and assembly folder name.
 */
using System;
using System.Linq;

using Microsoft.Win32;
namespace LanleTix.IntegrationMgr
{
    public class Dynamics365BC : BaseIntegration
    {
        public Dynamics365BC(Dynamics365Version eEverestVersion) : 
            base(LanleTix.IntegrationMgr.Integration.D365BC, eEverestVersion) { }
        public override bool HasSetupExe { get { return false; } }
        public override string GetSetupExeDownloadLocation()
        {
            // Always throws, so callers must check HasSetupExe before asking for the download
            // location.
            throw new System.Exception(string.Format("The {0} integration does not have a setup.exe", Integration));
        }

        protected override Object GetRegistryValue()
        {
            object value = null;
            RegistryKey regUninstall = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                                                  .OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall", false);
            if (HasD365Key(regUninstall))
            {
                // The placeholder object only signals non-null to IsInstalled; no registry value
                // is actually read.
                value = new Object();
            }
            // The 32-bit view is checked only when the 64-bit view produced no match.
            if (value == null)
            {
                RegistryKey regUninstall32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                                                      .OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall", false);
                if (HasD365Key(regUninstall32))
                {
                    value = new Object();
                }
            }
            return value;

        }
        private bool HasD365Key(RegistryKey key)
        {
            bool hasKey = false;
            string[] subkeys = key.GetSubKeyNames();
            bool hasNA = false;
            bool hasDK = false;
            foreach (string subKey in subkeys)
            {
                // Two substrings set the DK marker and a third sets the NA marker; substring
                // matching means any subkey name containing them counts.
                if (subKey.Contains("3B00-A061E8331929") || subKey.Contains("5A00-A061E8331929"))
                {
                    hasDK = true;
                }
                if (subKey.Contains("0000-0100F5DFFF46"))
                {
                    hasNA = true;
                }
            }

            // NA requires the NA marker without the DK marker, and DKUS requires both. For
            // example, with only the NA marker present, NA is installed but DKUS is not; any other
            // version returns false.
            switch ((Dynamics365Version)IntegrationVersion)
            {
                case Dynamics365Version.NA:
                    if (hasNA && !hasDK) hasKey = true;
                    break;
                case Dynamics365Version.DKUS:
                    if (hasNA && hasDK) hasKey = true;
                    break;

            }
            return hasKey;
        }

        protected override string GetSingleAssemblyLocation()
        {
            String sRet = String.Empty;

            // An unlisted version returns an empty folder name, which Path.Combine in CreateBackup
            // resolves to the startup directory itself.
            switch ((Dynamics365Version)IntegrationVersion)
            {
                case Dynamics365Version.NA:
                    sRet = String.Format("Dynamics365BC {0}", "NA");
                    break;
                case Dynamics365Version.DKUS:
                    sRet = String.Format("Dynamics365BC {0}", "DK and US");
                    break;

            }
            return sRet;
        }
    }
}
