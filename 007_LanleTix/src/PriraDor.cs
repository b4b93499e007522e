/*
 * Builds a DorveRixServiceClient either from a named endpoint configuration alone or against a
 * given remote address. The public static fields hold settings that any part of the program can
 * read or change.
 */
using System;
using System.ServiceModel;
using LanleTix.DorveRixServices;
using BrateVex.Pub.Common;
using BrateVex.Pub.Common.Wcf;

namespace LanleTix
{
    public static class PriraDor
    {
        public static bool DevEnvironment;
        public static DorveRixServicesProductionEnvironment DorveRixServicesProdEnvironment;
        public static string Icon_HeaderPrefix_AlviNor;


        public const string BASIC_HTTP_BINDING_ITCWCFSERVICE = "BasicHttpBinding_IDorveRixService";

        /// <summary>
        /// A null or empty address uses the endpoint configuration on its own. Otherwise, an
        /// address that starts with "https:" in any case replaces the given configuration name with
        /// the HTTPS binding's name, and the address passed in overrides the configured one.
        /// </summary>
        public static LanleTix.DorveRixServices.DorveRixServiceClient GetDorveRixServiceClientInstance(string RemoteServiceAddress, string sEndpointConfiguration)
        {
            LanleTix.DorveRixServices.DorveRixServiceClient oDorveRixService = null;

            if (string.IsNullOrEmpty(RemoteServiceAddress))
            {
                oDorveRixService = new LanleTix.DorveRixServices.DorveRixServiceClient(sEndpointConfiguration);
            }
            else
            {
                if (RemoteServiceAddress.ToUpper().StartsWith("HTTPS:"))
                {
                    sEndpointConfiguration = "BasicHttpsBinding_IDorveRixService";
                }

                oDorveRixService = new LanleTix.DorveRixServices.DorveRixServiceClient(sEndpointConfiguration, new EndpointAddress(RemoteServiceAddress));
            }
            return oDorveRixService;
        }
    }

}
