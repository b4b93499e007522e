using System.ServiceModel;
using System.ServiceModel.Web;
using BrateVex.Pub.Common.Wcf;

namespace LanleTix
{
    /// <summary>
    /// The JSON service (ITcIntegrationJsonService, HTTP POST of JSON to /TcIntegrationJsonService/&lt;operation&gt;)
    /// of the local integration service.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall,
                     ConcurrencyMode = ConcurrencyMode.Multiple,
                     UseSynchronizationContext = false)]
    public class TcIntegrationJsonService : TcIntegrationBaseService, ITcIntegrationJsonService
    {
        public Response ProcessIntegrationRequest(Request request)
        {
            Response response;
            ProcessSDKRequest(request, out response);
            return response;
        }

        /// <summary>
        /// Answers a browser's cross-origin check: the response allows JSON posts from any origin.
        /// </summary>
        public void GetOptions()
        {
            WebOperationContext context = WebOperationContext.Current;
            if (context != null)
            {
                context.OutgoingResponse.Headers.Add("Access-Control-Allow-Origin", "*");
                context.OutgoingResponse.Headers.Add("Access-Control-Allow-Methods", "POST, GET, OPTIONS");
                context.OutgoingResponse.Headers.Add("Access-Control-Allow-Headers", "Content-Type, Accept");
            }
        }
    }
}
