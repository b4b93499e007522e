namespace LanleTix
{
    /// <summary>State of an asynchronous event this process started (EventDetails.Status).</summary>
    public enum EventStatus
    {
        Pending,
        Processing,
        Finalizing
    }
}
