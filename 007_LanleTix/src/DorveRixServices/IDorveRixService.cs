/*
 * Declares the WCF service contract through which callers exchange Request and Response objects
 * with the service. One general operation takes a Request and returns a Response. A group of
 * operations, each keyed by customer profile id, request Guid and sequence number, reads and
 * writes a status, a heartbeat, a Request and Responses for one tracked request. A pair keyed by
 * profile id and an int TempID hands out a Request and takes back a Response along with an
 * environment string, and two more operations look up localized messages. The contract only shapes
 * the messages: the operations share no state here, and the implementing class decides what each
 * one does.
 */
using System;

using System.ServiceModel;
using System.Xml.Serialization;

using BrateVex.Pub.Common;
using BrateVex.Pub.Common.DataObjects;
using BrateVex.Pub.Common.DataObjects.dsoAddressSync;
using BrateVex.Pub.Common.DataObjects.dsoDatabaseAdmin;
using BrateVex.Pub.Common.DataObjects.dsoTransactionList;
using BrateVex.Pub.Common.DataObjects.dsoExportData;
using BrateVex.Pub.Common.DataObjects.dsoImportData;
using BrateVex.Pub.Common.DataObjects.dsoFrameworkItems;
using BrateVex.Pub.Common.DataObjects.dsoFrameworkPartners;
using BrateVex.Pub.Common.DataObjects.dsoFrameworkTransactions;
using BrateVex.Pub.Common.DataObjects.dsoItemSync;
using BrateVex.Pub.Common.DataObjects.dsoLabelData;
using BrateVex.Pub.Common.DataObjects.dsoLabelTemplates;
using BrateVex.Pub.Common.DataObjects.dsoLogout;
using BrateVex.Pub.Common.DataObjects.dsoPartnerCounters;
using BrateVex.Pub.Common.DataObjects.dsoPartnerGLAcct;
using BrateVex.Pub.Common.DataObjects.dsoPlugInList;
using BrateVex.Pub.Common.DataObjects.dsoScheduler;
using BrateVex.Pub.Common.DataObjects.dsoSetupBsp;
using BrateVex.Pub.Common.DataObjects.dsoSetupBspCompany;
using BrateVex.Pub.Common.DataObjects.dsoSetupBspCompanyEdi;
using BrateVex.Pub.Common.DataObjects.dsoSetupEDIPartner;
using BrateVex.Pub.Common.DataObjects.dsoSetupPartner;
using BrateVex.Pub.Common.DataObjects.dsoSetupPartnerAddresses;
using BrateVex.Pub.Common.DataObjects.dsoSetupPartnerLabels;
using BrateVex.Pub.Common.DataObjects.dsoSetupPartnerLookups;
using BrateVex.Pub.Common.DataObjects.dsoSetupPartnerFramework;
using BrateVex.Pub.Common.DataObjects.dsoSetupTxn;
using BrateVex.Pub.Common.DataObjects.dsoSysActIntegrationActivitySearch;
using BrateVex.Pub.Common.DataObjects.dsoSystemActivity;
using BrateVex.Pub.Common.DataObjects.dsoSystemConfiguration;
using BrateVex.Pub.Common.DataObjects.dsoSystemIntActGetDetails;
using BrateVex.Pub.Common.DataObjects.dsoTemplateData;
using BrateVex.Pub.Common.DataObjects.dsoTransactionData;
using BrateVex.Pub.Common.DataObjects.dsoTransactionListToExport;
using BrateVex.Pub.Common.DataObjects.dsoTransactionSearch;
using BrateVex.Pub.Common.DataObjects.dsoTxnArchive;
using BrateVex.Pub.Common.DataObjects.dsoTxnDataCompressed;
using BrateVex.Pub.Common.DataObjects.dsoTxnDataUncompressed;
using BrateVex.Pub.Common.DataObjects.dsoUserMgmt;
using BrateVex.Pub.Common.DataObjects.dsoPlugInData;
using BrateVex.Pub.Common.DataObjects.dsoUcc128Data;
using BrateVex.Pub.Common.DataObjects.dsoFrameworkKeys;
using BrateVex.Pub.Common.DataObjects.dsoFrameworkPlugIns;
using BrateVex.Pub.Common.DataObjects.dsoFrameworkEdiPartners;
using BrateVex.Pub.Common.DataObjects.dsoItemCatalog;
using BrateVex.Pub.Common.DataObjects.dsoReportData;
using BrateVex.Pub.Common.DataObjects.dsoReportingData;
using BrateVex.Pub.Common.DataObjects.dsoReportSearch;
using BrateVex.Pub.Common.DataObjects.dsoAsyncEvents;
using BrateVex.Pub.Common.DataObjects.dsoPackAndShip;
using BrateVex.Pub.Common.DataObjects.dsoTempData;
using BrateVex.Pub.Common.DataObjects.dsoWizardData;
using BrateVex.Pub.Common.DataObjects.dsoWizardAdministration;
using BrateVex.Pub.Common.Wcf;
using BrateVex.Pub.Common.Events;

namespace LanleTix.DorveRixServices
{
    /// <summary>
    /// Endpoint elements in the config file must give this configuration name as their contract
    /// value, not the full CLR name under LanleTix. Renaming it unbinds every
    /// endpoint that refers to it. No Namespace is set, so the contract stays in the default
    /// tempuri.org namespace, which every explicit Action and ReplyAction below repeats. Each
    /// Action is fixed, but the operation name still comes from the method name and the body
    /// elements from the parameter names. Renaming a method or a parameter therefore changes the
    /// wire format for existing callers even though the actions stay the same.
    /// </summary>
    [ServiceContract(ConfigurationName = "DorveRixServices.IDorveRixService")]
    public interface IDorveRixService
    {
        /// <summary>
        /// General entry point: one Request in, one Response out, in a single request-reply
        /// exchange. The data contract serializer only accepts runtime types it has been told
        /// about. Any concrete type that can travel inside a Request or Response in place of its
        /// declared type must therefore appear in this list; an unlisted one makes serialization
        /// fail at run time, not at build time. This operation registers both the event-args set
        /// and the data-object set, while each async and integration operation below registers only
        /// one of them. The MessageParameter names the reply body element response instead of the
        /// default ProcessRequestResult, and callers depend on that name.
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/IDorveRixService/ProcessRequest", ReplyAction = "http://tempuri.org/IDorveRixService/ProcessRequestResponse")]
        [ServiceKnownType(typeof(AddressSyncEventArgs))]
        [ServiceKnownType(typeof(DbAdminEventArgs))]
        [ServiceKnownType(typeof(ItemCatalogEventArgs))]
        [ServiceKnownType(typeof(ItemSyncEventArgs))]
        [ServiceKnownType(typeof(LoginEventArgs))]
        [ServiceKnownType(typeof(PartnerGLAcctEventArgs))]
        [ServiceKnownType(typeof(PartnerSyncEventArgs))]
        [ServiceKnownType(typeof(SchedulerEventArgs))]
        [ServiceKnownType(typeof(SessionEventArgs))]
        [ServiceKnownType(typeof(SetupBspCompanyEdiEventArgs))]
        [ServiceKnownType(typeof(SetupBspCompanyEventArgs))]
        [ServiceKnownType(typeof(SetupBspEventArgs))]
        [ServiceKnownType(typeof(SetupEDIPartnersEventArgs))]
        [ServiceKnownType(typeof(SetupPartnerAddressesEventArgs))]
        [ServiceKnownType(typeof(SetupPartnerEventArgs))]
        [ServiceKnownType(typeof(SetupPartnerFrameworkConfigEventArgs))]
        [ServiceKnownType(typeof(SetupPartnerLabelsEventArgs))]
        [ServiceKnownType(typeof(SetupPartnerLookupsEventArgs))]
        [ServiceKnownType(typeof(SetupTxnEventArgs))]
        [ServiceKnownType(typeof(StatusEventArgs))]
        [ServiceKnownType(typeof(SysActivityEventArgs))]
        [ServiceKnownType(typeof(SystemConfigEventArgs))]
        [ServiceKnownType(typeof(TxnEventArgs))]
        [ServiceKnownType(typeof(TxnFrameworkEventArgs))]
        [ServiceKnownType(typeof(UserMgmtEventArgs))]
        [ServiceKnownType(typeof(ReportEventArgs))]
        [ServiceKnownType(typeof(EmailEventArgs))]
        [ServiceKnownType(typeof(LabelEventArgs))]
        [ServiceKnownType(typeof(SetupWizardEventArgs))]
        [ServiceKnownType(typeof(SetupWizardAdministrationEventArgs))]
        [ServiceKnownType(typeof(SetupPartnerSettingsCopyEventArgs))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSentDranonoTransactions))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoCompressedTxnData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoAddressSync.dsoAddressSync))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoDatabaseAdmin.dsoDatabaseAdmin))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTransactionList.dsoTransactionList))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoExportData.dsoExportData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoImportData.dsoImportData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkItems.dsoFrameworkItems))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkPartners.dsoFrameworkPartners))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkTransactions.dsoFrameworkTransactions))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoItemSync.dsoItemSync))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoLabelData.dsoLabelData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoLabelTemplates.dsoLabelTemplates))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoLogout.dsoLogout))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoPartnerCounters.dsoPartnerCountersData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoPartnerGLAcct.dsoPartnerGLAcct))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoPlugInList.dsoPlugInList))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoScheduler.dsoScheduler))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupBsp.dsoSetupBsp))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupBspCompany.dsoSetupBspCompany))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupBspCompanyEdi.dsoSetupBspCompanyEdi))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupEDIPartner.dsoSetupEDIPartner))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupPartner.dsoSetupPartner))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupPartnerAddresses.dsoSetupPartnerAddresses))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupPartnerLabels.dsoSetupPartnerLabels))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupPartnerLookups.dsoSetupPartnerLookups))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupPartnerFramework.dsoSetupPartnerFramework))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupTxn.dsoSetupTxn))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSysActIntegrationActivitySearch.dsoSysActIntegrationActivitySearch))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSystemActivity.dsoSystemActivity))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSystemConfiguration.dsoSystemConfiguration))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSystemIntActGetDetails.dsoSystemIntActGetDetails))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTemplateData.dsoTemplateData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTransactionData.dsoTransactionData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTransactionListToExport.dsoTransactionListToExport))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTransactionSearch.dsoTransactionSearch))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTxnArchive.dsoTxnArchive))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTxnDataCompressed.dsoTxnDataCompressed))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTxnDataUncompressed.dsoTxnDataUncompressed))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoUserMgmt.dsoUserMgmt))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoPlugInData.dsoPlugInData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoUcc128Data.dsoUcc128Data))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkKeys.dsoFrameworkKeys))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkPlugIns.dsoFrameworkPlugIns))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkEdiPartners.dsoFrameworkEdiPartners))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoItemCatalog.dsoItemCatalog))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoReportData.dsoReportData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoReportingData.dsoReportingData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoReportSearch.dsoReportSearch))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoAsyncEvents.dsoAsyncEvents))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoPackAndShip.dsoPackAndShip))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTempData.dsoTempData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoWizardData.dsoWizardData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoWizardAdministration.dsoWizardAdministration))]
        [return: MessageParameter(Name = "response")]
        Response ProcessRequest(Request request);

        #region Async UDTX

        /// <summary>
        /// The tracked request is addressed by three values taken together: CustProfileId,
        /// RequestID and RequestSequenceID. Every operation in this region takes that same triple.
        /// The reply is an AsyncStatus enum value, which the serializer writes by member name. If a
        /// member is added to the enum on only one side, the peer that lacks it cannot deserialize
        /// that value. No MessageParameter renames the reply, so its element takes the default name
        /// UpdateAsyncHeartbeatResult rather than a short name as in ProcessRequest.
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/IDorveRixService/UpdateAsyncHeartbeat", ReplyAction = "http://tempuri.org/IDorveRixService/UpdateAsyncHeartbeatResponse")]
        EnumPublic.AsyncStatus UpdateAsyncHeartbeat(int CustProfileId, Guid RequestID, int RequestSequenceID, string sLanguageID);
        /// <summary>
        /// Returns the same AsyncStatus type as UpdateAsyncHeartbeat but adds an UpdateHeartbeat
        /// flag, so a single round trip carries both the status read and the caller's choice about
        /// the heartbeat. What the flag actually changes is decided by the implementation, not by
        /// this contract. Parameter names become body element names, so UpdateHeartbeat and the
        /// other parameters must keep their exact spelling and casing for existing callers.
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/IDorveRixService/GetAsyncStatus", ReplyAction = "http://tempuri.org/IDorveRixService/GetAsyncStatusResponse")]
        EnumPublic.AsyncStatus GetAsyncStatus(int CustProfileId, Guid RequestID, int RequestSequenceID, bool UpdateHeartbeat, string sLanguageID);

        /// <summary>
        /// Returns a Request for the triple. Only the event-args types are registered here, not the
        /// data-object types that ProcessRequest also lists. The reply therefore serializes only
        /// when every value inside the Request that stands in for its declared type is one of these
        /// types; any other makes the call fail. A new event-args type has to be added here, to
        /// ProcessRequest and to GetIntegrationRequest, which carry the same list. Unlike
        /// GetAsyncResponse, this call takes sLanguageID.
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/IDorveRixService/GetAsyncRequest", ReplyAction = "http://tempuri.org/IDorveRixService/GetAsyncRequestResponse")]
        [ServiceKnownType(typeof(AddressSyncEventArgs))]
        [ServiceKnownType(typeof(DbAdminEventArgs))]
        [ServiceKnownType(typeof(ItemCatalogEventArgs))]
        [ServiceKnownType(typeof(ItemSyncEventArgs))]
        [ServiceKnownType(typeof(LoginEventArgs))]
        [ServiceKnownType(typeof(PartnerGLAcctEventArgs))]
        [ServiceKnownType(typeof(PartnerSyncEventArgs))]
        [ServiceKnownType(typeof(SchedulerEventArgs))]
        [ServiceKnownType(typeof(SessionEventArgs))]
        [ServiceKnownType(typeof(SetupBspCompanyEdiEventArgs))]
        [ServiceKnownType(typeof(SetupBspCompanyEventArgs))]
        [ServiceKnownType(typeof(SetupBspEventArgs))]
        [ServiceKnownType(typeof(SetupEDIPartnersEventArgs))]
        [ServiceKnownType(typeof(SetupPartnerAddressesEventArgs))]
        [ServiceKnownType(typeof(SetupPartnerEventArgs))]
        [ServiceKnownType(typeof(SetupPartnerFrameworkConfigEventArgs))]
        [ServiceKnownType(typeof(SetupPartnerLabelsEventArgs))]
        [ServiceKnownType(typeof(SetupPartnerLookupsEventArgs))]
        [ServiceKnownType(typeof(SetupTxnEventArgs))]
        [ServiceKnownType(typeof(StatusEventArgs))]
        [ServiceKnownType(typeof(SysActivityEventArgs))]
        [ServiceKnownType(typeof(SystemConfigEventArgs))]
        [ServiceKnownType(typeof(TxnEventArgs))]
        [ServiceKnownType(typeof(TxnFrameworkEventArgs))]
        [ServiceKnownType(typeof(UserMgmtEventArgs))]
        [ServiceKnownType(typeof(ReportEventArgs))]
        [ServiceKnownType(typeof(EmailEventArgs))]
        [ServiceKnownType(typeof(LabelEventArgs))]
        [ServiceKnownType(typeof(SetupWizardEventArgs))]
        [ServiceKnownType(typeof(SetupWizardAdministrationEventArgs))]
        [ServiceKnownType(typeof(SetupPartnerSettingsCopyEventArgs))]
        Request GetAsyncRequest(int CustProfileId, Guid RequestID, int RequestSequenceID, string sLanguageID);

        /// <summary>
        /// Returns a Response for the triple. It is the only read in this region without
        /// sLanguageID, so its callers send just the three key values. It registers the data-object
        /// set and none of the event-args types, the same list as GetAsyncResponsePerMode,
        /// SetAsyncResponse, SetIntegrationResponse and ProcessRequest. A new data-object type must
        /// go into all five lists, or those calls fail when it appears. The partner-counters entry
        /// registers dsoPartnerCountersData rather than a type named after its namespace, so keep
        /// that exact type when editing. The ReplyAction follows the method-name-plus-Response
        /// pattern, which gives GetAsyncResponseResponse, and callers match on that exact string.
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/IDorveRixService/GetAsyncResponse", ReplyAction = "http://tempuri.org/IDorveRixService/GetAsyncResponseResponse")]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSentDranonoTransactions))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoCompressedTxnData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoAddressSync.dsoAddressSync))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoDatabaseAdmin.dsoDatabaseAdmin))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTransactionList.dsoTransactionList))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoExportData.dsoExportData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoImportData.dsoImportData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkItems.dsoFrameworkItems))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkPartners.dsoFrameworkPartners))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkTransactions.dsoFrameworkTransactions))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoItemSync.dsoItemSync))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoLabelData.dsoLabelData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoLabelTemplates.dsoLabelTemplates))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoLogout.dsoLogout))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoPartnerCounters.dsoPartnerCountersData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoPartnerGLAcct.dsoPartnerGLAcct))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoPlugInList.dsoPlugInList))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoScheduler.dsoScheduler))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupBsp.dsoSetupBsp))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupBspCompany.dsoSetupBspCompany))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupBspCompanyEdi.dsoSetupBspCompanyEdi))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupEDIPartner.dsoSetupEDIPartner))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupPartner.dsoSetupPartner))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupPartnerAddresses.dsoSetupPartnerAddresses))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupPartnerLabels.dsoSetupPartnerLabels))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupPartnerLookups.dsoSetupPartnerLookups))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupPartnerFramework.dsoSetupPartnerFramework))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupTxn.dsoSetupTxn))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSysActIntegrationActivitySearch.dsoSysActIntegrationActivitySearch))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSystemActivity.dsoSystemActivity))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSystemConfiguration.dsoSystemConfiguration))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSystemIntActGetDetails.dsoSystemIntActGetDetails))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTemplateData.dsoTemplateData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTransactionData.dsoTransactionData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTransactionListToExport.dsoTransactionListToExport))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTransactionSearch.dsoTransactionSearch))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTxnArchive.dsoTxnArchive))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTxnDataCompressed.dsoTxnDataCompressed))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTxnDataUncompressed.dsoTxnDataUncompressed))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoUserMgmt.dsoUserMgmt))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoPlugInData.dsoPlugInData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoUcc128Data.dsoUcc128Data))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkKeys.dsoFrameworkKeys))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkPlugIns.dsoFrameworkPlugIns))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkEdiPartners.dsoFrameworkEdiPartners))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoItemCatalog.dsoItemCatalog))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoReportData.dsoReportData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoReportingData.dsoReportingData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoReportSearch.dsoReportSearch))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoAsyncEvents.dsoAsyncEvents))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoPackAndShip.dsoPackAndShip))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTempData.dsoTempData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoWizardData.dsoWizardData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoWizardAdministration.dsoWizardAdministration))]
        Response GetAsyncResponse(int CustProfileId, Guid RequestID, int RequestSequenceID);

        /// <summary>
        /// Same reply type and known types as GetAsyncResponse, with two more inputs: an
        /// AsyncEvents_Mode value and sLanguageID. The mode is an enum, so it travels by member
        /// name, and a member known on only one side fails to deserialize on the other.
        /// SetAsyncResponse takes the same enum type. A member added for writers therefore has to
        /// reach the readers of this call as well before it is sent.
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/IDorveRixService/GetAsyncResponsePerMode", ReplyAction = "http://tempuri.org/IDorveRixService/GetAsyncResponsePerModeResponse")]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSentDranonoTransactions))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoCompressedTxnData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoAddressSync.dsoAddressSync))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoDatabaseAdmin.dsoDatabaseAdmin))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTransactionList.dsoTransactionList))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoExportData.dsoExportData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoImportData.dsoImportData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkItems.dsoFrameworkItems))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkPartners.dsoFrameworkPartners))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkTransactions.dsoFrameworkTransactions))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoItemSync.dsoItemSync))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoLabelData.dsoLabelData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoLabelTemplates.dsoLabelTemplates))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoLogout.dsoLogout))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoPartnerCounters.dsoPartnerCountersData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoPartnerGLAcct.dsoPartnerGLAcct))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoPlugInList.dsoPlugInList))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoScheduler.dsoScheduler))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupBsp.dsoSetupBsp))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupBspCompany.dsoSetupBspCompany))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupBspCompanyEdi.dsoSetupBspCompanyEdi))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupEDIPartner.dsoSetupEDIPartner))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupPartner.dsoSetupPartner))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupPartnerAddresses.dsoSetupPartnerAddresses))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupPartnerLabels.dsoSetupPartnerLabels))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupPartnerLookups.dsoSetupPartnerLookups))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupPartnerFramework.dsoSetupPartnerFramework))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupTxn.dsoSetupTxn))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSysActIntegrationActivitySearch.dsoSysActIntegrationActivitySearch))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSystemActivity.dsoSystemActivity))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSystemConfiguration.dsoSystemConfiguration))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSystemIntActGetDetails.dsoSystemIntActGetDetails))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTemplateData.dsoTemplateData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTransactionData.dsoTransactionData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTransactionListToExport.dsoTransactionListToExport))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTransactionSearch.dsoTransactionSearch))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTxnArchive.dsoTxnArchive))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTxnDataCompressed.dsoTxnDataCompressed))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTxnDataUncompressed.dsoTxnDataUncompressed))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoUserMgmt.dsoUserMgmt))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoPlugInData.dsoPlugInData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoUcc128Data.dsoUcc128Data))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkKeys.dsoFrameworkKeys))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkPlugIns.dsoFrameworkPlugIns))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkEdiPartners.dsoFrameworkEdiPartners))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoItemCatalog.dsoItemCatalog))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoReportData.dsoReportData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoReportingData.dsoReportingData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoReportSearch.dsoReportSearch))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoAsyncEvents.dsoAsyncEvents))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoPackAndShip.dsoPackAndShip))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTempData.dsoTempData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoWizardData.dsoWizardData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoWizardAdministration.dsoWizardAdministration))]
        Response GetAsyncResponsePerMode(int CustProfileId, Guid RequestID, int RequestSequenceID, EnumPublic.AsyncEvents_Mode mode, string sLanguageID);

        /// <summary>
        /// Writes an AsyncStatus for the triple and reports the outcome as a bool rather than
        /// through a fault; the contract leaves the meaning of false to the implementation. The
        /// parameter here is Status with a capital S, as in CompleteAsyncEvent, while
        /// SetAsyncResponse spells it status. Parameter names are XML element names and XML is
        /// case-sensitive, so each operation's spelling must be kept exactly.
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/IDorveRixService/SetAsyncStatus", ReplyAction = "http://tempuri.org/IDorveRixService/SetAsyncStatusResponse")]
        bool SetAsyncStatus(int CustProfileId, Guid RequestID, int RequestSequenceID, EnumPublic.AsyncStatus Status, string sLanguageID);

        /// <summary>
        /// Takes a Response for the triple, together with the mode it belongs to and a status, in
        /// one call, and returns a bool. Here the Response travels in the incoming message, so the
        /// data-object known types are needed on the way in; that is why this write carries the
        /// same list as the reads. The parameter named Response shares its type's name, Mode is
        /// capitalized and status is not. Each name is a body element, so this mixed casing is part
        /// of the wire contract.
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/IDorveRixService/SetAsyncResponse", ReplyAction = "http://tempuri.org/IDorveRixService/SetAsyncResponseResponse")]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSentDranonoTransactions))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoCompressedTxnData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoAddressSync.dsoAddressSync))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoDatabaseAdmin.dsoDatabaseAdmin))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTransactionList.dsoTransactionList))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoExportData.dsoExportData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoImportData.dsoImportData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkItems.dsoFrameworkItems))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkPartners.dsoFrameworkPartners))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkTransactions.dsoFrameworkTransactions))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoItemSync.dsoItemSync))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoLabelData.dsoLabelData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoLabelTemplates.dsoLabelTemplates))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoLogout.dsoLogout))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoPartnerCounters.dsoPartnerCountersData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoPartnerGLAcct.dsoPartnerGLAcct))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoPlugInList.dsoPlugInList))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoScheduler.dsoScheduler))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupBsp.dsoSetupBsp))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupBspCompany.dsoSetupBspCompany))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupBspCompanyEdi.dsoSetupBspCompanyEdi))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupEDIPartner.dsoSetupEDIPartner))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupPartner.dsoSetupPartner))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupPartnerAddresses.dsoSetupPartnerAddresses))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupPartnerLabels.dsoSetupPartnerLabels))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupPartnerLookups.dsoSetupPartnerLookups))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupPartnerFramework.dsoSetupPartnerFramework))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupTxn.dsoSetupTxn))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSysActIntegrationActivitySearch.dsoSysActIntegrationActivitySearch))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSystemActivity.dsoSystemActivity))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSystemConfiguration.dsoSystemConfiguration))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSystemIntActGetDetails.dsoSystemIntActGetDetails))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTemplateData.dsoTemplateData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTransactionData.dsoTransactionData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTransactionListToExport.dsoTransactionListToExport))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTransactionSearch.dsoTransactionSearch))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTxnArchive.dsoTxnArchive))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTxnDataCompressed.dsoTxnDataCompressed))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTxnDataUncompressed.dsoTxnDataUncompressed))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoUserMgmt.dsoUserMgmt))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoPlugInData.dsoPlugInData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoUcc128Data.dsoUcc128Data))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkKeys.dsoFrameworkKeys))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkPlugIns.dsoFrameworkPlugIns))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkEdiPartners.dsoFrameworkEdiPartners))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoItemCatalog.dsoItemCatalog))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoReportData.dsoReportData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoReportingData.dsoReportingData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoReportSearch.dsoReportSearch))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoAsyncEvents.dsoAsyncEvents))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoPackAndShip.dsoPackAndShip))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTempData.dsoTempData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoWizardData.dsoWizardData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoWizardAdministration.dsoWizardAdministration))]
        bool SetAsyncResponse(int CustProfileId, Guid RequestID, int RequestSequenceID,
                                                            EnumPublic.AsyncEvents_Mode Mode, Response Response, EnumPublic.AsyncStatus status,
            string sLanguageID);

        /// <summary>
        /// Takes a UserName in addition to the triple and has no sLanguageID, unlike most
        /// operations in this region. It returns a bool and registers no known types, because its
        /// parameters are all string, int or Guid values that the serializer handles without help.
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/IDorveRixService/StartAsyncEvent", ReplyAction = "http://tempuri.org/IDorveRixService/StartAsyncEventResponse")]
        bool StartAsyncEvent(int CustProfileId, string UserName, Guid RequestID, int RequestSequenceID);

        /// <summary>
        /// Takes the same UserName and triple as StartAsyncEvent, plus the AsyncStatus to record.
        /// No SessionMode, IsInitiating or IsTerminating setting appears on this contract. Any
        /// required order between StartAsyncEvent and this call is therefore up to the
        /// implementation, and WCF itself will not reject a complete that arrives without a start.
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/IDorveRixService/CompleteAsyncEvent", ReplyAction = "http://tempuri.org/IDorveRixService/CompleteAsyncEventResponse")]
        bool CompleteAsyncEvent(int CustProfileId, string UserName, Guid RequestID, int RequestSequenceID, EnumPublic.AsyncStatus Status);

        #endregion Async UDTX
        #region Integration UDTX

        /// <summary>
        /// Integration requests are keyed by CustProfileId and an int TempID rather than the Guid
        /// and sequence number used in the async region, and they also take an EnvironmentDetails
        /// string. The reply is a Request with the event-args known types, the same list as
        /// GetAsyncRequest. A Request carrying any other derived type will not serialize on this
        /// operation.
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/IDorveRixService/GetIntegrationRequest", ReplyAction = "http://tempuri.org/IDorveRixService/GetIntegrationRequestResponse")]
        [ServiceKnownType(typeof(AddressSyncEventArgs))]
        [ServiceKnownType(typeof(DbAdminEventArgs))]
        [ServiceKnownType(typeof(ItemCatalogEventArgs))]
        [ServiceKnownType(typeof(ItemSyncEventArgs))]
        [ServiceKnownType(typeof(LoginEventArgs))]
        [ServiceKnownType(typeof(PartnerGLAcctEventArgs))]
        [ServiceKnownType(typeof(PartnerSyncEventArgs))]
        [ServiceKnownType(typeof(SchedulerEventArgs))]
        [ServiceKnownType(typeof(SessionEventArgs))]
        [ServiceKnownType(typeof(SetupBspCompanyEdiEventArgs))]
        [ServiceKnownType(typeof(SetupBspCompanyEventArgs))]
        [ServiceKnownType(typeof(SetupBspEventArgs))]
        [ServiceKnownType(typeof(SetupEDIPartnersEventArgs))]
        [ServiceKnownType(typeof(SetupPartnerAddressesEventArgs))]
        [ServiceKnownType(typeof(SetupPartnerEventArgs))]
        [ServiceKnownType(typeof(SetupPartnerFrameworkConfigEventArgs))]
        [ServiceKnownType(typeof(SetupPartnerLabelsEventArgs))]
        [ServiceKnownType(typeof(SetupPartnerLookupsEventArgs))]
        [ServiceKnownType(typeof(SetupTxnEventArgs))]
        [ServiceKnownType(typeof(StatusEventArgs))]
        [ServiceKnownType(typeof(SysActivityEventArgs))]
        [ServiceKnownType(typeof(SystemConfigEventArgs))]
        [ServiceKnownType(typeof(TxnEventArgs))]
        [ServiceKnownType(typeof(TxnFrameworkEventArgs))]
        [ServiceKnownType(typeof(UserMgmtEventArgs))]
        [ServiceKnownType(typeof(ReportEventArgs))]
        [ServiceKnownType(typeof(EmailEventArgs))]
        [ServiceKnownType(typeof(LabelEventArgs))]
        [ServiceKnownType(typeof(SetupWizardEventArgs))]
        [ServiceKnownType(typeof(SetupWizardAdministrationEventArgs))]
        [ServiceKnownType(typeof(SetupPartnerSettingsCopyEventArgs))]
        Request GetIntegrationRequest(int CustProfileId, int TempID, string EnvironmentDetails, string sLanguageID);

        /// <summary>
        /// Returns void but sets no IsOneWay, so it is still request-reply. The caller waits for
        /// the empty reply named by the ReplyAction and receives any fault the service raises. It
        /// takes the same TempID and EnvironmentDetails as GetIntegrationRequest. It registers the
        /// data-object set, so the incoming Response can carry those types. The parameter is
        /// response in lower case here, while SetAsyncResponse spells it Response, and each
        /// operation's own spelling is what goes on the wire.
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/IDorveRixService/SetIntegrationResponse", ReplyAction = "http://tempuri.org/IDorveRixService/SetIntegrationResponseResponse")]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSentDranonoTransactions))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoCompressedTxnData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoAddressSync.dsoAddressSync))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoDatabaseAdmin.dsoDatabaseAdmin))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTransactionList.dsoTransactionList))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoExportData.dsoExportData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoImportData.dsoImportData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkItems.dsoFrameworkItems))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkPartners.dsoFrameworkPartners))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkTransactions.dsoFrameworkTransactions))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoItemSync.dsoItemSync))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoLabelData.dsoLabelData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoLabelTemplates.dsoLabelTemplates))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoLogout.dsoLogout))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoPartnerCounters.dsoPartnerCountersData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoPartnerGLAcct.dsoPartnerGLAcct))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoPlugInList.dsoPlugInList))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoScheduler.dsoScheduler))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupBsp.dsoSetupBsp))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupBspCompany.dsoSetupBspCompany))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupBspCompanyEdi.dsoSetupBspCompanyEdi))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupEDIPartner.dsoSetupEDIPartner))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupPartner.dsoSetupPartner))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupPartnerAddresses.dsoSetupPartnerAddresses))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupPartnerLabels.dsoSetupPartnerLabels))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupPartnerLookups.dsoSetupPartnerLookups))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupPartnerFramework.dsoSetupPartnerFramework))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSetupTxn.dsoSetupTxn))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSysActIntegrationActivitySearch.dsoSysActIntegrationActivitySearch))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSystemActivity.dsoSystemActivity))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSystemConfiguration.dsoSystemConfiguration))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoSystemIntActGetDetails.dsoSystemIntActGetDetails))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTemplateData.dsoTemplateData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTransactionData.dsoTransactionData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTransactionListToExport.dsoTransactionListToExport))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTransactionSearch.dsoTransactionSearch))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTxnArchive.dsoTxnArchive))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTxnDataCompressed.dsoTxnDataCompressed))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTxnDataUncompressed.dsoTxnDataUncompressed))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoUserMgmt.dsoUserMgmt))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoPlugInData.dsoPlugInData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoUcc128Data.dsoUcc128Data))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkKeys.dsoFrameworkKeys))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkPlugIns.dsoFrameworkPlugIns))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoFrameworkEdiPartners.dsoFrameworkEdiPartners))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoItemCatalog.dsoItemCatalog))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoReportData.dsoReportData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoReportingData.dsoReportingData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoReportSearch.dsoReportSearch))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoAsyncEvents.dsoAsyncEvents))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoPackAndShip.dsoPackAndShip))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoTempData.dsoTempData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoWizardData.dsoWizardData))]
        [ServiceKnownType(typeof(BrateVex.Pub.Common.DataObjects.dsoWizardAdministration.dsoWizardAdministration))]
        void SetIntegrationResponse(int CustProfileId, int TempID, Response response, string EnvironmentDetails, string sLanguageID);
        #endregion Integration UDTX
        #region Localization
        
        /// <summary>
        /// Takes a language id, a group id, a key, a default value, the profile id and two strings
        /// naming the calling method and application, and returns one LocalizeMessageResults. The
        /// profile parameter is spelled iCustProfileID here, not CustProfileId as in the async and
        /// integration operations. Parameter names are body element names, so a caller must use
        /// each operation's own spelling. No known types are listed, so only the declared result
        /// type itself serializes here.
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/IDorveRixService/LocalizeMessageEndpoint", ReplyAction = "http://tempuri.org/IDorveRixService/LocalizeMessageEndpointResponse")]
        LocalizeMessageResults LocalizeMessageEndpoint(string sLanguageID, string sGroupID, string sKey, string sDefaultValue, int iCustProfileID, string sCallingMethod, string sCallingApplication);

        /// <summary>
        /// Batch form: an array of LocalizeMessageParameters in, an array of LocalizeMessageResults
        /// out. The profile id and the caller strings are sent once for the whole batch, and there
        /// is no sLanguageID of its own. The capital P in EndPoint differs from
        /// LocalizeMessageEndpoint. Action strings match on exact case, so a caller that normalizes
        /// the spelling reaches no operation. The contract sets no array size limit, but a large
        /// batch is still bounded by the binding's received-message size quota.
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/IDorveRixService/LocalizeMultipleMessagesEndPoint", ReplyAction = "http://tempuri.org/IDorveRixService/LocalizeMultipleMessagesEndPointResponse")]
        LocalizeMessageResults[] LocalizeMultipleMessagesEndPoint(LocalizeMessageParameters[] parameters, int iCustProfileID, string sCallingMethod, string sCallingApplication);
        
        #endregion Localization
    }
}
