using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace LanleTix
{
    /// <summary>
    /// Service contract for sharing of clientAccessPolicy.xml
    /// for WCF and Silverlight.
    /// </summary>
    [ServiceContract]
    public interface IClientAccessPolicy
    {
        /// <summary>
        /// This is the service method for getting the Client Access Policy for Silverlight 
        /// </summary>
        /// <returns>Returns the Policy stream</returns>
        /// 
        [OperationContract]
        [WebGet(UriTemplate = "/clientaccesspolicy.xml")]
        Stream GetClientAccessPolicy();
    }
}
