/*
 * Abstract base for per-integration handlers. Each subclass supplies a registry probe, an assembly
 * folder name and setup-exe details, and this base builds shared behaviour on top of them.
 * IsInstalled treats any non-null registry value as installed. CreateBackup zips each assembly
 * folder into a timestamped archive under a Backups folder beside the executing assembly, then
 * deletes some large folders. Further helpers copy files into that same directory and build or
 * look up assemblyBinding redirect elements for an application config file. The constructor sets
 * Integration and IntegrationVersion, and subclasses cast IntegrationVersion back to their own
 * version enum.
 */
using System;
using System.Reflection;
using Microsoft.Win32;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.IO.Compression;
namespace LanleTix.IntegrationMgr
{
    public abstract class BaseIntegration
    {
        #region Member Variables
        #region Constants
        /// <summary>
        /// Config file names are resolved against the AppDomain base directory by
        /// GetFullConfigFileName.
        /// </summary>
        private const string DRANONO_INT_SVCS_CONFIG_FILE = "tmointsvcs.exe.config";
        private const string DRANONO_INT_SVCS_X64_CONFIG_FILE = "tmointsvcs-x64.exe.config";
        /// <summary>
        /// The first placeholder is the per-folder backup directory and the second is the
        /// timestamp, which produces the archive path.
        /// </summary>
        protected const string BACKUP_ZIP = "{0}\\{1}.zip";
        /// <summary>
        /// Month, day, year, then hours, minutes, seconds and hundredths with no colons, so the
        /// result can be used as a file name and backups taken within the same second still get
        /// distinct names.
        /// </summary>
        protected const string DATE_TIME_FORMAT = "MM-dd-yyyy HHmmssff";
        private const string ASSEMBLY_BINDING_XMLNS = "urn:schemas-microsoft-com:asm.v1";
        private const string ASSEMBLY_BINDING_NODE = "assemblyBinding";
        private const string DEPENDANT_ASSEMBLY_NODE = "dependentAssembly";
        private const string ASSEMBLY_IDENTITY_NODE = "assemblyIdentity";
        private const string NAME_ATTR = "name";
        private const string PUBLIC_KEY_TOKEN_ATTR = "publicKeyToken";
        private const string CULTURE_ATTR = "culture";
        private const string BINDING_REDIRECT_NODE = "bindingRedirect";
        private const string OLD_VERSION_NODE = "oldVersion";
        private const string NEW_VERSION_NODE = "newVersion";
        private const string NEUTRAL_CULTURE_ATTR_VAL = "neutral";
        /// <summary>
        /// Formats one byte as two lowercase hex digits, so an 8-byte public key token becomes 16
        /// characters.
        /// </summary>
        private const string HEX_TO_STR_FORMAT = "{0:x2}";
        #endregion
        #endregion
        #region Properties
        public Integration Integration { get; set; }
        /// <summary>
        /// Typed as Enum so each subclass can store its own version enum here; subclasses cast it
        /// back, and that cast fails if the wrong enum type was passed in.
        /// </summary>
        public Enum IntegrationVersion { get; set; }
        public abstract bool HasSetupExe { get ;}

        #endregion
        #region Abstract Methods
        #region Protected
        /// <summary>
        /// Returns a folder name relative to the executing assembly's directory; the default
        /// GetMultipleAssemblyLocations wraps this single value.
        /// </summary>
        protected abstract string GetSingleAssemblyLocation();
        #endregion
        #region Public
        public abstract string GetSetupExeDownloadLocation();
        #endregion
        #endregion
        #region Constructors
        protected BaseIntegration(Integration eIntegration, Enum eIntegrationVersion)
        {
            Integration = eIntegration;
            IntegrationVersion = eIntegrationVersion;
        }
        #endregion
        #region Abstract Methods
        /// <summary>
        /// A null return means not installed, because IsInstalled only checks for null.
        /// </summary>
        protected abstract object GetRegistryValue();
        /// <summary>
        /// Does nothing by default; subclasses override it to add redirects.
        /// </summary>
        public virtual void AddAssemblyRedirections(Boolean PreferX64) { }
        #endregion
        #region Public Methods
        public virtual bool IsInstalled()
        {
            return GetRegistryValue() != null;
        }
        public virtual void CreateBackup()
        {
            // Both the source folders and the Backups folder are resolved relative to the
            // directory holding the executing assembly.
            String startupPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            foreach(String folder in GetMultipleAssemblyLocations())
            {
                String path = Path.Combine(startupPath, folder);
                String backupPath = Path.Combine(startupPath, string.Format("Backups\\{0}", folder));
                // Folders that do not exist are skipped without being backed up.
                if(Directory.Exists(path))
                {
                    if(!Directory.Exists(backupPath))
                    {
                        Directory.CreateDirectory(backupPath);
                    }
                    // ZipFile.CreateFromDirectory throws if the archive already exists, so the
                    // hundredths-of-a-second timestamp keeps repeated backups from colliding.
                    ZipFile.CreateFromDirectory(path, String.Format(BACKUP_ZIP, backupPath, DateTime.Now.ToString(DATE_TIME_FORMAT)));
                    //delete the SAP and dynamics because of the amount of files that take a long time to copy
                    if (!String.IsNullOrEmpty(path))
                    {
                        // The deletion happens only after the zip has been written, so the
                        // folder's contents are preserved in the archive first.
                        if (path.Contains("Dynamics365BC") || path.Contains("SAPBusinessOne"))
                        {
                            Directory.Delete(path, true);
                        }
                    }
                }
            }

            //delete the SAP and dynamics because of the amount of files that take a long time to copy
            if (Directory.Exists(Path.Combine(startupPath, "SAPBusinessOne\\SAP10.0\\Addon")))
            {
                // These two subfolders are removed whether or not the loop above backed them up.
                Directory.Delete(Path.Combine(startupPath, "SAPBusinessOne\\SAP10.0\\Addon"), true);
            }

            if (Directory.Exists(Path.Combine(startupPath, "SAPBusinessOne\\SAP SL\\")))
            {
                Directory.Delete(Path.Combine(startupPath, "SAPBusinessOne\\SAP SL\\"), true);
            }
        }
        /// <summary>
        /// Public wrapper that exposes the protected, overridable folder list.
        /// </summary>
        public List<String> GetServerAssemblyLocations()
        {
            return GetMultipleAssemblyLocations();
        }
        #endregion
        #region Protected Methods
        protected RegistryKey GetSoftwareUninstallKey(String sRegistryKey)
        {
            // Looks in the 64-bit registry view first and falls back to the 32-bit view; returns
            // null when neither contains the subkey, and otherwise returns an open key to the
            // caller.
            RegistryKey uninstallKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                                                  .OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall")
                                                  .OpenSubKey(sRegistryKey);
            if (uninstallKey == null)
            {
                uninstallKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                                          .OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall")
                                          .OpenSubKey(sRegistryKey);
            }

            return uninstallKey;
        }
        protected virtual List<String> GetMultipleAssemblyLocations()
        {
            // Default case for integrations with a single folder: a one-element list.
            return new List<string>() { GetSingleAssemblyLocation() };
        }
        public virtual void CopyToWorkingDir(String sFileName)
        {
            // The target is the same file name, placed in the executing assembly's directory.
            String sNewFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                              Path.GetFileName(sFileName));
            IntegrationManager.ServiceLog.WriteEntry(String.Format("Source File: {0} Working Dir File: {1}", sFileName, sNewFileName));
            // Skips the copy when source and target are the same path (compared
            // case-insensitively), because copying a file onto itself would fail; otherwise any
            // existing file is overwritten.
            if (!sFileName.Equals(sNewFileName, StringComparison.OrdinalIgnoreCase))
            {
                File.Copy(sFileName, sNewFileName, true);
            }
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Copies the files in array order; an exception on one file stops the remaining copies.
        /// </summary>
        public void CopyToWorkingDir(String[] fileNames)
        {
            foreach (String sFileName in fileNames)
            {
                CopyToWorkingDir(sFileName);
            }
        }
        protected XElement GetAssemblyRedirectNode(AssemblyName oAssemblyName, String sOldVersion)
        {
            byte[] bPkToken = oAssemblyName.GetPublicKeyToken();
            String sPublicKey = String.Empty;

            // An empty token yields an empty publicKeyToken attribute.
            for (int i = 0; i < bPkToken.Length; i++)
            {
                sPublicKey += String.Format(HEX_TO_STR_FORMAT, bPkToken[i]);
            }
            XNamespace xNamespace = ASSEMBLY_BINDING_XMLNS;
            // Builds assemblyBinding > dependentAssembly containing assemblyIdentity (name, token,
            // neutral culture) and bindingRedirect mapping sOldVersion to the assembly's own
            // version; only the elements carry the namespace, and the attributes stay unqualified.
            return new XElement(xNamespace + ASSEMBLY_BINDING_NODE,
                                new XElement(xNamespace + DEPENDANT_ASSEMBLY_NODE,
                                            new XElement(xNamespace + ASSEMBLY_IDENTITY_NODE,
                                                            new XAttribute(NAME_ATTR, oAssemblyName.Name),
                                                            new XAttribute(PUBLIC_KEY_TOKEN_ATTR, sPublicKey),
                                                            new XAttribute(CULTURE_ATTR, NEUTRAL_CULTURE_ATTR_VAL)),
                                            new XElement(xNamespace + BINDING_REDIRECT_NODE,
                                                            new XAttribute(OLD_VERSION_NODE, sOldVersion),
                                                            new XAttribute(NEW_VERSION_NODE, oAssemblyName.Version))));
        }
        protected Boolean RedirectExists(XElement runtimeElement, AssemblyName oAssemblyName, out XElement existingElement)
        {
            XNamespace xmlns = ASSEMBLY_BINDING_XMLNS;
            existingElement = null;

            try
            {
                // A match needs both the same assembly name and the same newVersion, so a redirect
                // for that assembly to a different version does not count. Any assemblyBinding
                // without the nested elements or attributes throws, which lands in the catch.
                existingElement = runtimeElement.Elements(xmlns + ASSEMBLY_BINDING_NODE).Where(bindingNode => bindingNode.Element(xmlns + DEPENDANT_ASSEMBLY_NODE)
                                                                                                                         .Element(xmlns + ASSEMBLY_IDENTITY_NODE)
                                                                                                                         .Attribute(NAME_ATTR)
                                                                                                                         .Value == oAssemblyName.Name
                                                                                                                         && bindingNode.Element(xmlns + DEPENDANT_ASSEMBLY_NODE)
                                                                                                                                       .Element(xmlns + BINDING_REDIRECT_NODE)
                                                                                                                                       .Attribute(NEW_VERSION_NODE)
                                                                                                                                       .Value == oAssemblyName.Version.ToString()).FirstOrDefault();
            }
            catch (Exception ex)
            {
                IntegrationManager.ServiceLog.WriteError(String.Format("Given runtime element was not parsable. Runtime Element XML: {0} Stack Trace: {1}.", runtimeElement, ex));
            }

            // A parse failure leaves existingElement null, so this returns false and the error is
            // logged.
            return existingElement != null;
        }
        protected String GetFullConfigFileName(Boolean PreferX64)
        {
            String sConfigPath;
            // Picks the x64 or the standard config file name; both are resolved in the AppDomain
            // base directory.
            if (PreferX64)
                sConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DRANONO_INT_SVCS_X64_CONFIG_FILE);
            else
                sConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DRANONO_INT_SVCS_CONFIG_FILE);
            return sConfigPath;
        }
        #endregion
    }
}
