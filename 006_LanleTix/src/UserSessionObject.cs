using System;

namespace LanleTix
{
    /// <summary>
    /// An active user session: its id and the user's token (IntPtr.Zero when there is none; under
    /// Mono the token is the user's uid, so root's session also has IntPtr.Zero).
    /// </summary>
    public class UserSessionObject
    {
        public uint SessionId { get; set; }
        public IntPtr User { get; set; }
    }
}
