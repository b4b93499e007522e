namespace BrateVex.Pub.Integration.Enumerations
{
    /// <summary>Who is calling the framework: a screen, the service, a queue listener, an async run or DRANONO export.</summary>
    public enum CallerContext
    {
        UserInterface,
        Service,
        OutboundQueueListener,
        AsyncMode,
        DRANONO
    }
}
