/*
 * Watches the machine-wide uninstall registry key through a WMI RegistryKeyChangeEvent query and
 * reports entries for a fixed product name appearing or disappearing. Start begins watching and
 * records a baseline snapshot of matching subkeys. On each change notification the key is read
 * again and compared with the baseline, AdvinstInstalled or AdvinstUninstalled is raised once per
 * differing entry, and the new snapshot becomes the baseline. Stop halts the watcher and clears
 * the baseline, and Dispose releases the watcher.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace Selbedex.AdvInstVSIntegration.ExtUtils
{

    public class AdvinstInstallEventArgs : EventArgs
    {
        public Version AdvinstVersion { get; private set; }

        public AdvinstInstallEventArgs(Version aVersion)
        {
            AdvinstVersion = aVersion;
        }
    }


    public class AdvinstInstallMonitor : IDisposable
    {
        /// <summary>
        /// In these verbatim strings each backslash is doubled, which is the escaping WQL needs
        /// inside a quoted string value.
        /// </summary>
        private const string kUninstallKey = @"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
        private const string kWowUninstallKey = @"SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

        private const string kWqlQueryTemplate = "SELECT * FROM RegistryKeyChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE' AND KeyPath = '{0}'";

        public delegate void AdvinstInstalledEventHandler(object sender, AdvinstInstallEventArgs e);

        public event AdvinstInstalledEventHandler AdvinstInstalled;
        public event AdvinstInstalledEventHandler AdvinstUninstalled;

        /// <summary>
        /// On a 64-bit system, the WOW6432Node key, which holds the uninstall entries of 32-bit
        /// products, is the one watched and read.
        /// </summary>
        private string mUninstallKey = Environment.Is64BitOperatingSystem ? kWowUninstallKey : kUninstallKey;
        /// <summary>
        /// Baseline for the next comparison; it is empty until Start runs and again after Stop.
        /// </summary>
        private List<AdvinstUninstallRegData> mUninstallKeyBaseSnapshot = new List<AdvinstUninstallRegData>();
        ManagementEventWatcher mUninstallKeyWatcher = new ManagementEventWatcher();

        /// <summary>
        /// Only configures the query and the handler; nothing is watched until Start is called.
        /// </summary>
        public AdvinstInstallMonitor()
        {
            // WMI query
            mUninstallKeyWatcher.Query = new WqlEventQuery(string.Format(kWqlQueryTemplate, mUninstallKey));

            // callback for registry changes
            mUninstallKeyWatcher.EventArrived += HandleUninstallKeyEvent;
        }

        /// <summary>
        /// Start monitoring Advanced Installer installation state
        /// </summary>
        public void Start()
        {
            // The baseline is taken right after the watcher starts, so later changes are compared
            // with the state at start.
            mUninstallKeyWatcher.Start();
            mUninstallKeyBaseSnapshot = TakeSnapshot(Registry.LocalMachine, mUninstallKey);
        }

        /// <summary>
        /// Stop monitoring Advanced Installer installation state
        /// </summary>
        public void Stop()
        {
            mUninstallKeyWatcher.Stop();
            // Clearing the baseline means the next Start takes a fresh snapshot.
            mUninstallKeyBaseSnapshot.Clear();
        }

        /// <summary>
        /// Registry change callback
        /// </summary>
        void HandleUninstallKeyEvent(object sender, EventArrivedEventArgs e)
        {
            // compare changes
            List<AdvinstUninstallRegData> newState = TakeSnapshot(Registry.LocalMachine, mUninstallKey);
            // Except uses the struct's field-wise equality and returns distinct items. An entry
            // whose version changes counts as both added and removed: with a baseline of 22.0 and
            // a new state of 23.0, AdvinstInstalled is raised for 23.0 and AdvinstUninstalled for
            // 22.0.
            List<AdvinstUninstallRegData> installed = newState.Except(mUninstallKeyBaseSnapshot).ToList();
            List<AdvinstUninstallRegData> unInstalled = mUninstallKeyBaseSnapshot.Except(newState).ToList();

            // notify of changes
            foreach (var eachInstall in installed)
                AdvinstInstalled(this, new AdvinstInstallEventArgs(eachInstall.Version));

            foreach (var eachUninstall in unInstalled)
                AdvinstUninstalled(this, new AdvinstInstallEventArgs(eachUninstall.Version));

            // the next change is compared with this state
            mUninstallKeyBaseSnapshot = newState;

        }

        /// <summary>
        /// Creates/refresh snapshot of installed Advenced Installer installations
        /// </summary>
        private List<AdvinstUninstallRegData> TakeSnapshot(RegistryKey aRoot, string aKey)
        {
            // Collects every subkey whose DisplayName contains the product text, compared
            // case-sensitively; subkeys without a DisplayName are skipped.
            List<AdvinstUninstallRegData> advinstUninstallKeys = new List<AdvinstUninstallRegData>();
            using (RegistryKey key = aRoot.OpenSubKey(aKey))
            {
                foreach (string subkey_name in key.GetSubKeyNames())
                {
                    using (RegistryKey subkey = key.OpenSubKey(subkey_name))
                    {
                        object displayNameValue = subkey.GetValue("DisplayName");
                        if (displayNameValue == null)
                            continue;

                        string displayName = displayNameValue.ToString();
                        // determine if is an Advanced Installer or not
                        if (displayName.Contains("Advanced Installer"))
                        {
                            // A missing DisplayVersion leaves Version null. A value that is
                            // present but not a dotted number makes the Version constructor throw,
                            // and that exception propagates out of this method.
                            object displayVersionValue = subkey.GetValue("DisplayVersion");

                            var adData = new AdvinstUninstallRegData
                            {
                                Name = displayName,
                                Version = displayVersionValue != null ? new Version(displayVersionValue.ToString()) : null //no DisplayVersion value, data is not relevant
                            };

                            advinstUninstallKeys.Add(adData);
                        }
                    }
                }
            }

            return advinstUninstallKeys;
        }

        /// <summary>
        /// Being a struct, its default Equals compares the Name and Version values, which the
        /// Except calls in HandleUninstallKeyEvent rely on.
        /// </summary>
        struct AdvinstUninstallRegData
        {
            public string Name { get; set; }
            public Version Version { get; set; }
        };

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposes the watcher regardless of the value of aDispose.
        /// </summary>
        protected virtual void Dispose(bool aDispose)
        {
            mUninstallKeyWatcher.Dispose();
        }
    }
}
