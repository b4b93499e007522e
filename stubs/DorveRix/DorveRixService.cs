// Stand-in for the remote DorveRix service: the SOAP side (DorveRixServices.svc, basicHttp), the
// contract IDorveRixService of 007. It hands out the requests queued in it, keeps the responses it
// receives, answers ProcessRequest from the data kept per event in its data folder, and runs the
// async events it is given: the "backend" stores the async response and then pushes PostProcessCommand.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using BrateVex.Pub.Common.Wcf;
using LanleTix.DorveRixServices;
using AsyncStatus = BrateVex.Pub.Common.EnumPublic.AsyncStatus;
using AsyncEvents_Mode = BrateVex.Pub.Common.EnumPublic.AsyncEvents_Mode;

namespace DorveRixStandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple,
        UseSynchronizationContext = false, IncludeExceptionDetailInFaults = true)]
    public class DorveRixService : IDorveRixService
    {
        private readonly Store _store;
        private readonly IntegrationServiceHub _hub;

        /// <summary>Milliseconds from the end of an async event's work to its PostProcessCommand; negative: never sent.</summary>
        public int PostProcessDelay { get; set; }

        public DorveRixService(Store store, IntegrationServiceHub hub)
        {
            _store = store;
            _hub = hub;
            PostProcessDelay = 1000;
        }

        public Request GetIntegrationRequest(int CustProfileId, int TempID, string EnvironmentDetails, string sLanguageID)
        {
            Request request = _store.Take(CustProfileId, TempID);
            _store.Log(string.Format("GetIntegrationRequest {0} {1} {2}", CustProfileId, TempID, request == null ? "none" : request.EventData?.SdkInterface.ToString()));
            if (request != null && request.EventData != null && request.EventData.IsAsyncEvent
                && request.EventData.RequestID.HasValue && request.EventData.RequestSequenceID.HasValue)
            {
                _store.SaveAsyncRequest(request.EventData.RequestID.Value, request.EventData.RequestSequenceID.Value, request);
                _store.AsyncLog(request.EventData.RequestID.Value, request.EventData.RequestSequenceID.Value, "Taken " + CustProfileId + " " + TempID);
            }
            return request;
        }

        public void SetIntegrationResponse(int CustProfileId, int TempID, Response response, string EnvironmentDetails, string sLanguageID)
        {
            _store.Log(string.Format("SetIntegrationResponse {0} {1} {2}", CustProfileId, TempID, response?.WcfStatus));
            _store.SaveResponse(CustProfileId, TempID, response);
        }

        /// <summary>
        /// The Sdk's calls for data: answered from the data kept for the event kind (events/{SdkInterface}.xml),
        /// stamped with the caller's session. An async event's work is taken up by the backend.
        /// </summary>
        public Response ProcessRequest(Request request)
        {
            _store.SaveReceived(request);
            var e = request.EventData;
            string kind = e == null ? "" : e.SdkInterface.ToString();
            Response kept = e == null ? null : _store.EventData(e.SdkInterface);
            Response response = kept ?? new Response
            {
                WcfStatus = WcfStatus.Failure,
                ResponseStatus = { new StatusData { MessageType = BrateVex.Pub.Common.EnumPublic.MessageType.Error, MessageData = "No data is kept for " + kind + " events." } }
            };
            response.SessionData = request.SessionData;
            response.ControlDates = request.ControlDates;
            _store.Log(string.Format("ProcessRequest {0} {1}", kind, response.WcfStatus));

            if (kept != null && e.IsAsyncEvent && e.RequestID.HasValue && e.RequestSequenceID.HasValue)
            {
                RunAsync(request, response);
            }
            return response;
        }

        private void RunAsync(Request request, Response response)
        {
            var e = request.EventData;
            Guid id = e.RequestID.Value;
            int seq = e.RequestSequenceID.Value;
            int cust = request.SessionData.CustProfileId;
            var final = _store.EventData(e.SdkInterface);
            final.SessionData = request.SessionData;
            final.ControlDates = request.ControlDates;
            final.ResponseParameters["SdkInterface"] = e.SdkInterface;
            final.ResponseParameters["RequestUser"] = e.RequestUser;
            final.ResponseParameters["EventID"] = e.EventID;
            final.ResponseParameters["CloudIntegrationRequest"] = e.CloudIntegrationRequest;
            final.ResponseParameters["CloudOnlyIntegrationRequest"] = e.CloudOnlyIntegrationRequest;
            final.ResponseParameters["EventName"] = e.AsyncEventName;
            if (e is BrateVex.Pub.Common.Events.TxnEventArgs txn) final.ResponseParameters["FolderID"] = txn.FolderID;
            if (_store.AsyncRequest(id, seq) == null) _store.SaveAsyncRequest(id, seq, request);
            _store.SaveAsyncResponse(id, seq, final);
            _store.AsyncLog(id, seq, "Status Processing");
            _hub.Push(cust, "PreProcessCommand", cust, id, seq);
            if (PostProcessDelay >= 0)
            {
                Task.Delay(PostProcessDelay).ContinueWith(_ => _hub.Push(cust, "PostProcessCommand", cust, id, seq));
            }
        }

        public Request GetAsyncRequest(int CustProfileId, Guid RequestID, int RequestSequenceID, string sLanguageID)
        {
            _store.Log(string.Format("GetAsyncRequest {0} {1} {2}", CustProfileId, RequestID, RequestSequenceID));
            return _store.AsyncRequest(RequestID, RequestSequenceID);
        }

        public Response GetAsyncResponse(int CustProfileId, Guid RequestID, int RequestSequenceID)
        {
            _store.Log(string.Format("GetAsyncResponse {0} {1} {2}", CustProfileId, RequestID, RequestSequenceID));
            var response = _store.AsyncResponse(RequestID, RequestSequenceID);
            return response != null && response.SessionData != null && response.SessionData.CustProfileId == CustProfileId ? response : null;
        }

        public Response GetAsyncResponsePerMode(int CustProfileId, Guid RequestID, int RequestSequenceID, AsyncEvents_Mode mode, string sLanguageID)
        {
            return mode == AsyncEvents_Mode.Exception
                ? Store.Read<Response>(_store.PathOf(string.Format("async/{0}_{1}.exception.xml", RequestID, RequestSequenceID)))
                : GetAsyncResponse(CustProfileId, RequestID, RequestSequenceID);
        }

        public bool SetAsyncResponse(int CustProfileId, Guid RequestID, int RequestSequenceID, AsyncEvents_Mode Mode, Response Response, AsyncStatus status, string sLanguageID)
        {
            if (Mode == AsyncEvents_Mode.Exception)
            {
                Store.Write(_store.PathOf(string.Format("async/{0}_{1}.exception.xml", RequestID, RequestSequenceID)), Response);
            }
            else
            {
                _store.SaveAsyncResponse(RequestID, RequestSequenceID, Response);
            }
            _store.AsyncLog(RequestID, RequestSequenceID, "Status " + status + " SetAsyncResponse " + Mode);
            _store.Log(string.Format("SetAsyncResponse {0} {1} {2} {3} {4}", CustProfileId, RequestID, RequestSequenceID, Mode, status));
            return true;
        }

        public AsyncStatus UpdateAsyncHeartbeat(int CustProfileId, Guid RequestID, int RequestSequenceID, string sLanguageID)
        {
            _store.AsyncLog(RequestID, RequestSequenceID, "Heartbeat");
            _store.Log(string.Format("UpdateAsyncHeartbeat {0} {1} {2}", CustProfileId, RequestID, RequestSequenceID));
            return GetAsyncStatus(CustProfileId, RequestID, RequestSequenceID, false, sLanguageID);
        }

        public AsyncStatus GetAsyncStatus(int CustProfileId, Guid RequestID, int RequestSequenceID, bool UpdateHeartbeat, string sLanguageID)
        {
            if (UpdateHeartbeat) _store.AsyncLog(RequestID, RequestSequenceID, "Heartbeat");
            AsyncStatus status;
            return Enum.TryParse(_store.AsyncStatus(RequestID, RequestSequenceID), out status) ? status : AsyncStatus.Completed;
        }

        public bool SetAsyncStatus(int CustProfileId, Guid RequestID, int RequestSequenceID, AsyncStatus Status, string sLanguageID)
        {
            _store.AsyncLog(RequestID, RequestSequenceID, "Status " + Status);
            return true;
        }

        public bool StartAsyncEvent(int CustProfileId, string UserName, Guid RequestID, int RequestSequenceID)
        {
            _store.AsyncLog(RequestID, RequestSequenceID, "Started " + UserName);
            return true;
        }

        public bool CompleteAsyncEvent(int CustProfileId, string UserName, Guid RequestID, int RequestSequenceID, AsyncStatus Status)
        {
            _store.Log(string.Format("CompleteAsyncEvent {0} {1} {2} {3}", CustProfileId, RequestID, RequestSequenceID, Status));
            _store.AsyncLog(RequestID, RequestSequenceID, "Status " + Status + " Completed " + UserName);
            return true;
        }

        public LocalizeMessageResults LocalizeMessageEndpoint(string sLanguageID, string sGroupID, string sKey, string sDefaultValue, int iCustProfileID, string sCallingMethod, string sCallingApplication)
        {
            string text = _store.Localize(sLanguageID, sGroupID, sKey);
            return new LocalizeMessageResults
            {
                Successful = text != null, LanguageID = sLanguageID, GroupID = sGroupID, Key = sKey, LocalizedValue = text ?? sDefaultValue
            };
        }

        public LocalizeMessageResults[] LocalizeMultipleMessagesEndPoint(LocalizeMessageParameters[] parameters, int iCustProfileID, string sCallingMethod, string sCallingApplication)
        {
            return (parameters ?? new LocalizeMessageParameters[0]).Select(p => LocalizeMessageEndpoint(p.LanguageID, p.GroupID, p.Key, p.DefaultValue, iCustProfileID, sCallingMethod, sCallingApplication)).ToArray();
        }
    }
}
