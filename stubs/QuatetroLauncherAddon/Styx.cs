using System;

namespace Styx
{
    /// <summary>
    /// Stand-in for the launcher add-on (QuatetroLauncherAddon.dll), not the add-on itself: its
    /// window and sign-in are not rebuilt. It signs in the user named by QUATETRO_USER with the
    /// DLC codes in QUATETRO_DLC, and offers the updater named by QUATETRO_UPDATER.
    /// </summary>
    public class Styx
    {
        /// <summary>
        /// The secret the last LoadStyxSession of this domain handed out.
        /// </summary>
        private static string sessionSecret;

        public static int LoadStyxSession(string applicationCode, string[] updateExecutable, int updateReturnCode, string[] session, string[] email, string[] dlc)
        {
            if (String.IsNullOrEmpty(applicationCode))
                throw new ArgumentException("No application code given.", "applicationCode");

            // The update failed.
            if (updateReturnCode != 0)
                return updateReturnCode;

            string updater = Environment.GetEnvironmentVariable("QUATETRO_UPDATER");
            if (!String.IsNullOrEmpty(updater) && String.IsNullOrEmpty(updateExecutable[0]))
            {
                updateExecutable[0] = updater;
                return 96;
            }

            string user = Environment.GetEnvironmentVariable("QUATETRO_USER");
            // Sign-in cancelled.
            if (String.IsNullOrEmpty(user))
                return 1;

            email[0] = user;
            if (session != null)
                session[0] = sessionSecret = Guid.NewGuid().ToString("N");
            dlc[0] = Environment.GetEnvironmentVariable("QUATETRO_DLC");
            return 0;
        }

        public static int SessionPingPong(string sessionsecret)
        {
            return sessionsecret != null && sessionsecret == sessionSecret ? 0 : 1;
        }
    }
}
