/*
 * Holds the state of one SignalR hub connection as settable properties: the HubConnection, its
 * IHubProxy, the service Uri, a connection id, credentials, status flags and four counters.
 * ServiceDomain, ServiceAddress and ServiceConnection are worked out again from ServiceUri and
 * ConnectionID on each read. AuthenticationTimerRetryCache pairs a System.Timers.Timer, which is
 * fixed at construction, with a retry counter that can be changed.
 */
using System;
using LanleTix.DorveRixServices;
using System.Windows.Forms;
using Microsoft.AspNet.SignalR.Client;
using System.Timers;
using LanleTix;
using System.Collections.Concurrent;
using System.Threading;
using Microsoft.AspNet.SignalR.Client.Http;
using Microsoft.AspNet.SignalR.Client.Transports;
using Microsoft.AspNet.SignalR.Client.Infrastructure;


namespace LanleTix
{
    public class SignalRConnection
    {
        public HubConnection Connection { get; set; }
        public IHubProxy Proxy { get; set; }
        public Uri ServiceUri { get; set; }
        /// <summary>
        /// Returns an empty string rather than throwing when ServiceUri is unset, so
        /// ServiceConnection can still be read.
        /// </summary>
        public string ServiceDomain
        {
            get
            {
                if (ServiceUri != null)
                {
                    return ServiceUri.Host;
                }
                
                return string.Empty;
            }
        }

        /// <summary>
        /// Uses Uri.ToString, which gives the unescaped canonical form, or an empty string when no
        /// Uri is set.
        /// </summary>
        public string ServiceAddress
        {
            get
            {
                if (ServiceUri != null)
                {
                    return ServiceUri.ToString();
                }

                return string.Empty;
            }
        }
        public string ConnectionID { get; set; }
        public string CustProfileId { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool Authenticated { get; set; }
        public string EnvironmentName { get; set; }
        public string DefaultApplicationUrl { get; set; }
        public LoginDialog Dialog { get; set; }
        public int RetryCount { get; set; }
        public int RecheckCount { get; set; }
        public int ReconnectCount { get; set; }
        public int AuthenticationCount { get; set; }
        public bool SaveCredentials { get; set; }
        public bool SleepBeforeConnect { get; set; }
        /// <summary>Set when the program stops the connection for good: its Closed event starts no new one.</summary>
        public bool Stopped { get; set; }

        /// <summary>
        /// Joins the id and the upper-cased host with "~". For example, id "a1" and host "svc" give
        /// "a1~SVC", and with no ServiceUri the result is "a1~".
        /// </summary>
        public string ServiceConnection
        {
            get
            { return ConnectionID + "~" + ServiceDomain.ToUpper(); }
        }

        /// <summary>
        /// Strings start empty and counters start at zero. EnvironmentName, DefaultApplicationUrl,
        /// Dialog and the bool flags keep their type defaults of null or false.
        /// </summary>
        public SignalRConnection(HubConnection connection, IHubProxy proxy, string connectionId, Uri serviceUri)
        {
            CustProfileId = string.Empty;
            UserName = string.Empty;
            Password = string.Empty;
            ConnectionID = connectionId;
            Connection = connection;
            Proxy = proxy;
            RetryCount = 0;
            RecheckCount = 0;
            ReconnectCount = 0;
            AuthenticationCount = 0;
            ServiceUri = serviceUri;
            SleepBeforeConnect = false;
        }
    }

    /// <summary>
    /// The timer can only be set through the constructor, while the counter stays writable.
    /// </summary>
    public class AuthenticationTimerRetryCache
    {
        private System.Timers.Timer privateAuthTimer;
        private int privRetryCounter;
        public AuthenticationTimerRetryCache(System.Timers.Timer timer, int RetryCounter)
        {
            privateAuthTimer = timer;
            privRetryCounter = RetryCounter;
        }

        public System.Timers.Timer AuthenticationTimer
        {
            get { return privateAuthTimer; }
        }

        public int TimerRetryCounter 
        {
            get { return privRetryCounter; } 
            set { privRetryCounter = value; }
        } 
    }
    
}
