/*
 * Runs a launcher add-on DLL inside a separate application domain and returns that domain's result
 * code. LaunchSimple opens a log, calls Work and then closes the log. Work calls LoadShowLauncher;
 * when the result is 96 and an update executable was named, it runs that updater and calls
 * LoadShowLauncher again. LoadShowLauncher replaces the shared child domain, checks the DLL,
 * passes inputs and the DLL bytes through domain data slots, runs the loader there and copies its
 * outputs into the caller's one-element arrays. SessionPingPong reuses the domain and loader left
 * by the last launch.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Net;
using Seltalia.Util.LogSystem;

namespace Styx
{
	/// <summary>
	/// Summary description for Styx.
	/// </summary>
	public class Styx
	{
		private const String LAUNCHER_DLL_NAME = "QuatetroLauncherAddon.dll";
		/// <summary>
		/// Computed once at type initialization: the add-on DLL is expected in the same directory
		/// as this assembly.
		/// </summary>
		public static readonly string QuatetroLauncherDllPath = Path.Combine(
			Path.GetDirectoryName(typeof (Styx).Assembly.Location),
			LAUNCHER_DLL_NAME);
		
		public static int LaunchSimple( String applicationCode ) { return LaunchSimple( applicationCode, null, null, null ); }
		public static int LaunchSimple( String applicationCode, String[] sessionsecretWrapper, String[] useremailWrapper ) { return LaunchSimple( applicationCode, sessionsecretWrapper, useremailWrapper, null ); }
		/// <summary>
		/// Each non-null wrapper is a one-element array used as an out value, and index 0 receives
		/// the child domain's session secret, user email or DLC string. An empty array throws
		/// inside Work and so ends in the 192 result.
		/// </summary>
		public static int LaunchSimple( String applicationCode, String[] sessionsecretWrapper, String[] useremailWrapper, String[] dlcWrapper )
		{
			CreateLog();
			try
			{
				Logging.Info( "LaunchSimple: started, params '{0}'", applicationCode );

				try
				{
					int retCode = Work(applicationCode, sessionsecretWrapper, useremailWrapper, dlcWrapper);

					Logging.Info("LaunchSimple: Work done, return code '{0}'", retCode);
					return retCode;
				}
				catch( Exception e )
				{
					Logging.Error( e );
					Api.ApiLog( "APPDATA_FAILED", e.ToString(), applicationCode );
					Logging.Info("LaunchSimple: returning 192");
					return (int) ReturnCode.ERR_INTERNAL; // 192 = GuiExeStarterException = not launched
				}
			}
			finally
			{
				// Errors from closing are swallowed so they cannot replace the return value or the
				// exception already in flight.
				try { Logging.Close(); }
				catch { }
			}
		}

		internal static void CreateLog()
		{
		    // Every logging setup error is swallowed, so a log problem never stops the launch.
		    try
		    {
		        var logLevel = LogLevel.Debug;
		        var logDir = Path.GetFullPath(Path.Combine(
		            Path.Combine(
		                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
		                "Quatetro Media"), "Launcher"));
		        // logLevel is fixed to Debug, so this branch always runs; None would skip all file
		        // and console logging.
		        if (logLevel != LogLevel.None)
		        {
		            Directory.CreateDirectory(logDir);

		            // try to use non-busy file
		            for (int i = 0; i < 10; i++)
		            {
		                string file = "log_appdata" + (i > 0 ? i.ToString() : "") + ".txt";
		                string textLogPath = Path.Combine(logDir, file);
		                try
		                {
		                    Logging.AddOutWriter("logfile",
		                        new Seltalia.Util.IO.LazyStreamWriter(textLogPath),
		                        logLevel);

		                    // A console writer is added only when the console reports a nonzero
		                    // largest window width.
		                    if (Console.LargestWindowWidth > 0) Logging.AddConsoleOutWriter();

		                    // With a debugger attached, log output is flushed as it is written.
		                    if (System.Diagnostics.Debugger.IsAttached)
		                        Logging.AutoFlush = true;

		                    Logging.Info("Hello");
		                    break;
		                }
		                catch (IOException)
		                {
		                    // ignore
		                }
		            }
		        }

		    }
		    catch {}
		}

        /// <summary>
        /// Depends on an earlier launch, because it reuses the domain and loader from the last
        /// LoadShowLauncher call and overwrites only the sessionsecret slot. Without a launch,
        /// domain is null, the resulting exception is caught and -128 is returned.
        /// </summary>
        public static int SessionPingPong(string sessionsecret)
        {
            Logging.Info( "\r\n== Start session ==" );
            Logging.Info( "{0}", DateTime.Now );

            Logging.Info( "SessionPingPong: started" );

            try
            {
			  domain.SetData( "sessionsecret", sessionsecret );
              loader.SessionPingPong();

				Logging.Info("SessionPingPong: Work done, return code '{0}'", domain.GetData("retVal"));
				// Unboxing fails if the child left retVal unset, and that exception also leads to
				// -128.
				return (int) domain.GetData("retVal");
            }
            catch( Exception e )
            {
				Logging.Error( e );
				Api.ApiLog( "APPDATA_PING_FAILED", e.ToString(), sessionsecret );
                return -128; // SessionException = session done as well
            }
        }		

	    private static int Work(string applicationCode, string[] sessionsecretWrapper, string[] userEmailWrapper, string[] dlcWrapper)
	    {
            Logging.Info("Work: started");

            // Turns off the Expect: 100-continue header for HTTP requests made through
            // ServicePointManager.
            ServicePointManager.Expect100Continue = false;

			string updateExecutable = null;
            int retCode = LoadShowLauncher(applicationCode, ref updateExecutable, 0, sessionsecretWrapper, userEmailWrapper, dlcWrapper);

            Logging.Info("LoadShowLauncher: returned, return code '{0}'", retCode);

            // Only one update round happens: the second LoadShowLauncher result is returned as is,
            // even if it is 96 again.
            if (retCode == 96 && !String.IsNullOrEmpty(updateExecutable))
            {
                Logging.Info("LoadShowLauncher: updating");

                int updateReturnCode;
                try
                {
                    Logging.Info("LoadShowLauncher: launching update process '{0}'", updateExecutable);

                    Process p = new Process();
                    p.StartInfo.UseShellExecute = true;
                    p.StartInfo.FileName = updateExecutable;
                    // The path is quoted so a directory containing spaces reaches the updater as a
                    // single argument.
                    p.StartInfo.Arguments = "\"" + QuatetroLauncherDllPath + "\"";

					p.Start();
                    p.WaitForExit();

                    // ExitCode is read before Dispose releases the process.
                    updateReturnCode = p.ExitCode;
                    p.Dispose();

                    Logging.Info("LoadShowLauncher: update process returned with '{0}'", updateReturnCode);
                }
                catch( System.ComponentModel.Win32Exception e )
                {
                    Logging.Error("LoadShowLauncher: update process launch exception:\r\n"
                        + e.ToString());
                    Api.ApiLog("APPDATA_UPDATER_LOAD_FAILED", e.ToString(), applicationCode, e.ErrorCode.ToString(), updateExecutable, QuatetroLauncherDllPath );
                    updateReturnCode = -16; // try again
                }
                catch( Exception e )
                {
                    Logging.Error(e);
                    Api.ApiLog("APPDATA_UPDATER_LOAD_FAILED", e.ToString(), applicationCode, updateExecutable, QuatetroLauncherDllPath );
                    updateReturnCode = -16; // try again
                }

                Logging.Info("LoadShowLauncher: showing launcher again, updateReturnCode '{0}'", updateReturnCode);

                // updateExecutable holds what the first call returned, and updateReturnCode (the
                // exit code or -16) is placed in the child's updateReturnCode slot.
                retCode = LoadShowLauncher(applicationCode, ref updateExecutable, updateReturnCode, sessionsecretWrapper, userEmailWrapper, dlcWrapper);

                Logging.Info("LoadShowLauncher: returned, return code '{0}'", retCode);
            }

            return retCode;
	    }

	    static private Assembly CurrentDomain_AssemblyResolve(Object sender, ResolveEventArgs args)
		{
            // Attached only while the loader instance is being created. Names starting with
            // "AppData," are tried with the default Load first, then as the DLL named by the
            // simple name next to this assembly, so "AppData, Version=…" becomes
            // "<dir>\AppData.dll". Any other name returns null and fails as usual. The Load made from
            // here may raise this event again, and that inner call returns null.
            Logging.Info("AssemblyResolve: resolving '{0}', sender {1}", args.Name, sender);

            // Handle "AppData" assemblies
            if ( args.Name != null && args.Name.StartsWith( "AppData," ) && !resolving )
            {
                Assembly assembly = null;
                try
                {
                    resolving = true;
                    assembly = Assembly.Load( args.Name );
                    Logging.Info( "AssemblyResolve: resolved to '{0}'", assembly );
                    if ( assembly != null ) return assembly;
                }
                catch ( Exception e ) { Logging.Error( e ); }
                finally { resolving = false; }

                String[] nameParts = args.Name.Split( new Char[] { ',' } );
                String dllPath = Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location ) + "\\" + nameParts[ 0 ].Trim()+ ".dll";
                Logging.Info("AssemblyResolve: trying to load '{0}'", dllPath);
                return Assembly.LoadFrom( dllPath );
            }

			return null;
		}

        /// <summary>
        /// ThreadStatic, so the re-entry guard applies only to the thread that is already
        /// resolving.
        /// </summary>
        [ThreadStatic] static bool resolving;

        /// <summary>
        /// Hold the latest child domain and its loader. Every LoadShowLauncher call replaces both,
        /// unloading the old domain, and SessionPingPong reads them.
        /// </summary>
        static AppDomain domain;
        static StyxLoaderSimple loader;

	    private static int LoadShowLauncher(
            String applicationCode
	        , ref string updateExecutable
	        , int updateReturnCode
	        , string[] sessionsecretWrapper
	        , string[] useremailWrapper
	        , string[] dlcWrapper
	        )
		{
            Logging.Info("LoadShowLauncher: started");
			AppDomainSetup domaininfo = new AppDomainSetup();
			domaininfo.ApplicationName = "styxDomain";
			// Both the application base and the private bin path point to the directory of
			// StyxLoaderSimple's assembly, so the child domain looks for assemblies there.
			domaininfo.ApplicationBase = Path.GetDirectoryName(typeof (StyxLoaderSimple).Assembly.Location);
			domaininfo.PrivateBinPath = Path.GetDirectoryName(typeof (StyxLoaderSimple).Assembly.Location);

			Logging.Info("LoadShowLauncher: Creating domain with application base '{0}'", domaininfo.ApplicationBase);

			if (domain != null) AppDomain.Unload(domain);
			domain = AppDomain.CreateDomain("styxDomain", null, domaininfo);

			Logging.Info("LoadShowLauncher: Created domain '{0}'", domain == null ? "null" : domain.FriendlyName);

			domain.SetData("applicationCode", applicationCode);
			domain.SetData("updateExecutable", updateExecutable);
			domain.SetData("updateReturnCode", updateReturnCode);
			// The child receives only a fixed marker when a session wrapper exists, or null
			// otherwise, not the wrapper's contents.
			domain.SetData("sessionsecret", sessionsecretWrapper == null ? null : "session");
		    
			String dllPath = QuatetroLauncherDllPath;

			// On either early return, the caller gets no update executable and a null session
			// secret, while the email and DLC wrappers are left as they were.
			if (!File.Exists(dllPath))
			{
				updateExecutable = null;

				if (sessionsecretWrapper != null)
					sessionsecretWrapper[0] = null;

                Logging.Error("LoadShowLauncher: QuatetroLauncher DLL not found at '{0}', return -4", dllPath);

				return -4;
			}

			// A DLL that fails the StyxLoaderSimple.IsSignedAssembly check returns -5 before any
			// of its bytes are read.
			if (!StyxLoaderSimple.IsSignedAssembly(dllPath))
			{
				updateExecutable = null;

				if (sessionsecretWrapper != null)
					sessionsecretWrapper[0] = null;

                Logging.Error("LoadShowLauncher: QuatetroLauncher DLL not signed at '{0}', return -5", dllPath);

				return -5;
			}
            
            Logging.Info("LoadShowLauncher: Reading QuatetroLauncher assembly from '{0}'", dllPath);
            
            byte[] dllBytes;
			// FileShare.Read lets other readers open the file but blocks writers while the bytes
			// are copied.
			using (FileStream fileStream = new FileStream(dllPath, FileMode.Open, FileAccess.Read, FileShare.Read))
			using (BinaryReader binaryReader = new BinaryReader(fileStream))
			{
				dllBytes = binaryReader.ReadBytes((int) fileStream.Length);
			}

			// The child receives the DLL as the byte array read here, under the
			// QuatetroLauncherDll slot, not as a path.
			domain.SetData("QuatetroLauncherDll", dllBytes);

			Logging.Info("LoadShowLauncher: Creating Loader in new app domain");

			// The handler is attached only while the loader is created, and the finally removes it
			// even when creation throws; a new delegate with the same static method compares
			// equal, so -= removes it.
			AppDomain.CurrentDomain.AssemblyResolve +=
				new ResolveEventHandler(CurrentDomain_AssemblyResolve);

			try
			{
				// CreateInstanceFrom loads this executing assembly's file into the child domain
				// and creates StyxLoaderSimple there; Unwrap returns the object for use from this
				// domain.
				loader = (StyxLoaderSimple)
					domain.CreateInstanceFrom(
						Assembly.GetExecutingAssembly().Location,
						typeof(StyxLoaderSimple).FullName
						).Unwrap();
			}
			finally
			{
				AppDomain.CurrentDomain.AssemblyResolve -=
					new ResolveEventHandler(CurrentDomain_AssemblyResolve);
			}

			Logging.Info("LoadShowLauncher: Invoking Loader in new app domain");
			Logging.Info("{0}", DateTime.Now);
			// The output slots read below are meaningful only after this call returns.
			loader.LoadStyx();
			Logging.Info("LoadShowLauncher: Done Invoking Loader in new app domain");

            // Unboxing throws if the child never set retVal, and the exception propagates to
            // LaunchSimple, which returns 192.
            int retVal = (int) domain.GetData("retVal");

            Logging.Info("LoadShowLauncher: return code '{0}'", retVal);

			// Written back through ref so Work can test it against the 96 result.
			updateExecutable = (string) domain.GetData("updateExecutable");

			// Outputs are copied into index 0 of each wrapper the caller supplied, and wrappers
			// left null are skipped.
			if (sessionsecretWrapper != null)
				sessionsecretWrapper[0] = (string) domain.GetData("sessionsecret");

	        if (useremailWrapper != null)
	            useremailWrapper[0] = (string)domain.GetData("useremail");

            if (dlcWrapper != null)
                dlcWrapper[0] = (string)domain.GetData("dlc");

            Logging.Info("LoadShowLauncher: updateExecutable '{0}'", updateExecutable);
			return retVal;
		}
	}
}
