/*
 * Runs inside an application domain as a loader for a launcher assembly that the host supplies as
 * bytes in the domain's data slots. LoadStyx loads that assembly and accepts it only if its title
 * and file version match. It then calls the assembly's static LoadStyxSession through reflection
 * and writes the results back into named domain slots for the host to read. SessionPingPong reuses
 * the type that LoadStyx resolved, so it only works after a successful LoadStyx. Failures never
 * propagate: each is turned into a ReturnCode stored in the "retVal" slot.
 */
using System;
using Seltalia.Util.LogSystem;
using System.Runtime.InteropServices;
using System.Reflection;
using Seltalia.Util.Text;

namespace Styx
{
    [Serializable]
    [GuidAttribute("BF233734-BBF2-493C-AE20-4B4B211B058E")]
    internal class StyxLoaderSimple : MarshalByRefObject
    {
        #region Constants

        /// <summary>
        /// Lowest accepted AssemblyFileVersion; an assembly passes when
        /// TextUtil30.NaturalFilenameComparison of its version against this value is zero or more.
        /// </summary>
        internal const string LAUNCHER_MIN_VER = "1.2.0.11";

        #endregion

        #region Fields

        /// <summary>
        /// Set by LoadStyx to the loaded assembly's "Styx.Styx" type and read by SessionPingPong,
        /// so it stays null until LoadStyx gets past both checks.
        /// </summary>
        private Type type;

        /// <summary>
        /// Resolved on the first SessionPingPong call and cached for later calls.
        /// </summary>
        private MethodInfo sessionPingPongMethod;

        #endregion


        #region Constructors

        public StyxLoaderSimple()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// True when the file is a strong-name signed assembly, so its name carries a public key.
        /// </summary>
        internal static bool IsSignedAssembly(String path)
        {
            byte[] publicKey = AssemblyName.GetAssemblyName(path).GetPublicKey();
            // A null key and a zero-length key are both treated as unsigned.
            return publicKey != null && publicKey.Length > 0;
        }

        /// <summary>
        /// Passes the "sessionsecret" slot value to the launcher's static SessionPingPong(string)
        /// and stores its result in "retVal".
        /// </summary>
        internal void SessionPingPong()
        {
            Logging.Info("SessionPingPong: invoked in app domain '{0}'", AppDomain.CurrentDomain.FriendlyName);

            AppDomain domain = AppDomain.CurrentDomain;

            try
            {
                // If LoadStyx has not set type, this throws, and the catch below reports ERR.
                if (sessionPingPongMethod == null)
                    sessionPingPongMethod = type.GetMethod("SessionPingPong", new Type[] { typeof(string) });

                object session = domain.GetData("sessionsecret");

                // Null target because the method is static; a slot value that is not a string
                // makes Invoke throw, which is also reported as ERR.
                object retVal = sessionPingPongMethod.Invoke(null, new object[] { session });
                Logging.Info("SessionPingPong: Done Invoking launcher, return code '{0}'", retVal);

                domain.SetData("retVal", retVal);
            }
            catch (Exception ex)
            {
                Logging.Error(ex);
                domain.SetData("retVal", (int)ReturnCode.ERR);
            }
        }

        internal void LoadStyx()
        {
            // Created outside the try so the finally block always closes it, whichever path
            // returns.
            Styx.CreateLog();

            try
            {
                Logging.Info("LoadStyx: invoked in app domain '{0}'", AppDomain.CurrentDomain.FriendlyName);

                AppDomain domain = AppDomain.CurrentDomain;

                try
                {
                    //////////////////////////
                    // INIT : load assembly and TYPE :
                    /////////////////////////
                    byte[] styxAssemblyBytes = (byte[])domain.GetData("QuatetroLauncherDll");

                    Assembly quatetroLauncherAssembly = Assembly.Load(styxAssemblyBytes);
                    Logging.Info("LoadStyx: loaded quatetro launcher assembly '{0}'", quatetroLauncherAssembly);

                    // Any AssemblyTitleAttribute equal to either accepted title is enough; with no
                    // title attribute, valid stays false.
                    bool valid = false;
                    foreach (object attribute in quatetroLauncherAssembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), true))
                    {
                        if (attribute is AssemblyTitleAttribute)
                        {
                            var attr = (AssemblyTitleAttribute)attribute;
                            if (attr.Title == "Styx" || attr.Title == "Quatetro Launcher")
                            {
                                valid = true;
                                break;
                            }
                        }
                    }
                    // On rejection the output slots are overwritten with empty strings, so the
                    // host does not read the input values left in them as results.
                    if (!valid)
                    {
                        Logging.Error("Invalid QuatetroLauncher.dll title");
                        domain.SetData("retVal", (int)ReturnCode.ERR_INVALID_DLL_TITLE);
                        domain.SetData("updateExecutable", string.Empty);
                        domain.SetData("sessionsecret", string.Empty);
                        domain.SetData("useremail", string.Empty);
                        domain.SetData("dlc", string.Empty);
                        return;
                    }

                    valid = false;
                    foreach (object attribute in quatetroLauncherAssembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true))
                    {
                        if (attribute is AssemblyFileVersionAttribute)
                        {
                            var attr = (AssemblyFileVersionAttribute)attribute;
                            if (TextUtil30.NaturalFilenameComparison(attr.Version, LAUNCHER_MIN_VER) >= 0)
                            {
                                valid = true;
                                break;
                            }
                        }
                    }
                    if (!valid)
                    {
                        Logging.Error("Invalid QuatetroLauncher.dll version number");
                        domain.SetData("retVal", (int)ReturnCode.ERR_INVALID_DLL_VERSION);
                        domain.SetData("updateExecutable", string.Empty);
                        domain.SetData("sessionsecret", string.Empty);
                        domain.SetData("useremail", string.Empty);
                        domain.SetData("dlc", string.Empty);
                        return;
                    }

                    // If the type is absent, GetType returns null and the next line throws, ending
                    // in ERR_INTERNAL.
                    type = quatetroLauncherAssembly.GetType("Styx.Styx");

                    var method = type.GetMethod("LoadStyxSession", new Type[] { typeof(string), typeof(string[]), typeof(int), typeof(string[]), typeof(string[]), typeof(string[]) });

                    object applicationCode = domain.GetData("applicationCode");

                    object updateExecutable = domain.GetData("updateExecutable");
                    // Wrapped in a one-element array so the callee can replace element 0; the new
                    // value is copied back to the slot after the call.
                    string[] updateExecutableArr = new string[] { (string)updateExecutable };

                    object updateReturnCode = domain.GetData("updateReturnCode");

                    object session = domain.GetData("sessionsecret");
                    // A missing session is passed as a null array rather than an array holding
                    // null.
                    string[] sessionArr = session != null ? new string[] { (string)session } : null;

                    // Output-only holders that the callee fills; an element it leaves unset is
                    // stored as null.
                    string[] email = new string[1];
                    string[] dlc = new string[1];

                    Logging.Info("LoadStyx: Invoking launcher '{0}', '{1}', '{2}'", applicationCode, updateExecutable, updateReturnCode);

                    // updateReturnCode must be a boxed int to match the int parameter, or Invoke
                    // throws.
                    object retVal = method.Invoke(null, new object[] { applicationCode, updateExecutableArr, updateReturnCode, sessionArr, email, dlc });

                    Logging.Info("LoadStyx: Done Invoking launcher, return code '{0}'", retVal);

                    domain.SetData("retVal", retVal);
                    domain.SetData("updateExecutable", updateExecutableArr[0]);
                    // Keeps the slot null when no session array was passed in.
                    domain.SetData("sessionsecret", sessionArr == null ? null : sessionArr[0]);
                    domain.SetData("useremail", email[0]);
                    domain.SetData("dlc", dlc[0]);
                }
                catch (Exception ex)
                {
                    Logging.Error("LoadStyx: Exception, returning 192:\r\n{0}", ex);
                    domain.SetData("retVal", (int)ReturnCode.ERR_INTERNAL);
                    // Only retVal and updateExecutable are reset here; the other slots keep
                    // whatever they held before the failure.
                    domain.SetData("updateExecutable", null);
                }
            }
            finally
            {
                try
                {
                    // Exceptions from closing are swallowed so they cannot escape after retVal has
                    // been set.
                    Logging.Close();
                }
                catch { }
            }
        }

        #endregion
    }
}
