namespace LanleTix
{
    /// <summary>
    /// A user as the port file holds it. A user not found in the file is new and is started at
    /// login; the port stays 0 until one is given.
    /// </summary>
    public class IntServiceUser
    {
        public bool NewUser { get; set; } = true;
        public int Port { get; set; }
        public bool StartOnLogin { get; set; } = true;
    }
}
