/*
 * Creates the BaseIntegration subclass for a given Integration value. The version is passed as a
 * plain Enum and cast to the concrete class's version enum, so a value of the wrong enum type
 * throws InvalidCastException at that cast. An Integration value without a case throws a general
 * Exception naming it.
 */
using System;

namespace LanleTix.IntegrationMgr
{
    public static class IntegrationFactory
    {
        public static BaseIntegration GetIntegration(Integration eIntegration, Enum eIntegrationVersion)
        {
            BaseIntegration oBaseIntegration;
            switch (eIntegration)
            {
                case Integration.Sage50:
                    // Unboxing the Enum requires the exact enum type, so passing another
                    // integration's version enum fails here rather than inside the subclass.
                    oBaseIntegration = new Sage50((Sage50Version)eIntegrationVersion);
                    break;
                case Integration.Sage100:
                    oBaseIntegration = new Sage100((Sage100Version)eIntegrationVersion);
                    break;
                case Integration.Sage300:
                    oBaseIntegration = new Sage300((Sage300Version)eIntegrationVersion);
                    break;
                case Integration.GP:
                    oBaseIntegration = new DynamicsGP((GPVersion)eIntegrationVersion);
                    break;
                case Integration.SAPB1:
                    oBaseIntegration = new SAPB1((SAPB1Version)eIntegrationVersion);
                    break;
                case Integration.Quickbooks:
                    oBaseIntegration = new Quickbooks((QuickbooksVersion)eIntegrationVersion);
                    break;
                case Integration.Everest:
                    oBaseIntegration = new Everest((EverestVersion)eIntegrationVersion);
                    break;
                case Integration.D365BC:
                    oBaseIntegration = new Dynamics365BC((Dynamics365Version)eIntegrationVersion);
                    break;
                case Integration.SageX3:
                    oBaseIntegration = new SageX3((SageX3Version)eIntegrationVersion);
                    break;
                case Integration.Spire:
                    oBaseIntegration = new Spire((SpireVersion)eIntegrationVersion);
                    break;
                default:
                    // Reached for any Integration value without a case above, so adding an
                    // integration requires a new case here.
                    throw new Exception(String.Format("Integration Factory could not create {0} because it was not found as a valid integration type.", eIntegration));
            }
            return oBaseIntegration;
        }
    }
}
