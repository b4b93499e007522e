using System;
using BrateVex.Platform.Common;

// BrateVex.Platform.Common example: builds a session from the values given and prints its fields, then wraps
// its TDSSession in a second SessionData with another connection string, which both sessions then see.
//   SessionExample <profile id> <user name> <connection string> <other connection string> [<language>]
public static class Program
{
	public static int Main(string[] args)
	{
		int profileId;
		if ((args.Length != 4 && args.Length != 5) || !int.TryParse(args[0], out profileId))
		{
			Console.Error.WriteLine("usage: SessionExample <profile id> <user name> <connection string> <other connection string> [<language>]");
			return 2;
		}
		SessionData session = new SessionData(profileId, args[1], args[2], sLanguageID: args.Length == 5 ? args[4] : "");
		Console.WriteLine("SessionId={0} UserName={1} ProfileId={2} TimeOut={3} Language={4} ConnectionString={5}",
			session.SessionId, session.UserName, session.ProfileId, session.TimeOutDurration, session.LanguageID, session.ConnectionString);
		SessionData wrapper = new SessionData(session.DataSet, args[3]);
		Console.WriteLine("first session: ConnectionString={0}", session.ConnectionString);
		Console.WriteLine("second session: ConnectionString={0}", wrapper.ConnectionString);
		return 0;
	}
}
