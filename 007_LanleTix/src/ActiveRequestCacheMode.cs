namespace LanleTix
{
    /// <summary>
    /// Where the active-request cache (WeldaTorRequests) is kept; the setting ActiveRequestCacheMode
    /// holds the number.
    /// </summary>
    public enum ActiveRequestCacheMode
    {
        None = 0,
        SharedMemory = 1,
        SharedFile = 2
    }
}
