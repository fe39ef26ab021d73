/*
 * Drives the launcher entry points in Styx.Styx and checks what each one returns and what side
 * effects it leaves. LaunchTests sets the user, DLC and updater environment variables, then
 * replaces the add-on file with assemblies compiled at run time to find out which ones are run.
 * Each instance works in a temp folder of its own and puts the original add-on bytes back when it
 * is disposed. ReportTests runs a ping in a separate AppDomain and captures the report it posts to
 * a local HttpListener.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Web;
using Microsoft.CSharp;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Launches through AppData.dll with the add-on stand-in beside it; a test that puts another
    /// add-on there puts the stand-in back.
    /// </summary>
    public class LaunchTests : IDisposable
    {
        /// <summary>
        /// The original bytes are read once per class, before any test has deleted or overwritten
        /// the file, so Dispose always has the real add-on to write back.
        /// </summary>
        static readonly string AddonPath = Styx.Styx.QuatetroLauncherDllPath;
        static readonly byte[] Addon = File.ReadAllBytes(AddonPath);
        readonly string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public LaunchTests()
        {
            Directory.CreateDirectory(temp);
            Environment.SetEnvironmentVariable("QUATETRO_USER", "player@example.com");
            Environment.SetEnvironmentVariable("QUATETRO_DLC", "DLC1,DLC2");
            // Clearing the updater variable keeps the updater switched off in every test except
            // the one that sets it.
            Environment.SetEnvironmentVariable("QUATETRO_UPDATER", null);
        }

        public void Dispose()
        {
            File.WriteAllBytes(AddonPath, Addon);
            Directory.Delete(temp, true);
        }

        [Fact]
        public void LaunchHandsBackTheSessionAndPingsIt()
        {
            // Each one-element array is a slot that LaunchSimple fills with a result.
            string[] session = new string[1], email = new string[1], dlc = new string[1];
            string logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Quatetro Media", "Launcher");
            Directory.CreateDirectory(logDir);
            // Old logs are removed first so that the Contains checks can only match entries
            // written during this launch.
            File.Delete(Path.Combine(logDir, "log_appdata.txt"));
            File.Delete(Path.Combine(logDir, "log_appdata1.txt"));

            Assert.Equal(0, Styx.Styx.LaunchSimple("GAME1", session, email, dlc));
            Assert.Equal("player@example.com", email[0]);
            Assert.Equal("DLC1,DLC2", dlc[0]);
            Assert.Equal(32, session[0].Length);

            Assert.Equal(0, Styx.Styx.SessionPingPong(session[0]));
            // Any string other than the session returned by the launch is expected to be answered
            // with 1.
            Assert.Equal(1, Styx.Styx.SessionPingPong("another secret"));

            Assert.Contains("LoadShowLauncher: started", File.ReadAllText(Path.Combine(logDir, "log_appdata.txt")));
            Assert.Contains("LoadStyx: invoked in app domain 'styxDomain'", File.ReadAllText(Path.Combine(logDir, "log_appdata1.txt")));
        }

        [Fact]
        public void TheUpdaterGetsTheAddonPathAndItsExitCodeReachesTheAddon()
        {
            string updater = Path.Combine(temp, "update me.sh"), argument = Path.Combine(temp, "argument");
            // The script writes its first argument to a file and exits with 7, so the test can
            // check both what the updater was given and that its exit code is passed through.
            File.WriteAllText(updater, "#!/bin/sh\necho \"$1\" > '" + argument + "'\nexit 7\n");
            Process.Start("chmod", "+x '" + updater + "'").WaitForExit();

            Environment.SetEnvironmentVariable("QUATETRO_UPDATER", updater);
            Assert.Equal(7, Styx.Styx.LaunchSimple("GAME1", null, null, null));
            // echo adds a newline, so it is trimmed before the path is compared.
            Assert.Equal(AddonPath, File.ReadAllText(argument).TrimEnd('\n'));

            Environment.SetEnvironmentVariable("QUATETRO_UPDATER", Path.Combine(temp, "missing"));
            Assert.Equal(-16, Styx.Styx.LaunchSimple("GAME1", null, null, null));
        }

        [Fact]
        public void AMissingUnsignedOrWrongAddonIsNotRun()
        {
            // The cases build on one another: no file at all, then an unsigned assembly, a wrong
            // title, an older file version, and finally an accepted add-on whose LoadStyxSession
            // returns 42. Overwriting is needed from the second copy on.
            File.Delete(AddonPath);
            Assert.Equal(-4, Styx.Styx.LaunchSimple("GAME1", null, null, null));

            File.Copy(Compile("Quatetro Launcher", "1.2.0.11", false), AddonPath);
            Assert.Equal(-5, Styx.Styx.LaunchSimple("GAME1", null, null, null));

            File.Copy(Compile("Another Launcher", "1.2.0.11", true), AddonPath, true);
            Assert.Equal(-6, Styx.Styx.LaunchSimple("GAME1", null, null, null));

            File.Copy(Compile("Styx", "1.2.0.9", true), AddonPath, true);
            Assert.Equal(-7, Styx.Styx.LaunchSimple("GAME1", null, null, null));

            File.Copy(Compile("Styx", "1.2.0.12", true), AddonPath, true);
            Assert.Equal(42, Styx.Styx.LaunchSimple("GAME1", null, null, null));
        }

        [Fact]
        public void AnAddonExceptionGives192()
        {
            Assert.Equal(192, Styx.Styx.LaunchSimple("", null, null, null));
        }

        /// <summary>
        /// An add-on whose LoadStyxSession returns 42, signed with a key of its own when asked.
        /// </summary>
        string Compile(string title, string version, bool signed)
        {
            string output = Path.Combine(temp, Guid.NewGuid().ToString("N") + ".dll"), key = Path.Combine(temp, "key.snk");
            // A fresh 1024-bit RSA key pair, exported with its private part, serves as the
            // strong-name key file for /keyfile.
            File.WriteAllBytes(key, new RSACryptoServiceProvider(1024).ExportCspBlob(true));
            var parameters = new CompilerParameters { OutputAssembly = output, CompilerOptions = signed ? "/keyfile:\"" + key + "\"" : "" };
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                "[assembly: System.Reflection.AssemblyTitle(\"" + title + "\")]\n" +
                "[assembly: System.Reflection.AssemblyFileVersion(\"" + version + "\")]\n" +
                "namespace Styx { public class Styx { public static int LoadStyxSession(string a, string[] u, int r, string[] s, string[] e, string[] d) { return 42; } } }");
            // Any compile error fails the test here, before a broken path is handed back.
            Assert.Empty(results.Errors);
            return output;
        }
    }

    public class ReportTests
    {
        /// <summary>
        /// Runs in a domain of its own, so no launch came before; the domain reads the
        /// configuration of these tests, which points the reports at the listener.
        /// </summary>
        [Fact]
        public void APingWithNoLaunchIsReportedToTheApiService()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:18765/");
            listener.Start();
            // Reusing the current setup information gives the new domain the same base folder and
            // configuration file.
            AppDomain domain = AppDomain.CreateDomain("report", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                NameValueCollection form = null;
                // The thread accepts a single request and parses its form-encoded body; form is
                // read only after Join, so the write on the thread is visible.
                var service = new Thread(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
                    context.Response.Close();
                });
                service.Start();

                // A static method is used because DoCallBack runs it inside the other domain, and
                // the result comes back through domain data.
                domain.DoCallBack(Ping);

                Assert.Equal(-128, domain.GetData("retCode"));
                Assert.True(service.Join(15000));
                Assert.Equal("log", form["action"]);
                Assert.Equal("APPDATA_PING_FAILED", form["loCode"]);
                Assert.StartsWith("System.NullReferenceException", form["loP0"]);
                // The session string arrives form-encoded, and ParseQueryString decodes it, so the
                // ampersand must survive the round trip.
                Assert.Equal("secret & more", form["loP1"]);
            }
            finally
            {
                // Unloading in finally frees the domain and the port even when an assertion fails.
                AppDomain.Unload(domain);
                listener.Close();
            }
        }

        static void Ping()
        {
            AppDomain.CurrentDomain.SetData("retCode", Styx.Styx.SessionPingPong("secret & more"));
        }
    }
}
