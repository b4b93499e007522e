namespace TcIntegrationServiceUserPortManager
{
    /// <summary>
    /// One entry of the user port file, with every value kept as the file's text ("True"/"False"
    /// for the flags).
    /// </summary>
    internal class User
    {
        public string UserName { get; set; }
        public string Port { get; set; }
        public string IsSchedulerUser { get; set; }
        public string StartOnLogin { get; set; }
    }
}
