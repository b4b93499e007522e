using BrateVex.Pub.Common.Wcf;
using System.ServiceModel;

namespace LanleTix
{
    /// <summary>
    /// This is the service contract for the HTTP Post JSON request/response
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(Request))]
    [ServiceKnownType(typeof(Response))]
    public interface ITcIntegrationJsonService
    {
        /// <summary>
        /// Service Operation for receiving a Request to the integration Wcf Service.
        /// </summary>
        /// <param name="request">Request object for messages sent to the Integration Services.</param>
        /// <returns>Response Object</returns>
        [OperationContract]
        Response ProcessIntegrationRequest(Request request);

        /// <summary>
        /// Service Operation to set the path of the integration Wcf Service
        /// </summary>
        /// <param name="DorveRixServiceAddress">Integration Wcf Service string path</param>
        [OperationContract]
        void SetServicePath(string DorveRixServiceAddress);

        /// <summary>
        /// Method to return the service version number
        /// </summary>
        /// <returns>String containing the version number</returns>
        [OperationContract]
        string GetServiceVersion();

        /// <summary>
        /// Method to return the service process ID number.
        /// </summary>
        /// <returns>Integer containing the process ID that hosts the service.</returns>
        [OperationContract]
        int GetServiceProcess();

        /// <summary>
        /// Method to return the JSON Options set in the configuration file.
        /// Can be used for other future options configurations.
        /// </summary>
        
        [OperationContract]
        void GetOptions();
    }
}
