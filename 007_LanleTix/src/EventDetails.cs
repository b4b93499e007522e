/*
 * Holds identifying details for one service event as plain settable properties, with SignalRKey
 * computed on each read from ServiceConnection and ServiceHost.
 */
using BrateVex.Pub.Common;

namespace LanleTix
{
    public class EventDetails
    {
        public EventStatus Status { get; set; }
        public int CustProfileId { get; set; }
        public System.Guid RequestID { get; set; }
        public int? EventID { get; set; }
        public EnumSdkServices.SdkInterfaces SdkInterface { get; set; }
        public int RequestSequenceID { get; set; }
        public string ServiceConnection { get; set; }
        public string ServiceHost { get; set; }
        /// <summary>
        /// Joins the two with a tilde, for example "conn" and "hostA" give "conn~hostA"; a null
        /// part becomes empty, giving "~hostA".
        /// </summary>
        public string SignalRKey { get { return ServiceConnection + "~" + ServiceHost; } }
        public string LanguageID { get; set; }
    }
}
