/*
 * Registers, queries, removes and launches UWP packages by running Appx PowerShell cmdlets, each
 * in a new PowerShell instance disposed after the call. GetPackageInfo looks a package up by Id
 * and writes its FamilyName and FullName back onto the IUwpPackage, so RemoveAppx and LaunchApp
 * call it first to have those names. A cmdlet that reports errors becomes an IntegrationException
 * carrying the first error record, except in LaunchApp, which swallows every failure and returns
 * false.
 */
using System.IO;
using Advinst.Interop;
using System.Management.Automation;
using Microsoft.PowerShell.Commands;
namespace Selbedex.AdvInstVSIntegration.ExtUtils.Uwp
{
    public class UwpLauncher
    {
        public static void RegisterAppx(IUwpPackage aAppx, string aArchitecture)
        {
            var appxManifestPath = aAppx.GetAppxManifest(aArchitecture);
            if (!File.Exists(appxManifestPath))
            {
                throw new FileNotFoundException("Cannot find AppxManifest.xml file.", appxManifestPath);
            }

            using (PowerShell powerShellInstance = PowerShell.Create())
            {
                // Register with a manifest path registers the package from its unpacked folder
                // instead of installing a package file.
                powerShellInstance.AddCommand("Add-AppxPackage").AddParameter("Register").AddParameter("Path", appxManifestPath);
                powerShellInstance.Invoke();
                if (powerShellInstance.HadErrors)
                {
                    throw new IntegrationException(GetPowerShellErrorMsg("Add-AppxPackage failed.", powerShellInstance));
                }
            }
        }

        public static bool IsAppxRegistered(IUwpPackage aAppx)
        {
            using (PowerShell powerShellInstance = PowerShell.Create())
            {
                powerShellInstance.AddCommand("Get-AppxPackage").AddParameter("Name", aAppx.Id);

                var psOutput = powerShellInstance.Invoke();
                if (powerShellInstance.HadErrors)
                {
                    throw new IntegrationException(GetPowerShellErrorMsg("Add-AppxPackage failed.}", powerShellInstance));
                }

                // Any returned package with an InstallLocation property counts as registered; no
                // output means not registered.
                foreach (var psObject in psOutput)
                {
                    if(psObject.Properties["InstallLocation"] != null)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public static void RemoveAppx(IUwpPackage aAppx)
        {
            GetPackageInfo(aAppx);

            using (PowerShell powerShellInstance = PowerShell.Create())
            {
                powerShellInstance.AddCommand("Remove-AppxPackage").AddParameter("Package", aAppx.FullName);
                powerShellInstance.Invoke();
                if (powerShellInstance.HadErrors)
                {
                    throw new IntegrationException(GetPowerShellErrorMsg("Remove-AppxPackage failed.", powerShellInstance));
                }
            }
        }

        public static bool LaunchApp(IUwpPackage aPackage, IUwpApplication aApp, out uint aPID)
        {
            try
            {
                var appActivationMng = new ApplicationActivationManager();

                GetPackageInfo(aPackage);
                // The activation key is the family name, an exclamation mark and the application
                // Id, e.g. family F and app App give F!App.
                var appKeyId = aPackage.FamilyName + "!" + aApp.Id;          
                appActivationMng.ActivateApplication(appKeyId, null, ActivateOptions.None, out aPID);

                // A zero process id is treated as a failed launch even when activation did not
                // throw.
                return aPID != 0;
            }
            catch
            {
                aPID = 0;
                return false;
            }
        }

        private static void GetPackageInfo(IUwpPackage aPackage)
        {
            using (PowerShell powerShellInstance = PowerShell.Create())
            {
                powerShellInstance.AddCommand("Get-AppxPackage").AddParameter("Name", aPackage.Id);

                var psOutput = powerShellInstance.Invoke();

                if (powerShellInstance.HadErrors)
                {
                    throw new IntegrationException(GetPowerShellErrorMsg("Add-AppxPackage failed.", powerShellInstance));
                }

                // If no package matches, the names keep their previous values; if several match,
                // the last one written wins.
                foreach (var psObject in psOutput)
                {
                    aPackage.FamilyName = psObject.Properties["PackageFamilyName"].Value.ToString();
                    aPackage.FullName = psObject.Properties["PackageFullName"].Value.ToString();
                }
            }
        }

        private static string GetPowerShellErrorMsg(string aCustomMsg, PowerShell aPowerShellInstance)
        {
            // With errors the first error record is appended after a blank line; without errors
            // only the custom message is returned.
            return !aPowerShellInstance.HadErrors? aCustomMsg:
                   aCustomMsg + "\n\n" + aPowerShellInstance.Streams.Error[0];
        }
    }
}
