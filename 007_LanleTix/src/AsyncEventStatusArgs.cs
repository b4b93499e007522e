using System;

namespace LanleTix
{
    /// <summary>Names the asynchronous event the Sdk has handed to the backend (Sdk.OnUpdateAsyncEventStatus).</summary>
    public class AsyncEventStatusArgs : EventArgs
    {
        public Guid RequestID { get; set; }
        public int RequestSequenceID { get; set; }
    }
}
