/*
 * Manages the certificates that the service's HTTPS endpoint depends on. RemoveCertificate deletes
 * store entries whose subject and issuer match the given common names.
 * InstallDranonoIntSvcsCertificates loads a password-protected PFX from the application folder
 * into a LocalMachine store and returns it. SetChromeClientCertificate looks for a
 * client-authentication certificate in the current user's store and builds an auto-select filter
 * string for it. UserPortFileManager first removes the server and CA certificates by these names,
 * then installs the PFX and binds the returned certificate.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using LanleTix;

namespace LanleTix
{
    /// <summary>
    ///  Static utility class containing functions to install/remove client host and server
    ///  certificates used by LanleTix.
    /// </summary>
    public static class CertUtils
    {
        #region Public Constants
        /// <summary>
        /// Common name of the issuing CA. It serves as the issuer in both removals and as the
        /// subject when the CA certificate itself is removed.
        /// </summary>
        public const string CA_ALLADEX = "AllaDex CA";
        /// <summary>
        /// Common name of the server certificate that gets bound to each user's HTTPS port.
        /// </summary>
        public const string CERT_DRANONO_INT_SVCS = "tmointsvcs.alladex.com";
        #endregion
        #region Public Functions
        /// <summary>
        /// Perform a standard cert removal based on the distinguished Name of the cert with "CN=" in front of it
        /// and the certificate issuer's distinguished name of the cert with "CN=" in front of it
        /// </summary>
        /// <param name="sCertificateName">Name of the cert to be removed</param>
        /// <param name="sIssuerName">Name of the cert used to sign the certificate to be removed</param>
        public static void RemoveCertificate(string sCertificateName, string sIssuerName, StoreLocation certStore)
        {
            X509Store store = null;
            // A blank name or issuer makes the call a no-op, so nothing is removed and no message
            // is shown.
            if (String.IsNullOrWhiteSpace(sCertificateName) || String.IsNullOrWhiteSpace(sIssuerName))
                return;

            try
            {
                // Create store to remove 
                string sCertName = "CN=" + sCertificateName.ToUpper();
                // Matching compares the whole upper-cased Subject and Issuer strings with "CN="
                // plus the name. A certificate whose subject is "CN=X, O=Y" does not match the
                // name "X".
                string sIssName = "CN=" + sIssuerName.ToUpper();
                store = new X509Store(certStore);
                // X509Store(StoreLocation) opens the "My" store, so only personal certificates at
                // that location are searched.
                store.Open(OpenFlags.ReadWrite);

                X509Certificate2Enumerator x5Enum = store.Certificates.GetEnumerator();
                #region find cert(s) to remove
				// Every certificate that matches is removed, so duplicate installs are all cleared
				// in one call.
				while (x5Enum.MoveNext())
				{
					X509Certificate2 certificate = x5Enum.Current;
					if (certificate.Issuer.ToUpper() == sIssName && certificate.Subject.ToUpper() == sCertName)
					{
						store.Remove(certificate);
					}
                }
                #endregion
            }
            catch (System.Exception ex)
            { 
                // Failures are shown to the user and not rethrown, so callers such as
                // ReservePortsAndBindSslCert continue to the install step.
                System.Windows.Forms.MessageBox.Show(
                    String.Format("Failed to remove certificate. Please do so manually. " +
                        "Certificate Name: {0} Issuer Name: {1} Certificate Store: {2} Error Message: [{3}].",
                        sCertificateName, sIssuerName, certStore.ToString(), ex.ToString()));
            }
            finally
            {
                // Close errors are swallowed so they can't mask the result of the removal.
                try { if (store != null) store.Close(); }
                catch (System.Exception) { }
            }
        }

        /// <summary>
        /// This method will find the google chrome client authentication cert that should be installed.
        /// </summary>
        public static void SetChromeClientCertificate()
        {
            #region find certificate
            // The search uses the current user's "My" store. The chosen certificate is one whose
            // enhanced key usage list includes the "Client Authentication" purpose.
            X509Certificate2 clientCert = null;
            X509Store store = new X509Store(StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);

            X509Certificate2Enumerator x5Enum = store.Certificates.GetEnumerator();
            // The outer loop doesn't stop on a match, so a later certificate with that usage
            // replaces an earlier one. Once clientCert is set, each later certificate's extension
            // scan ends after its first EKU extension.
            while (x5Enum.MoveNext())
            {
                X509Certificate2 certificate = x5Enum.Current;
                X509ExtensionEnumerator enumerator = certificate.Extensions.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    X509EnhancedKeyUsageExtension eku = enumerator.Current as X509EnhancedKeyUsageExtension;
                    if (eku != null)
                    {
                        OidEnumerator extensions = eku.EnhancedKeyUsages.GetEnumerator();
                        while (extensions.MoveNext())
                        {
                            if (extensions.Current.FriendlyName == "Client Authentication")
                            {
                                clientCert = certificate;
                                break;
                            }
                        }
                        if (clientCert != null)
                            break;
                    }
                }
            }

            store.Close();
            #region search the store again
            // When nothing matched, the store is reopened and scanned again with the same test.
            if (clientCert == null)
            {
                store.Open(OpenFlags.ReadOnly);

				x5Enum = store.Certificates.GetEnumerator();
				while (x5Enum.MoveNext())
				{
					X509Certificate2 certificate = x5Enum.Current;
					X509ExtensionEnumerator enumerator = certificate.Extensions.GetEnumerator();
					while (enumerator.MoveNext())
					{
						X509EnhancedKeyUsageExtension eku = enumerator.Current as X509EnhancedKeyUsageExtension;
						if (eku != null)
						{
							OidEnumerator extensions = eku.EnhancedKeyUsages.GetEnumerator();
							while (extensions.MoveNext())
							{
								if (extensions.Current.FriendlyName == "Client Authentication")
								{
									clientCert = certificate;
									break;
								}
							}
							if (clientCert != null)
								break;
						}
					}
				}

				store.Close();
			}
			#endregion
			#endregion


			#region read chrome policy
			if (clientCert != null)
            {
                // Builds a JSON filter in the URL auto-select format. Port 29293 is the HTTPS port
                // (N+1) of the first user, who gets 29292. The ISSUER CN is set to the
                // certificate's full Subject string.
                string sCertPath = "{\"pattern\":\"https://tmointsvcs.alladex.com:29293\",\"filter\":{\"ISSUER\":{\"CN\":\"" + clientCert.Subject + "\"}}}";
                Microsoft.Win32.RegistryKey oKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Policies\Google\Chrome\AutoSelectCertificateForUrls");
            }
            #endregion
        }

        /// <summary>
        /// Installs the certificate for use in SSL Transmissions
        /// </summary>
        public static X509Certificate2 InstallDranonoIntSvcsCertificates(StoreName storeName)
        {
            // Decrypt turns the stored value into the clear password. The password is then copied
            // into a SecureString one character at a time for the X509Certificate2 constructor.
            string passWord = "<encrypted-pfx-password>";
            SecureString spassword = new SecureString();
            string clearTxtpassword = EldeNix.Utils.EncryptDecrypt.Decrypt(passWord);
             
            foreach (char c in clearTxtpassword)
            {
                spassword.AppendChar(c);
            }
            X509Certificate2 certificate = null;

            // The store is opened read-write in LocalMachine because the certificate must be
            // reachable by the machine-wide HTTPS binding.
            X509Store storeMy = new X509Store(storeName, StoreLocation.LocalMachine);
            storeMy.Open(OpenFlags.ReadWrite);

            // The PFX is read from the application's startup folder. PersistKeySet together with
            // MachineKeySet keeps the private key in the machine key store after this object is
            // gone, which the port binding needs.
            certificate = new X509Certificate2(Application.StartupPath + "\\DranonoIntSvcs.pfx", spassword,
                                                X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.MachineKeySet);
            storeMy.Add(certificate);

            storeMy.Close();
            // The caller uses this certificate's hash to bind it to a port.
            return certificate;

        }
        #endregion
    }
}
