using System;

namespace Example
{
    /// <summary>
    /// Launches the application whose code is the argument through AppData.dll, prints what came
    /// back, and pings the session when one did.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // "--ping SECRET" pings a session without a launch before.
            if (args.Length > 1 && args[0] == "--ping")
            {
                Console.WriteLine("ping: {0}", Styx.Styx.SessionPingPong(args[1]));
                return 0;
            }

            string applicationCode = args.Length > 0 ? args[0] : "";
            string[] session = new string[1], email = new string[1], dlc = new string[1];

            int retCode = Styx.Styx.LaunchSimple(applicationCode, session, email, dlc);

            Console.WriteLine("return code: {0}", retCode);
            Console.WriteLine("session: {0}", session[0]);
            Console.WriteLine("user: {0}", email[0]);
            Console.WriteLine("dlc: {0}", dlc[0]);

            if (!String.IsNullOrEmpty(session[0]))
                Console.WriteLine("ping: {0}", Styx.Styx.SessionPingPong(session[0]));
            return 0;
        }
    }
}
