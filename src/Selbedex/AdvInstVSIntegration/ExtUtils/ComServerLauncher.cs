using Advinst.Interop;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using Selbedex.AdvInstVSIntegration.ExtUtils.IconExtractor;

namespace Selbedex.AdvInstVSIntegration.ExtUtils
{
    /// <summary>
    /// Singleton that starts or reuses the installer's automation server process and registers its
    /// proxy/stub library so COM calls from the IDE reach it.
    /// </summary>
    public class ComServerLauncher
    {
        private const string STARTCOMSERVERARG = "/RegServer";
        private const string PROXYLIB = @"Advinst-comproxystub.dll";
        private const string ENTRYPOINTREGISTRATION = @"LocalRegisterProxyStub";
        private const int SERVER_INIT_DELAY = 500;
        /// <summary>
        /// Total wait in milliseconds for a COM object to be created after launch or reuse; past
        /// this the last COMException propagates.
        /// </summary>
        private const int SERVERTIMEOUT = 10000;//10 sec wait time for registration to be finished and register the server if its already running
        private const int SERVERRETRYTIME = 200;

        private delegate int LocalRegisterProxyStub(out Int32 aToken);
        private Process mCurrentServer;
        private IVsProject mTestServerVsProject;

        private ComServerLauncher() { }
        private static ComServerLauncher mInstance;
        /// <summary>
        /// Lazy and not thread-safe: two threads calling this at once on first use could each
        /// create an instance.
        /// </summary>
        public static ComServerLauncher Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new ComServerLauncher();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// Null when no server is tracked; otherwise built from the product version of the tracked
        /// process's main module.
        /// </summary>
        public Version CurrentVersion
        {
            get
            {
                if (CurrentServer == null)
                {
                    return null;
                }

                return new Version(CurrentServer.MainModule.FileVersionInfo.ProductVersion);
            }
        }

        public Process CurrentServer
        {
            get
            {
                return mCurrentServer;
            }
            // Subscribing to Exited clears the reference when the server process ends, so
            // CurrentServer never points to a dead process for long; a server that was replaced
            // before it ended leaves the newer one in place.
            private set
            {
                if (mCurrentServer != value)
                {
                    mCurrentServer = value;
                    if (mCurrentServer != null)
                    {
                        //We make sure not to create a memory leak by setting the reference to null when the AI server exits
                        mCurrentServer.EnableRaisingEvents = true;
                        mCurrentServer.Exited += (s, e) => { if (ReferenceEquals(mCurrentServer, s)) CurrentServer = null; };
                    }
                }
            }
        }

        /// <summary>
        /// An empty path means no project is given: running servers are then not killed for a
        /// version mismatch, only trimmed to one.
        /// </summary>
        public void LaunchServer(string aAipFilePath = "")
        {
            var availableAdvInstVersions = AIPathFromRegistry.GetAvailableVersions();
            // Max throws on an empty sequence, so with no installed versions this fails before any
            // version check.
            var maxAvailableVersion = availableAdvInstVersions.Max();

            var aipVersion = AIPathFromRegistry.GetAdvinstVerFromAip(aAipFilePath);
            if (aipVersion > maxAvailableVersion)
            {
                throw new Exception($"Unable to find Advanced Installer version {aipVersion} or higher");
            }

            //Do we have an already started AI process
            if (CurrentServer != null)
            {
                //If we are using a specific project, just reregister the object if its the same version as CurrentServer
                //or use the current server. Otherwise use the highest available installed.
                if (!AiUtils.IsValidAip(aAipFilePath) || CurrentVersion == aipVersion)
                {
                    //The server might have been unregistered so we register it again
                    RegisterComProxy(CurrentServer.MainModule.FileName);
                    return;
                }
            }
            
            // Falls back to the newest installed version when the project's version predates COM
            // support or is not installed; running servers must match this version to survive.
            var compareServerVersion = aipVersion < AdvInstConsts.ComSupportedVersion || !availableAdvInstVersions.Contains(aipVersion)
                    ? maxAvailableVersion
                    : aipVersion;

            var runningServers = GetRunningServers();

            //Kill all processes that do not match CompareServerVersion
            IEnumerable<Process> serversToKill = aAipFilePath == string.Empty
                ? Enumerable.Empty<Process>()
                : runningServers.Where(s => !ProcessMatchVersion(s, compareServerVersion)).ToList();
            // A failed Kill is only logged; the process is still dropped from the list, so it will
            // not be chosen for reuse.
            foreach (var server in serversToKill)
            {
                try
                {
                    server.Kill();
                }
                catch (Exception ex)
                {
                    AdvInstLogger.Error(ex);
                }
                runningServers.Remove(server);
            }
            //Kill all processes expect the first
            while (runningServers.Count() > 1)
            {
                try
                {
                    runningServers[0].Kill();
                }
                catch (Exception ex)
                {
                    AdvInstLogger.Error(ex);
                }
                runningServers.RemoveAt(0);
            }
            string serverPath;
            //if no servers are running, launch a new one
            if (runningServers.Count == 0)
            {
                //launch the the latest installed version impled by LocalServer32 key
                serverPath = aipVersion < AdvInstConsts.ComSupportedVersion
                    ? AIPathFromRegistry.GetLatestVerExePath()
                    : AIPathFromRegistry.GetExePathBasedOnAip(aAipFilePath);

                // Tracking the new process here lets the Exited handler clear it later.
                CurrentServer = Process.Start(new ProcessStartInfo(serverPath, STARTCOMSERVERARG));
            }
            else
            {
                //There is just one server and its version matches the one we need so we connect to it
                CurrentServer = runningServers.First();
                serverPath = CurrentServer.MainModule.FileName;
            }

            RegisterComProxy(serverPath);
            // Runs after proxy registration so creating the COM test object can marshal through
            // the proxy.
            EnsureServerInitialized(SERVERTIMEOUT);
        }

        /// <summary>
        /// Starts the server at an explicit path without tracking it as CurrentServer or killing
        /// other servers.
        /// </summary>
        public void LaunchServerFromPath(string aServerPath)
        {
            Process.Start(new ProcessStartInfo(aServerPath, STARTCOMSERVERARG));

            // Register ProxyStub dll if it's present in the same directory as Advinst exe
            string proxyLibPath = Path.Combine(Path.GetDirectoryName(aServerPath), PROXYLIB);
            RegisterComProxy(proxyLibPath);

            EnsureServerInitialized(SERVERTIMEOUT);
        }

        /// <summary>
        /// Releases the test COM object so the next launch has to create a fresh one to prove the
        /// server is up.
        /// </summary>
        public void ReleaseTestObject()
        {
            if (mTestServerVsProject != null && Marshal.IsComObject(mTestServerVsProject))
            {
                Marshal.ReleaseComObject(mTestServerVsProject);
                mTestServerVsProject = null;
                return;
            }
            mTestServerVsProject = null;
        }

        /// <summary>
        /// Returns at once when a test object from an earlier launch is still held. Otherwise it
        /// polls every 200 ms after a 500 ms warm-up. With a 10000 ms timeout this is about 50
        /// attempts before the COMException is rethrown.
        /// </summary>
        private void EnsureServerInitialized(int aTimeOut)
        {
            Thread.Sleep(SERVER_INIT_DELAY);
            int lCheckerTime = 0;
            while (mTestServerVsProject == null)
            {
                try
                {
                    Thread.Sleep(SERVERRETRYTIME);
                    lCheckerTime = lCheckerTime + SERVERRETRYTIME;
                    mTestServerVsProject = new VsProjectClass();
                }
                catch (COMException)
                {
                    if (lCheckerTime >= aTimeOut)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Takes either the server exe path or a path in the same folder, because only the
        /// directory is used to find the proxy library.
        /// </summary>
        private void RegisterComProxy(string aServerFilePath)
        {
            var proxyLibPath = Path.Combine(Path.GetDirectoryName(aServerFilePath), PROXYLIB);

            //If the proxy lib does not exist it means the server is a dev build
            //Nothing should be done in this case
            if (!File.Exists(proxyLibPath))
                return;

            // The library handle is never freed, so it stays loaded in the IDE process after
            // registration.
            var libHandle = NativeMethods.LoadLibrary(proxyLibPath);
            if (libHandle == IntPtr.Zero)
                throw new Exception($"Unable to load Advanced Installer proxy library");

            var entryPoint = NativeMethods.GetProcAddress(libHandle, ENTRYPOINTREGISTRATION);
            if (entryPoint == IntPtr.Zero)
                throw new Exception($"Unable to find registration entry point in Advanced Installer proxy library");

            var registerDelegate = (LocalRegisterProxyStub) Marshal.GetDelegateForFunctionPointer(entryPoint, typeof(LocalRegisterProxyStub));
            int token = 0;
            // The registration result and token are ignored.
            registerDelegate(out token);
        }

        /// <summary>
        /// Compares the file version, whereas CurrentVersion uses the product version. Any failure
        /// reading the module counts as a mismatch.
        /// </summary>
        private bool ProcessMatchVersion(Process aProcess, Version aVersion)
        {
            try
            {
                var version = new Version(aProcess.MainModule.FileVersionInfo.FileVersion);
                return version == aVersion;
            }
            catch (Exception ex)
            {
                AdvInstLogger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Queries processes through WMI to read command lines, and keeps only advinst processes
        /// whose command line ends with the server argument. Processes that can't be read are
        /// skipped.
        /// </summary>
        private List<Process> GetRunningServers()
        {
            var aiProcesses = new List<Process>();
            using (var searcher = new ManagementClass("Win32_Process"))
            using (var processes = searcher.GetInstances())
            {
                foreach (ManagementObject mo in processes)
                {
                    using (mo)
                    {
                        try
                        {
                            if (!mo["Name"].ToString().StartsWith("advinst"))
                                continue;

                            var cmdLine = mo["CommandLine"];
                            if (cmdLine != null && cmdLine.ToString().EndsWith(STARTCOMSERVERARG))
                            {
                                aiProcesses.Add(Process.GetProcessById(int.Parse(mo["ProcessId"].ToString())));
                            }
                        }
                        catch
                        {
                            continue;
                        }
                    }
                }
            }
            return aiProcesses;
        }
    }
}
