using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace LanleTix
{
    /// <summary>
    /// Service contract for sharing of clientAccessPolicy.xml and crossdomain.xml
    /// for WCF and Silverlight and Flash respectively.
    /// </summary>
    [ServiceContract]
    public interface IPolicyRetriever
    {
        /// <summary>
        /// This is the service method for getting the Client Access Policy for Silverlight 
        /// </summary>
        /// <returns>Returns the Policy stream</returns>
        [OperationContract]
        [WebGet(UriTemplate = "/clientaccesspolicy.xml")]
        Stream GetSilverlightPolicy();

        /// <summary>
        /// This is the service method for getting the Client Access Policy for Flash CrossDomain Communication 
        /// </summary>
        /// <returns>Returns the Policy stream</returns>
        [OperationContract]
        [WebGet(UriTemplate = "/crossdomain.xml")]
        Stream GetFlashPolicy();
    }
}
