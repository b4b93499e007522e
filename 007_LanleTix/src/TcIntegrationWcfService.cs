using System.ServiceModel;
using BrateVex.Pub.Common.Wcf;

namespace LanleTix
{
    /// <summary>
    /// The SOAP service (ITcIntegrationWcfService) and the Silverlight/Flash policy files
    /// (IPolicyRetriever) of the local integration service. The scheduler also calls it in process.
    /// Calls run in parallel and off the UI thread, so a dialog shown by one call blocks no other.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall,
                     ConcurrencyMode = ConcurrencyMode.Multiple,
                     UseSynchronizationContext = false)]
    public class TcIntegrationWcfService : TcIntegrationBaseService, ITcIntegrationWcfService, IPolicyRetriever
    {
        public void ProcessIntegrationRequest(Request request, out Response response)
        {
            ProcessSDKRequest(request, out response);
        }
    }
}
