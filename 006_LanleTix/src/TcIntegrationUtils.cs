/*
 * Reads the hosted service URL from the app.config of another executable, given that executable's
 * path. The flag picks the key. Without it, HostedUrl is required. With it, HostedUrlUS is
 * required and is replaced by HostedUrlEMEA when Foundry_Env equals EMEA in any letter case.
 */
using System;
using System.Configuration;

namespace LanleTix
{
    public static class TcIntegrationUtils
    {
        public static string GetDorveRixServicesHostedURL(string sDranonoIntSvcsExePath, Boolean bV2IntegrationService = false)
        {
            System.Configuration.Configuration DranonoIntSvcConfig =
            System.Configuration.ConfigurationManager.OpenExeConfiguration(sDranonoIntSvcsExePath);

            string hostedUrl = null;

            // A missing required key throws an exception that names the key, instead of returning
            // a null URL.
            if (bV2IntegrationService == false)
            {
                if (DranonoIntSvcConfig.AppSettings.Settings["HostedUrl"] == null)
                {
                    throw new Exception("HostedURL app config entry is missing!");
                }
                else
                {
                    hostedUrl = DranonoIntSvcConfig.AppSettings.Settings["HostedUrl"].Value;
                }

            }
            else
            {
                if (DranonoIntSvcConfig.AppSettings.Settings["HostedUrlUS"] == null)
                {
                    throw new Exception("HostedUrlUS app config entry is missing!");
                }
                else
                {
                    hostedUrl = DranonoIntSvcConfig.AppSettings.Settings["HostedUrlUS"].Value;
                    if (DranonoIntSvcConfig.AppSettings.Settings["Foundry_Env"] != null)
                    {
                        // Both sides are upper-cased, so for example emea or Emea selects the EMEA
                        // URL. Any other value, or no Foundry_Env key at all, keeps the US URL.
                        if (DranonoIntSvcConfig.AppSettings.Settings["Foundry_Env"].Value.ToUpper() == "EMEA".ToUpper())
                        {
                            hostedUrl = DranonoIntSvcConfig.AppSettings.Settings["HostedUrlEMEA"].Value;
                        }
                    }                        
                }
            }

            return hostedUrl;
        }
    }
}
